/*
 * Exports one PNG for each pair of named layer state and layout page: each state is restored in
 * turn and every layout is captured at 300 dpi into the folder picked in a save dialog. Escape is
 * watched through an event handler that only sets a flag, which is checked before each state and
 * each page, so a long run stops between captures. The handler is detached on each return path.
 * The labels answer is kept in the command settings so the next run starts from it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Eto;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Controls;

namespace RhinoCommands
{
    public class PrintLayerStatesPNG : Command
    {
        public PrintLayerStatesPNG()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        private static PrintLayerStatesPNG _instance;
        /// <summary>The only instance of this command.</summary>
        public static PrintLayerStatesPNG Instance
        {
            get
            {
                return _instance;
            }
        }


        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "PrintLayerStatesPNG"; }
        }

        /// <summary>
        /// Set by the Escape handler during a run; cleared at the start of RunCommand and read at
        /// the end to choose Cancel over Success.
        /// </summary>
        private bool escapeKey;

        private void RhinoApp_EscapeKeyPressed(object sender, EventArgs e)
        {
            escapeKey = true;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            escapeKey = false;
            RhinoApp.EscapeKeyPressed += RhinoApp_EscapeKeyPressed;

            // Read the saved answer, let the user change it, then store it back.
            bool printLabels = Settings.GetBool("PrintLayerStatesPNGLabels", false);
            RhinoGet.GetBool("PrintLabels", true, "No", "Yes", ref printLabels);
            base.Settings.SetBool("PrintLayerStatesPNGLabels", printLabels);

            int dpi = 300;

            string directory = "";
            RhinoPageView[] pageViews = doc.Views.GetPageViews();
            NamedLayerStateTable layerStateTable = doc.NamedLayerStates;
            // With no layout or no named layer state there is nothing to capture, so the handler
            // is removed before returning Nothing.
            if (pageViews.Length < 1 || layerStateTable.Count < 1)
            {
                RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
                return Result.Nothing;
            }
            
            var fileDialog = new SaveFileDialog();
            if (doc.Name != null)
            {
                fileDialog.InitialDirectory = doc.Path;
                fileDialog.Title = "Pick Directory";
                // Drops the last four characters, e.g. "house.3dm" becomes "house"; the chosen
                // file name then prefixes every PNG name.
                fileDialog.FileName = doc.Name.Remove(doc.Name.Length - 4);
            }

            if (fileDialog.ShowSaveDialog())
            {
                // Only the parent folder of the chosen file is kept as the output directory.
                directory = System.IO.Directory.GetParent(fileDialog.FileName).FullName;
            }
            else
            {
                RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
                return Result.Cancel;
            }


            string progressMsg = "";
            if (pageViews.Length == 1 && layerStateTable.Count == 1)
            {
                progressMsg = string.Format("{0} png is being generated...  ", (pageViews.Length * layerStateTable.Count));
            }
            else
            {
                progressMsg = string.Format("{0} pngs are being generated...  ", (pageViews.Length * layerStateTable.Count));
            }

            // The meter runs to pages times states, e.g. 3 layouts and 4 states give 12, matching
            // the one step taken per capture below.
            StatusBar.ShowProgressMeter(0, pageViews.Length * layerStateTable.Count, progressMsg, true, true);
            int count = 0;


            RestoreLayerProperties restoreLayerActions = RestoreLayerProperties.All;
            foreach(string layerStateName in layerStateTable.Names)
            {
                if (escapeKey)
                {
                    break;
                }
                // Restoring a state changes layers for the whole document, so every page captured
                // in the inner loop shows that state.
                layerStateTable.Restore(layerStateName, restoreLayerActions);
                foreach(var view in pageViews)
                {
                    if (escapeKey)
                    {
                        break;
                    }
                    // Redraw and Wait let the page catch up with the restored layers before it is
                    // captured.
                    view.Redraw();
                    RhinoApp.Wait();
                    ViewCaptureSettings settings = new ViewCaptureSettings(view, dpi);
                    settings.OutputColor = ViewCaptureSettings.ColorMode.PrintColor;

                    settings.DrawBackground = false;
                    settings.DrawBackgroundBitmap = false;
                    settings.DrawClippingPlanes = false;
                    settings.DrawAxis = false;
                    // Names follow prefix-layout <page>-layerState <state>.png; with labels on,
                    // the same text is printed as the page footer.
                    string layerStateFileName = fileDialog.FileName + "-layout " + view.PageName + "-layerState " + layerStateName + ".png";
                    if (printLabels)
                    {
                        settings.FooterText = layerStateFileName;
                    }
                    System.Drawing.Bitmap bitmap = ViewCapture.CaptureToBitmap(settings);
                    // A failed capture writes no file but still advances the progress count.
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(directory, layerStateFileName), System.Drawing.Imaging.ImageFormat.Png);
                        bitmap.Dispose();
                    }
                    count += 1;
                    StatusBar.UpdateProgressMeter(count, true);
                }
            }


            StatusBar.HideProgressMeter();
            RhinoApp.WriteLine("file saved as " + Path.Combine(directory, fileDialog.FileName));
            RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
            // Cancel is returned when Escape stopped the loops; PNGs written before that stay on
            // disk.
            return escapeKey ? Result.Cancel : Result.Success;
        }

    }
}
