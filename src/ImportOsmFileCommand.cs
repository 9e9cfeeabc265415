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

            DialogResult result = ofd.ShowDialog();

            XmlDocument xmlOSM = new XmlDocument();
            xmlOSM.XmlResolver = null;

            List<string> geometryList = new List<string>();
            List<Curve> courtyardList = new List<Curve>();
            List<Curve> buildingList = new List<Curve>();
            List<Curve> roadList = new List<Curve>();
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
            double 緯度latitude = 32.78014;
            double 経度longitude = -96.800451;

            if (doc.EarthAnchorPoint.EarthLocationIsSet())
            {
                緯度latitude = doc.EarthAnchorPoint.EarthBasepointLatitude;
                経度longitude = doc.EarthAnchorPoint.EarthBasepointLongitude;
            }

            RhinoGet.GetNumber("latitude", true, ref 緯度latitude);
            RhinoGet.GetNumber("longitude", true, ref 経度longitude);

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

            Transform earthToModel = RhinoDoc.ActiveDoc.EarthAnchorPoint.GetModelToEarthTransform(UnitSystem.None);
            Transform modelToEarth;

            earthToModel.TryGetInverse(out modelToEarth);

            XmlNodeList osm_nodes = xmlOSM.GetElementsByTagName("node");

            //building lists
            Dictionary<string, List<double>> building_nodes = new Dictionary<string, List<double>>();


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


                building_nodes.Add(node_id, point);
            }


            //-------------------------------
            //extract out relevant way details
            XmlNodeList osm_ways = xmlOSM.GetElementsByTagName("way");

            for (int w = 0; w < osm_ways.Count; w++)
            {
                List<Point3d> initialRoadList = new List<Point3d>();

                foreach (XmlNode Node in osm_ways[w].ChildNodes)
                {
                    if (Node.Name == "nd")
                    {
                        string refName = Node.Attributes["ref"].Value;

                        if (building_nodes.ContainsKey(refName))
                        {
                            List<double> point = building_nodes[refName];
                            Point3d cvPoint = new Point3d(point[1], point[0], 0);
                            Point3d cvPoint2 = modelToEarth * cvPoint / RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Meters);

                            initialRoadList.Add(cvPoint2);
                        }
                    }
                }

                Curve roadCrv = new PolylineCurve(initialRoadList).ToNurbsCurve();
                if (roadCrv != null)
                    buildingList.Add(roadCrv);

                //-------------------------------
                //building
                bool[] buildingB = new bool[osm_ways.Count];

                foreach (XmlNode Node in osm_ways[w].ChildNodes)
                {
                    if (Node.Name == "tag")
                    {
                        if (Node.Attributes["k"].Value.Contains("building"))
                            buildingB[w] = true;

                    }
                }

                for (int w1 = 0; w1 < osm_ways.Count; w1++)
                {
                    if (buildingB[w1])
                    {
                        List<Point3d> initial_buildingList = new List<Point3d>();

                        foreach (XmlNode Node in osm_ways[w1].ChildNodes)
                        {
                            if (Node.Name == "nd")
                            {
                                string refName = Node.Attributes["ref"].Value;

                                if (building_nodes.ContainsKey(refName))
                                {
                                    List<double> point = building_nodes[refName];
                                    Point3d cvPoint = new Point3d(point[1], point[0], 0);
                                    Point3d cvPoint2 = modelToEarth * cvPoint / RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Meters);

                                    initial_buildingList.Add(cvPoint2);
                                }
                            }
                        }

                        Curve buildingCrv = new PolylineCurve(initial_buildingList).ToNurbsCurve();
                        if (buildingCrv != null)
                            courtyardList.Add(buildingCrv);
                    }
                }

                //-------------------------------
                //airport
                bool[] aerowayB = new bool[osm_ways.Count];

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
                        List<Point3d> initial_terminalList = new List<Point3d>();

                        foreach (XmlNode Node in osm_ways[w1].ChildNodes)
                        {
                            if (Node.Name == "nd")
                            {
                                string refName = Node.Attributes["ref"].Value;

                                if (building_nodes.ContainsKey(refName))
                                {
                                    List<double> point = building_nodes[refName];
                                    Point3d cvPoint = new Point3d(point[1], point[0], 0);
                                    Point3d cvPoint2 = modelToEarth * cvPoint / RhinoMath.UnitScale(RhinoDoc.ActiveDoc.ModelUnitSystem, UnitSystem.Meters);

                                    initial_terminalList.Add(cvPoint2);
                                }
                            }
                        }

                        Curve terminalCrv = new PolylineCurve(initial_terminalList).ToNurbsCurve();
                        if (terminalCrv != null)
                            roadList.Add(terminalCrv);
                    }
                }

            }

            //try making layers
            string lightLayerPath1 = "5-light";
            string middlePath = "1-heavy";
            string heavyLayerPath = "0-x-heavy";

            //building layer
            Layer layer1 = null;
            layer1 = doc.Layers.FindName(lightLayerPath1);

            if (layer1 == null)
            {
                Layer newLayer1 = new Layer();
                newLayer1.Name = lightLayerPath1;
                newLayer1.Color = System.Drawing.Color.FromArgb(209, 209, 209);
                newLayer1.PlotWeight = 0.13;
                layer1 = doc.Layers.FindIndex(doc.Layers.Add(newLayer1));
            }

            ObjectAttributes layerAttribute1 = new ObjectAttributes();
            layerAttribute1.LayerIndex = layer1.Index;
            layerAttribute1.DisplayOrder = -1;

            //add layer curves
            for (int c = 0; c < buildingList.Count; c++)
            {
                doc.Objects.AddCurve(buildingList[c], layerAttribute1);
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
            for (int c = 0; c < courtyardList.Count; c++)
            {
                ObjectAttributes courtyardAttribute = new ObjectAttributes();
                doc.Objects.AddCurve(courtyardList[c], middleAttribute);
            }

            //road layer
            Layer layerPath3 = null;
            layerPath3 = doc.Layers.FindName(heavyLayerPath);

            if (layerPath3 == null)
            {
                Layer newLayer3 = new Layer();
                newLayer3.Name = heavyLayerPath;
                newLayer3.Color = System.Drawing.Color.FromArgb(17, 17, 17);
                newLayer3.PlotWeight = 0.7;
                layerPath3 = doc.Layers.FindIndex(doc.Layers.Add(newLayer3));
            }

            ObjectAttributes layerAttribute3 = new ObjectAttributes();
            layerAttribute3.LayerIndex = layerPath3.Index;
            layerAttribute3.DisplayOrder = +2;

            for (int c = 0; c < roadList.Count; c++)
            {
                ObjectAttributes roadAttribute = new ObjectAttributes();
                doc.Objects.AddCurve(roadList[c], layerAttribute3);
            }


            RhinoApp.WriteLine("OSM file imported");

            return Result.Success;
        }
    }
}
