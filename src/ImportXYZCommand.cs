/*
 * Reads a whitespace-separated XYZ text file into one coloured point cloud in the active document.
 * Each line is parsed as x y z with optional intensity or RGB fields, and lines without three
 * numeric coordinates are skipped. The vertex and colour arrays are trimmed to the accepted count
 * before the cloud is built and coloured point by point.
 */
namespace Corgi
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;
    using Rhino;
    using Rhino.Commands;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;
    using System.IO;

    /// <summary>
    /// ImportXYZCommand command.
    /// </summary>
    public class ImportXYZCommand : Command
    {
        public ImportXYZCommand()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the ImportXYZCommand command.
        /// </summary>
        public static ImportXYZCommand Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "ImportXYZ"; }
        }


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Importing .XYZ files", EnglishName);

            string filePath;

            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.FilterIndex = 0;

            DialogResult result = ofd.ShowDialog();

            Point3d[] verts;
            System.Drawing.Color[] colors;
            int count = 0;

            PointCloud newPtCloud;

            if (result == DialogResult.OK)
            {
                filePath = ofd.FileName;
                // Both arrays are sized for every line up front. count tracks the next free slot,
                // so skipped lines leave unused slots at the end rather than gaps.
                var points_with_rgb = System.IO.File.ReadAllLines(filePath);
                verts = new Point3d[points_with_rgb.Length];
                colors = new System.Drawing.Color[points_with_rgb.Length];

                RhinoApp.WriteLine("processing {0} points", points_with_rgb.Length);

                for (int j = 0; j < points_with_rgb.Length; j++)
                {
                    System.Drawing.Color color = System.Drawing.Color.FromArgb(127, 127, 127);

                    var xyz_rgb = points_with_rgb[j].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                    double x, y, z;
                    // Fewer than three fields, or any coordinate that is not an invariant-culture
                    // float, skips the line without advancing count, so blank lines and text
                    // headers are ignored.
                    if (xyz_rgb.Length < 3
                        || !double.TryParse(xyz_rgb[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        || !double.TryParse(xyz_rgb[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                        || !double.TryParse(xyz_rgb[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
                        continue;

                    verts[count] = new Point3d(x, y, z);

                    // The field count picks the colour: 3 gives mid gray, 4 copies the intensity
                    // into all channels, and 6 or more use fields 3 to 5 as RGB, so "1.5 2 0.3 200
                    // 100 50" yields (200,100,50). With exactly five fields no branch runs and the
                    // slot keeps its default colour. int.Parse throws on non-integer colour
                    // fields, and FromArgb throws on values outside 0 to 255.
                    if (xyz_rgb.Length == 3)
                    {
                        color = System.Drawing.Color.FromArgb(127, 127, 127);
                        colors[count] = color;
                    }
                    else if (xyz_rgb.Length == 4)
                    {
                        //grayscale if only intensity is reported
                        int intens = int.Parse(xyz_rgb[3]);
                        color = System.Drawing.Color.FromArgb(intens, intens, intens);
                        colors[count] = color;
                    }
                    else if (xyz_rgb.Length >= 6)
                    {
                        int r = int.Parse(xyz_rgb[3]);
                        int g = int.Parse(xyz_rgb[4]);
                        int b = int.Parse(xyz_rgb[5]);
                        color = System.Drawing.Color.FromArgb(r, g, b);
                        colors[count] = color;
                    }

                    count++;
                }

                //drop the slots of skipped lines
                Array.Resize(ref verts, count);
                // With 10 lines and 2 skipped, count is 8, so both arrays shrink to 8 and stay
                // index-aligned for the colour loop.
                Array.Resize(ref colors, count);
            }
            else if (result == DialogResult.Cancel)
            {
                // A cancelled dialog returns Cancel; any other non-OK result returns Failure.
                return Result.Cancel;
            }
            else
            {
                return Result.Failure;
            }
            

            RhinoApp.WriteLine("pointCount = " + verts.Length);

            newPtCloud = new PointCloud(verts);

            // Colours are assigned by index, which relies on the cloud holding its points in the
            // order of verts.
            for(int i = 0; i < newPtCloud.Count; i++)
            {
                newPtCloud[i].Color = colors[i];
            }

            

            RhinoDoc.ActiveDoc.Objects.AddPointCloud(newPtCloud);

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            RhinoApp.WriteLine("XYZ file imported");


            return Result.Success;
        }
    }
}
