/*
 * Defines the plug-in class that Rhino loads at startup; its constructor publishes the instance
 * through a static property, loading records the UTC time, and saving a document always includes
 * the plug-in's write step.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Geometry;


using Rhino.DocObjects.Tables;
using Rhino.UI.Gumball;
using Rhino.UI;

namespace Corgi
{
    public class Corgi : Rhino.PlugIns.PlugIn
    {
        public Corgi()
        {
            Instance = this;
        }

        ///<summary>Gets the only instance of the Corgi plug-in.</summary>
        public static Corgi Instance
        {
            get; private set;
        }

        public override Rhino.PlugIns.PlugInLoadTime LoadTime {
            get => Rhino.PlugIns.PlugInLoadTime.AtStartup;
            }
    /// <summary>
    /// Set once in OnLoad to the UTC time at which the plug-in loaded.
    /// </summary>
    DateTime timerStart;


        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            timerStart = System.DateTime.UtcNow;
            return Rhino.PlugIns.LoadReturnCode.Success;
        }

        protected override bool ShouldCallWriteDocument(Rhino.FileIO.FileWriteOptions options)
        {
            // Returning true unconditionally asks Rhino to call the plug-in's document write
            // whenever a document is saved.
            return true;
        }

    }
}
