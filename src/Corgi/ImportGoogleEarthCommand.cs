using System.IO;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;

namespace Corgi{
    /// <summary>
    /// Places a picture frame over a rectangle picked in the model; the frame points at
    /// embedded_files/googleEarth01.png next to the document.
    /// </summary>
    public class ImportGoogleEarthCommand : Command
    {
        public ImportGoogleEarthCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of the ImportGoogleEarth command.</summary>
        public static ImportGoogleEarthCommand Instance { get; private set; }

        public override string EnglishName => "ImportGoogleEarth";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //Save current directory
            string path = doc.Path;
            // An unsaved document has no path, so a fixed folder is used instead; DirectoryName of
            // a path ending in a separator is that folder itself.
            if (path == null) { path = "c:\\data\\"; };
            var rootDir = new FileInfo(path).DirectoryName;
            RhinoApp.WriteLine("path = " + rootDir);

            //Create new directory "embedded_files" (to match Rhino workflow)
            System.IO.Directory.CreateDirectory(Path.Combine(rootDir, "embedded_files"));

            //Find/info/prompt for location settings(saved with file)  Do first b/c this info is also needed for geometry calc.
            double lat = 32.78014;
            double lon = -96.800451;

            // A stored location is used as is. Otherwise the user is asked, the literals above
            // stay if a prompt is cancelled, and the answer is written back so later runs skip the
            // prompt.
            if (doc.EarthAnchorPoint.EarthLocationIsSet())
            {
                lat = doc.EarthAnchorPoint.EarthBasepointLatitude;
                lon = doc.EarthAnchorPoint.EarthBasepointLongitude;
            }
            else
            {
                RhinoApp.Write("set EarthAnchorPoint ");
                RhinoGet.GetNumber("latitude", true, ref lat);
                RhinoGet.GetNumber("longitude", true, ref lon);
                EarthAnchorPoint anchorPoint = doc.EarthAnchorPoint;
                anchorPoint.EarthBasepointLatitude = lat;
                anchorPoint.EarthBasepointLongitude = lon;
                doc.EarthAnchorPoint = anchorPoint;
            }

            //use model and earth location to convert model points to eg coord
            Transform modelToEarthXform = RhinoDoc.ActiveDoc.EarthAnchorPoint.GetModelToEarthTransform(doc.ModelUnitSystem);
            Transform earthToModelXform;
            modelToEarthXform.TryGetInverse(out earthToModelXform);
            //^^^these are the points I need to determine the area of interest
      

            // Set area of interest
            // Get Rectangle and manipulat object to prepare boundaries
            Point3d[] rectCorners;
            if (RhinoGet.GetRectangle(out rectCorners) != Result.Success || rectCorners == null) { return Result.Cancel; }
            Point3d[] earthCorners = new Point3d[rectCorners.Length];
            for (int n=0; n < earthCorners.Length; n++)
            {
                // Point3d is a struct, so Transform changes only the copy in earthCorners;
                // rectCorners stay in model coordinates.
                earthCorners[n] = rectCorners[n];
                earthCorners[n].Transform(modelToEarthXform);
            }

            // Corners are used in picking order: origin at corner 0, X toward corner 1, Y toward
            // corner 3. Corners (0,0), (10,0), (10,5), (0,5) give a frame 10 wide and 5 high.
            Plane earthPlane = new Plane(rectCorners[0], rectCorners[1], rectCorners[3]);
            double pictureWidth = rectCorners[1].DistanceTo(rectCorners[0]);
            double pictureHeight = rectCorners[3].DistanceTo(rectCorners[0]);
            //^^^values to be passed into AddPictureFrame
            string filename = Path.Combine(rootDir, "embedded_files", "googleEarth01.png");
        

            // The image at filename is only referenced here; this command does not create it.
            doc.Objects.AddPictureFrame(earthPlane, filename, false, pictureWidth, pictureHeight, false, true);
 
            doc.Views.Redraw();
            RhinoApp.WriteLine("Google Earth imported");
            return Result.Success;
        }
    }

}
