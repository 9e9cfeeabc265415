/*
 * Registers an Area Schedule panel when the command is constructed and opens that panel each time
 * the command runs; the command does nothing else.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.UI;

namespace Corgi
{
    public class AreaSchedule : Rhino.Commands.Command
    {
        static AreaSchedule _instance;
        public AreaSchedule()
        {

            // This ties the AreaSchedulePanel type to this command's plugin under a title and an
            // icon. RunCommand later opens it by that type's panelID.
            Panels.RegisterPanel(
          this.PlugIn,
          typeof(AreaSchedulePanel),
          "Area Schedule",
          RhinoCommands.Properties.Resources.AreaComparePanelIcon);

            _instance = this;
        }

        ///<summary>The only instance of the AreaSchedule command.</summary>
        public static AreaSchedule Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "AreaSchedule"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Guid panelId = AreaSchedulePanel.panelID;
            Panels.OpenPanel(panelId);
            return Result.Success;
        }
    }
}
