/*
 * Pushes the whole active document into a central .3dm file and then empties the active document.
 * The central path is kept in the document's string table under ".central". When that path is
 * absent or its file is missing, a file dialog asks for it. The document is written to a temporary
 * file, which the headless-opened central file imports before saving over itself.
 */
using System.Collections.Generic; //syntax
using System.IO; //file and directory
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.UI;
using Rhino.FileIO;

using Command = Rhino.Commands.Command;


namespace Corgi
{
    [CommandStyle(Style.ScriptRunner)]
    public class SyncMerge : Command
    {
        public SyncMerge() { Instance = this; }
        
        public static SyncMerge Instance { get; private set; }

        
        public override string EnglishName { get { return "SyncMerge"; } }

        private string setCentral(RhinoDoc doc)
        {
            string centralPath = "";
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Select Central File",
                Filter = "Rhino Files|*.3dm",
            };

            if (dlg.ShowOpenDialog())
            {
                centralPath = dlg.FileName;
                // Storing the path lets later runs skip the dialog.
                doc.Strings.SetString(".central", centralPath);
            }

            return centralPath;
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            FileWriteOptions writeOptions = new FileWriteOptions();
            writeOptions.SuppressDialogBoxes = true;
            
            
            string fp = doc.Strings.GetValue(".central");

            if (fp == null)
            {
                fp = setCentral(doc);
            }

            // A stored path whose file no longer exists asks for the central file again.
            if (!File.Exists(fp))
            {
                fp = setCentral(doc);
            }

            if (string.IsNullOrEmpty(fp))
            {
                RhinoApp.WriteLine("no central file selected. sync aborted");
                return Rhino.Commands.Result.Failure;
            } else
            {
                RhinoDoc refDoc = RhinoDoc.OpenHeadless(fp);
                if (!Directory.Exists(@"C:\temp\"))
                {
                    Directory.CreateDirectory(@"C:\temp\");
                }
                string tempSL = @"C:\temp\clipboard.3dm";

                // The document reaches the central file through a temporary file that Import can
                // read, and dialogs are suppressed so the write runs unattended.
                bool written = doc.Write3dmFile(tempSL, writeOptions);
                bool imported = written && refDoc.Import(tempSL);
                bool saved = imported && refDoc.SaveAs(fp);
                refDoc.Dispose();
                // The temporary file is deleted whether or not the write, import and save
                // succeeded.
                File.Delete(tempSL);

                if (!saved)
                {
                    RhinoApp.WriteLine("central file not saved. sync aborted");
                    return Rhino.Commands.Result.Failure;
                }
                // Objects are cleared only after a confirmed save, so they stay in place if the
                // central file was not written.
                doc.Objects.Clear();
            }


            return Rhino.Commands.Result.Success;
        }
    }
}
