/*
 * Exports every page layout under every named layer state into one vector PDF. A save dialog
 * supplies the output name. Then each layer state is restored in turn, the views are redrawn, and
 * one page per layout is added to a single FilePdf while a progress meter counts up. The Escape
 * handler sets a flag that is checked before each state and each layout. Stopping early still
 * writes the pages gathered so far and returns Cancel. The handler is attached at the start and
 * detached on every return path.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Rhino;
using Rhino.FileIO;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using Rhino.UI;

namespace RhinoCommands
{
    public class PrintLayerStatesPDF : Command
    {
        /// <summary>
        /// Reset to false at the start of each run and set only by the Escape handler, so it tells
        /// whether the user cut the export short.
        /// </summary>
        private bool escapeKey;

        public PrintLayerStatesPDF()
        {
            _instance = this;
        }

        static PrintLayerStatesPDF _instance;
        public static PrintLayerStatesPDF Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "PrintLayerStatesPDF"; }
        }

        void RhinoApp_EscapeKeyPressed(object sender, EventArgs e)
        {
            escapeKey = true;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //escape key setup
            escapeKey = false;
            RhinoApp.EscapeKeyPressed += new EventHandler(RhinoApp_EscapeKeyPressed);

            int dpiRes = 300;
            string directoryPath = "";

            RhinoPageView[] pageViews = doc.Views.GetPageViews();
            NamedLayerStateTable layerStateTable = doc.NamedLayerStates;
            // With no layouts or no named layer states there is nothing to print, so the command
            // returns Nothing before showing any dialog.
            if (pageViews.Length < 1 || layerStateTable.Count < 1)
            {
                RhinoApp.EscapeKeyPressed -= new EventHandler(RhinoApp_EscapeKeyPressed);
                return Result.Nothing;
            }

            //name and path choice
            string docName = doc.Name;
            // Drops the last four characters of the document name for the default file name, e.g.
            // "Plan.3dm" becomes "Plan"; names shorter than four characters give an empty default.
            string initialName = (string.IsNullOrEmpty(docName) || docName.Length < 4) ? "" : docName.Remove(docName.Length - 4);
            Rhino.UI.SaveFileDialog saveFileDialog = new Rhino.UI.SaveFileDialog() { InitialDirectory = doc.Path, Title = "Pick Directory", FileName = initialName };

            if (saveFileDialog.ShowSaveDialog())
            {
                // Strips a typed ".pdf" because the extension is appended again on write, e.g.
                // "set.pdf" becomes "set" rather than producing "set.pdf.pdf".
                if (saveFileDialog.FileName.EndsWith(".pdf") && saveFileDialog.FileName.Length > 4)
                {
                    saveFileDialog.FileName = saveFileDialog.FileName.Remove(saveFileDialog.FileName.Length - 4);
                }

                directoryPath = Directory.GetParent(saveFileDialog.FileName).FullName;
            }
            else
            {
                RhinoApp.EscapeKeyPressed -= new EventHandler(RhinoApp_EscapeKeyPressed);
                return Result.Cancel;
            }

            //print start
            string statusbar;
            // The page total is layouts times states, e.g. 3 layouts and 4 states give 12; only
            // the 1×1 case uses the singular wording.
            if (pageViews.Length == 1 && layerStateTable.Count == 1)
            {
                statusbar = string.Format("{0} view is being generated...  ", pageViews.Length * layerStateTable.Count);
            }
            else
            {
                statusbar = string.Format("{0} views are being generated...  ", pageViews.Length * layerStateTable.Count);
            }

            StatusBar.ShowProgressMeter(0, pageViews.Length * layerStateTable.Count, statusbar, true, true);

            int progress = 0;

            FilePdf pdf = FilePdf.Create();
            RestoreLayerProperties restoreProps = RestoreLayerProperties.All;

            //here we loop thorugh layerStates
            foreach (string layerStateName in layerStateTable.Names)
            {
                if (escapeKey)
                {
                    break;
                }

                // The document's layers are changed in place, and the last state restored stays in
                // effect after the command ends.
                layerStateTable.Restore(layerStateName, restoreProps);
                doc.Views.Redraw();

                // Lets the redraw and pending UI events run, including Escape presses, before the
                // layouts are captured under the new state.
                RhinoApp.Wait(); //the UI gets time to update

                foreach (RhinoPageView pageView in pageViews)
                {

                    if (escapeKey)
                    {
                        break;
                    }

                    ViewCaptureSettings vcs = new ViewCaptureSettings(pageView, dpiRes);
                    // Vector rather than raster capture, so the PDF keeps linework instead of a
                    // 300 dpi image.
                    vcs.RasterMode = false;
                    vcs.OutputColor = ViewCaptureSettings.ColorMode.DisplayColor;
                    vcs.DrawBackground = true;
                    vcs.DrawClippingPlanes = false;
                    vcs.DrawAxis = false;
                    // The footer names the file, layout and layer state, so each page can be
                    // traced to its combination.
                    vcs.FooterText = saveFileDialog.FileName + "-layout " + pageView.PageName + "-layerState " + layerStateName + ".pdf";


                    pdf.AddPage(vcs);
                    progress++;
                    Rhino.UI.StatusBar.UpdateProgressMeter(progress, true);

                }
            }

            // When FileName is already a rooted path, Path.Combine returns it unchanged, so
            // directoryPath only matters for a relative name.
            pdf.Write(Path.Combine(directoryPath, saveFileDialog.FileName) + ".pdf");

            StatusBar.HideProgressMeter();
            RhinoApp.WriteLine("file saved as " + Path.Combine(directoryPath, saveFileDialog.FileName) + ".pdf");

            RhinoView v = doc.Views.ActiveView;

            RhinoApp.EscapeKeyPressed -= new EventHandler(RhinoApp_EscapeKeyPressed);

            // Cancel tells Rhino the run was interrupted, even though a partial PDF was written.
            return escapeKey ? Result.Cancel : Result.Success;

        }
    }
}
