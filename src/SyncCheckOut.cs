/*
 * Moves selected objects that come from worksession reference models into the active document. It
 * first collects the ids of the referenced objects and the distinct files they come from. Each
 * file is then opened headless, its selected objects are exported to a fixed temporary file, and
 * that file is imported into the active document, which is saved. A failing file marks the result
 * as failure without stopping the loop, and the worksession is refreshed at the end.
 */
using System;
using System.Collections.Generic; // needed for syntax
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.Input;
using System.Runtime.InteropServices;

using Command = Rhino.Commands.Command;

namespace Corgi
{
    [CommandStyle(Style.ScriptRunner)] // this command is just a simple command macro. No instrumentation
    public class SyncCheckOut : Command
    {
        public SyncCheckOut() { Instance = this; }
        ///<summary>The only instance of this command.</summary>
        public static SyncCheckOut Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName { get { return "SyncCheckOut"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode) {
            RhinoGet.GetMultipleObjects("select geometry", false, ObjectType.AnyObject, out ObjRef[] refs);
            if (refs == null) return Rhino.Commands.Result.Cancel;

            List<Guid> refIds = new List<Guid>();
            List<String> refPaths = new List<String>();

            uint serialNumber = 0;
            Rhino.Commands.Result result = Rhino.Commands.Result.Success;
            for (int i = 0; i < refs.Length; i++)
            {
                if (refs[i].Object().IsReference)
                {
                    serialNumber = refs[i].Object().ReferenceModelSerialNumber;
                    String refPath = doc.Worksession.ModelPathFromSerialNumber(serialNumber);
                    // Each path is listed once even when many objects share it; an empty path adds
                    // no file, but the object's id is still collected.
                    if (!string.IsNullOrEmpty(refPath) && !refPaths.Contains(refPath)) refPaths.Add(refPath);
                    Guid refId = refs[i].Object().Id;
                    refIds.Add(refId);
                }                
            }


            foreach (String refPath in refPaths)
            {
                RhinoDoc refDoc = RhinoDoc.OpenHeadless(refPath);
                if (refDoc == null) { result = Rhino.Commands.Result.Failure; continue; }
                // The ids gathered from all reference files are used to select objects in each
                // source file.
                refDoc.Objects.Select(refIds);
                
                string slPath = @"C:\temp\clipboard.3dm";
                bool exported = refDoc.ExportSelected(slPath);

                bool imported = exported && doc.Import(slPath);
                bool save = imported && doc.Save();
                
                // Source objects are deleted and that file saved only after the import into the
                // active document has been saved, so a failed step leaves them in place.
                if (save)
                {
                    refDoc.Objects.Delete(refIds, true);
                    refDoc.Save();
                }
                else
                {
                    result = Rhino.Commands.Result.Failure;
                }

                refDoc.Dispose();
            }
            if (refPaths.Count == 0)
            {
                RhinoApp.WriteLine("refPath == null");
            }

            // Runs the Worksession command's Refresh option so the reference models are reloaded
            // after their files changed.
            string script = @"-Worksession Refresh Enter";
            RhinoApp.RunScript(script, false);

            return result;
        }
    }
}
