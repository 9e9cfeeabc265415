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

            uint num = 0;
            String refPath = "";
            for (int i = 0; i < refs.Length; i++)
            {
                if (refs[i].Object().IsReference)
                {
                    num = refs[i].Object().ReferenceModelSerialNumber;
                    refPath = doc.Worksession.ModelPathFromSerialNumber(num);
                    Guid refId = refs[i].Object().Id;
                    refIds.Add(refId);
                }                
            }


            if (!string.IsNullOrEmpty(refPath))
            {
                RhinoDoc refDoc = RhinoDoc.OpenHeadless(refPath);
                int objCount = refDoc.Objects.Select(refIds);
                
                string slPath = @"C:\temp\clipboard.3dm";
                refDoc.ExportSelected(slPath);

                doc.Import(slPath);                
                bool save = doc.Save();
                
                if (save)
                {
                    refDoc.Objects.Delete(refIds, true);
                    refDoc.Save();
                }

                refDoc.Dispose();
            }
            else
            {
                RhinoApp.WriteLine("refPath == null");
            }

            string script = @"-Worksession Refresh Enter";
            RhinoApp.RunScript(script, false);

            return Rhino.Commands.Result.Success;
        }
    }
}
