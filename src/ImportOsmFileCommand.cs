/*
 * Imports an OpenStreetMap XML file as curves in the active Rhino document. The user picks a file
 * and confirms or edits the earth anchor latitude and longitude. These are written back to the
 * document before the earth-to-model transform is derived from them. Every node's latitude and
 * longitude goes into a dictionary keyed by node id, and each way looks up its referenced nodes
 * there to become a polyline, with building ways and airport terminal ways also collected
 * separately. The three curve lists go onto three layers, created when missing, each with its own
 * colour, plot weight and draw order.
 */
namespace Corgi
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using System.Windows.Forms;
    using System.Xml;

    using System.Drawing.Printing;

    using Rhino;
    using Rhino.Commands;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;

    /// <summary>
    /// ImportOsmFileCommand command.
    /// </summary>
    public class ImportOsmFileCommand : Command
    {
        public ImportOsmFileCommand()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the ImportOsmFileCommand command.
        /// </summary>
        public static ImportOsmFileCommand Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "ImportOsmFile"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("select OSM file");
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            // Anything but OK ends the command with Failure before the anchor prompts or any file
            // reading happen.
            DialogResult result = ofd.ShowDialog();

            XmlDocument xmlOSM = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xmlOSM.XmlResolver = null;

            // Three output lists: every way, ways with a tag key containing building, and aeroway
            // terminal ways. A building way lands in both the first and second list, so it is
            // drawn twice on different layers.
            List<Curve> buildingCurves = new List<Curve>();
            List<Curve> allCurves = new List<Curve>();
            List<Curve> terminalCurves = new List<Curve>();
            string filePath;

            //get file path
            if (result == DialogResult.OK)
            {
                filePath = ofd.FileName;
            }
            else
            {
                RhinoApp.Write("incorrect file path");
                return Result.Failure;
            }

            
            //set the anchor point if not already set
            RhinoApp.Write("set EarthAnchorPoint ");
            // Fallback anchor used only when the document has no earth location set; either way
            // the user can override both values at the prompts below.
            double 緯度latitude = 32.78014;
            double 経度longitude = -96.800451;

            if (doc.EarthAnchorPoint.EarthLocationIsSet())
            {
                緯度latitude = doc.EarthAnchorPoint.EarthBasepointLatitude;
                経度longitude = doc.EarthAnchorPoint.EarthBasepointLongitude;
            }

            // Passing true lets the user press Enter to keep the value shown.
            RhinoGet.GetNumber("latitude", true, ref 緯度latitude);
            RhinoGet.GetNumber("longitude", true, ref 経度longitude);

            // The anchor is read, edited and assigned back as a whole, and this must happen before
            // the transform below is built from the document's anchor.
            EarthAnchorPoint anchorPoint = doc.EarthAnchorPoint;
            anchorPoint.EarthBasepointLatitude = 緯度latitude;
            anchorPoint.EarthBasepointLongitude = 経度longitude;
            doc.EarthAnchorPoint = anchorPoint;


            RhinoApp.WriteLine(" ");

            //--------------------------------------------------------
            //determine center point of file for geometry extraction
            //--------------------------------------------------------
            RhinoApp.WriteLine("loading OSM data");
            xmlOSM.Load(filePath);

            // This reads RhinoDoc.ActiveDoc rather than doc, so the new anchor applies only when
            // doc is the active document. The inverse maps earth coordinates, longitude as X and
            // latitude as Y, into model space.
            Transform modelToEarth = RhinoDoc.ActiveDoc.EarthAnchorPoint.GetModelToEarthTransform(UnitSystem.None);
            Transform earthToModel;

            modelToEarth.TryGetInverse(out earthToModel);

            XmlNodeList osm_nodes = xmlOSM.GetElementsByTagName("node");

            //building lists
            Dictionary<string, List<double>> nodeCoordinates = new Dictionary<string, List<double>>();


            // Builds an id to [latitude, longitude] lookup from every node element. A lat or lon
            // that fails to parse stays 0. A missing id, lat or lon attribute makes Value throw,
            // and a repeated id makes Add throw, ending the command before anything is drawn.
            for (int n = 0; n < osm_nodes.Count; n++)
            {
                string node_id = osm_nodes[n].Attributes["id"].Value;
                List<double> point = new List<double>();
                double latitude = 0;
                double.TryParse(osm_nodes[n].Attributes["lat"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude);
                double longitude = 0;
                double.TryParse(osm_nodes[n].Attributes["lon"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);

                point.Add(latitude);
                point.Add(longitude);


                nodeCoordinates.Add(node_id, point);
            }


            //-------------------------------
            //extract out relevant way details
            XmlNodeList osm_ways = xmlOSM.GetElementsByTagName("way");

            for (int w = 0; w < osm_ways.Count; w++)
            {
                List<Point3d> wayPoints = new List<Point3d>();

                foreach (XmlNode Node in osm_ways[w].ChildNodes)
                {
                    if (Node.Name == "nd")
                    {
                        string refName = Node.Attributes["ref"].Value;

                        // References to node ids not in the lookup are skipped, so the polyline
                        // joins only the points that were found.
                        if (nodeCoordinates.ContainsKey(refName))
                        {
                            List<double> point = nodeCoordinates[refName];
                            // The lookup stores latitude first, so the earth point swaps them: X
                            // is longitude from point[1] and Y is latitude from point[0].
                            Point3d earthPoint = new Point3d(point[1], point[0], 0);
                            // UnitScale from model units to metres is metres per model unit, 0.001
                            // for a millimetre model, so dividing by it scales a transformed
                            // coordinate of 12.5 to 12500. The transformed value is thus treated
                            // as metres.
                            Point3d modelPoint = earthToModel * earthPoint / RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Meters);

                            wayPoints.Add(modelPoint);
                        }
                    }
                }

                // Every way becomes a curve here regardless of its tags; the null check drops ways
                // whose polyline yields no NURBS curve.
                Curve wayCrv = new PolylineCurve(wayPoints).ToNurbsCurve();
                if (wayCrv != null)
                    allCurves.Add(wayCrv);

                //-------------------------------
                //building
                bool[] buildingB = new bool[osm_ways.Count];

                foreach (XmlNode Node in osm_ways[w].ChildNodes)
                {
                    if (Node.Name == "tag")
                    {
                        // This is a substring match on the key, so keys such as building:levels
                        // also mark the way, not only building itself.
                        if (Node.Attributes["k"].Value.Contains("building"))
                            buildingB[w] = true;

                    }
                }

                // The polyline is rebuilt from the nd references in the same way as above rather
                // than reusing wayCrv.
                for (int w1 = 0; w1 < osm_ways.Count; w1++)
                {
                    if (buildingB[w1])
                    {
                        List<Point3d> buildingPoints = new List<Point3d>();

                        foreach (XmlNode Node in osm_ways[w1].ChildNodes)
                        {
                            if (Node.Name == "nd")
                            {
                                string refName = Node.Attributes["ref"].Value;

                                if (nodeCoordinates.ContainsKey(refName))
                                {
                                    List<double> point = nodeCoordinates[refName];
                                    Point3d earthPoint = new Point3d(point[1], point[0], 0);
                                    Point3d modelPoint = earthToModel * earthPoint / RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Meters);

                                    buildingPoints.Add(modelPoint);
                                }
                            }
                        }

                        Curve buildingCrv = new PolylineCurve(buildingPoints).ToNurbsCurve();
                        if (buildingCrv != null)
                            buildingCurves.Add(buildingCrv);
                    }
                }

                //-------------------------------
                //airport
                bool[] aerowayB = new bool[osm_ways.Count];

                // This uses the same single-entry flag pattern as for buildings. Both conditions
                // must hold on one tag, so key aeroway with value terminal qualifies, while
                // aeroway with value gate does not.
                foreach (XmlNode Node in osm_ways[w].ChildNodes)
                {
                    if (Node.Name == "tag")
                    {
                        if (Node.Attributes["k"].Value.Contains("aeroway")
                            && Node.Attributes["v"].Value.Contains("terminal"))
                            aerowayB[w] = true;

                    }
                }

                for (int w1 = 0; w1 < osm_ways.Count; w1++)
                {
                    if (aerowayB[w1])
                    {
                        List<Point3d> terminalPoints = new List<Point3d>();

                        foreach (XmlNode Node in osm_ways[w1].ChildNodes)
                        {
                            if (Node.Name == "nd")
                            {
                                string refName = Node.Attributes["ref"].Value;

                                if (nodeCoordinates.ContainsKey(refName))
                                {
                                    List<double> point = nodeCoordinates[refName];
                                    Point3d earthPoint = new Point3d(point[1], point[0], 0);
                                    Point3d modelPoint = earthToModel * earthPoint / RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Meters);

                                    terminalPoints.Add(modelPoint);
                                }
                            }
                        }

                        Curve terminalCrv = new PolylineCurve(terminalPoints).ToNurbsCurve();
                        if (terminalCrv != null)
                            terminalCurves.Add(terminalCrv);
                    }
                }

            }

            //try making layers
            string lightLayerPath = "5-light";
            // Layers are looked up by these exact names. An existing layer keeps its own colour
            // and plot weight, because the settings below apply only when a layer is created.
            string middlePath = "1-heavy";
            string heavyLayerPath = "0-x-heavy";

            //building layer
            Layer lightLayer = null;
            lightLayer = doc.Layers.FindName(lightLayerPath);

            if (lightLayer == null)
            {
                Layer newLightLayer = new Layer();
                newLightLayer.Name = lightLayerPath;
                newLightLayer.Color = System.Drawing.Color.FromArgb(209, 209, 209);
                newLightLayer.PlotWeight = 0.13;
                // Add returns the new layer's index, which FindIndex turns back into the Layer
                // whose Index the attributes need.
                lightLayer = doc.Layers.FindIndex(doc.Layers.Add(newLightLayer));
            }

            ObjectAttributes lightAttribute = new ObjectAttributes();
            lightAttribute.LayerIndex = lightLayer.Index;
            // The display order values -1, +1 and +2 rank the three groups: all way curves, then
            // buildings, then terminals.
            lightAttribute.DisplayOrder = -1;

            //add layer curves
            for (int c = 0; c < allCurves.Count; c++)
            {
                doc.Objects.AddCurve(allCurves[c], lightAttribute);
            }

            //courtyard layer   
            Layer middleLayer = null;
            middleLayer = doc.Layers.FindName(middlePath);

            if (middleLayer == null)
            {
                Layer newMiddleLayer = new Layer();
                newMiddleLayer.Name = middlePath;
                newMiddleLayer.Color = System.Drawing.Color.FromArgb(53, 53, 53);
                newMiddleLayer.PlotWeight = 0.5;
                middleLayer = doc.Layers.FindIndex(doc.Layers.Add(newMiddleLayer));
            }

            ObjectAttributes middleAttribute = new ObjectAttributes();
            middleAttribute.LayerIndex = middleLayer.Index;
            middleAttribute.DisplayOrder = +1;

            //add layer curves
            for (int c = 0; c < buildingCurves.Count; c++)
            {
                doc.Objects.AddCurve(buildingCurves[c], middleAttribute);
            }

            //road layer
            Layer heavyLayer = null;
            heavyLayer = doc.Layers.FindName(heavyLayerPath);

            if (heavyLayer == null)
            {
                Layer newHeavyLayer = new Layer();
                newHeavyLayer.Name = heavyLayerPath;
                newHeavyLayer.Color = System.Drawing.Color.FromArgb(17, 17, 17);
                newHeavyLayer.PlotWeight = 0.7;
                heavyLayer = doc.Layers.FindIndex(doc.Layers.Add(newHeavyLayer));
            }

            ObjectAttributes heavyAttribute = new ObjectAttributes();
            heavyAttribute.LayerIndex = heavyLayer.Index;
            heavyAttribute.DisplayOrder = +2;

            for (int c = 0; c < terminalCurves.Count; c++)
            {
                doc.Objects.AddCurve(terminalCurves[c], heavyAttribute);
            }


            RhinoApp.WriteLine("OSM file imported");

            // Success is returned even when the file holds no ways and nothing was added.
            return Result.Success;
        }
    }
}
