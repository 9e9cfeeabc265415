/*
 * Registers a Rhino command that overwrites the active document's notes with its file path, a
 * space, and the current local date and time.
 */
using System;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Runtime.InteropServices;

namespace Corgi
{
    [Guid("1619C020-1923-4462-8629-21B470C7C9FF"), CommandStyle(Style.ScriptRunner)]
    public class PrintTimestampFilename : Command
    {
        public PrintTimestampFilename()
        {
            // Keeps the most recently constructed command object in the static Instance property.
            Instance = this;
        }

        public static PrintTimestampFilename Instance { get; private set; }

        public override string EnglishName => "PrintTimestampFilename";



        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //Define local variables in a method:
            DateTime oDT = DateTime.Now;
            // DateTime.ToString() uses the current culture's default pattern, so the timestamp
            // text varies with regional settings.
            string oPath = doc.Path + " " + oDT.ToString();
            doc.Notes = oPath;

            return Result.Success;
        }
    }
}
