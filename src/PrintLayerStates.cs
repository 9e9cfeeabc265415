using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace RhinoCommands
{
    public class PrintLayerStates : Command
    {
        static PrintLayerStates _instance;
        public PrintLayerStates()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static PrintLayerStates Instance
        {
            get { return _instance; }
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "PrintLayerStates"; }
        }

        // Create a private bool member
        private bool escapeKey;

        // Add a reacting function
        private void RhinoApp_EscapeKeyPressed(object sender, EventArgs e)
        {
            escapeKey = true;
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //// prepare a bool for escape key
            escapeKey = false;

            // Subscribe a function to EscapeKeyPressed.
            RhinoApp.EscapeKeyPressed += new EventHandler(RhinoApp_EscapeKeyPressed);

            // set ppi to 300
            int ppi = 300;
            string path = "";

            RhinoPageView[] pageviews = doc.Views.GetPageViews();
            NamedLayerStateTable namedLayerState = doc.NamedLayerStates;

            // At least one page view and one named layer state are needed to produce any image.
            if (pageviews.Length< 1 || namedLayerState.Count< 1)
            {
                // Unsubscribe on every return path, or each run would add one more handler.
                RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
                return Result.Nothing;
            }
            

            // let user being able to change save folder
            SaveFileDialog file = new SaveFileDialog
            {
                InitialDirectory = doc.Path,
                Title = "Pick Directory",
                FileName = "view"
            };

            if (file.ShowSaveDialog())
            {
                // Only the folder of the chosen file is used; each image name is built from the
                // page name and layer state.
                path = Directory.GetParent(file.FileName).FullName ;
            }
            else
            {
                RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
                return Result.Cancel;
            }


            string infoStatusbar = "";
            if (pageviews.Length > 1)
            {
                infoStatusbar = $"{pageviews.Length * namedLayerState.Count} pngs are being generated...  ";
            }
            else
            {
                infoStatusbar = $"{pageviews.Length * namedLayerState.Count} png is being generated...  ";
            }
            // The meter runs from 0 to pages times states, e.g. 3 pages and 4 named states give 12
            // images.
            StatusBar.ShowProgressMeter(0, pageviews.Length * namedLayerState.Count, infoStatusbar, true, true);


            // new indicator number
            int indicator = 0;

            // All restores every stored layer property of the state, so each capture shows the
            // layers exactly as that state saved them.
            RestoreLayerProperties flag = RestoreLayerProperties.All; //because I know no flags other than all are set (-1).
            // to see all layer states 
            foreach (string layerState in namedLayerState.Names)
            {
                if (escapeKey)
                {
                    break;
                }

                // https://developer.rhino3d.com/api/rhinocommon/rhino.docobjects.tables.namedlayerstatetable/
                namedLayerState.Restore(layerState, flag);
                // Redraw after restoring so the captures below show the newly restored layer
                // state.
                doc.Views.Redraw();

                foreach (RhinoPageView pageview in pageviews)
                {
                    // The flag is set only by the Escape handler; this break ends the page loop,
                    // and the outer check then ends the state loop too.
                    if (escapeKey)
                    {
                        break;
                    }

                    // Create a Capture Settings
                    var captureSettings = new ViewCaptureSettings(pageview, ppi);
                    captureSettings.OutputColor = ViewCaptureSettings.ColorMode.DisplayColor;
                    captureSettings.DrawBackground = true;
                    captureSettings.DrawClippingPlanes = false;
                    captureSettings.DrawAxis = false;

                    //https://developer.rhino3d.com/api/rhinocommon/rhino.display.viewcapture/capturetobitmap
                    Bitmap bitmap = ViewCapture.CaptureToBitmap(captureSettings);
                    // Save the file to PNG
                    if (bitmap != null)
                    {
                        bitmap.Save(Path.Combine(path, $"view {pageview.PageName} - layerState {layerState}.png"), ImageFormat.Png);
                        bitmap.Dispose();
                    }

                    // The count goes up even when no bitmap was returned, so the meter still
                    // reaches its total of pages times states.
                    indicator++;
                    StatusBar.UpdateProgressMeter(indicator, true);
                }

            }

            StatusBar.HideProgressMeter();

            RhinoApp.WriteLine($"file saved as {Path.Combine(path, "view.png")}");

            RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
            // Pressing Escape at any time during the run reports Cancel.
            return escapeKey ? Result.Cancel : Result.Success;
        }
    }
}
