/*
 * Registers the Area Compare panel with Rhino when the command object is constructed, keeps that
 * object in a static Instance property, and opens the panel by its class GUID each time the
 * AreaCompare command runs.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;

namespace Corgi
{
    public class AreaCompare : Command
    {
        public AreaCompare()
        {
            Rhino.UI.Panels.RegisterPanel(this.PlugIn, typeof(AreaComparePanel), "Area Compare", RhinoCommands.Properties.Resources.AreaComparePanelIcon);
            // Set in the constructor, so it stays null until Rhino has built this command.
            Instance = this;
        }

        public static AreaCompare Instance { get; private set; }

        public override string EnglishName
        {
            get { return "AreaCompare"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Guid panelId = AreaComparePanel.panelID;
            Rhino.UI.Panels.OpenPanel(panelId); // Opens the panel
            return Result.Success;
        }
    }
}
