/*
 * Imports OpenStreetMap data into the active Rhino document as curves. It first confirms or asks
 * for the document's earth anchor latitude and longitude. It then downloads the map for an 8 km
 * square around the model base point and converts each way's node chain into a model-space curve.
 * Every way goes on the light layer. Ways tagged as buildings also go on the heavy layer, and
 * aeroway terminals also go on the extra-heavy layer. Layer creation happens before any curve is
 * added, so the layer indices are valid when the objects are added.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Corgi
{
    public class ImportOSMCommand : Rhino.Commands.Command
    {
        /// <summary>
        /// Rhino constructs the command once when the plug-in loads, and that object is stored in
        /// Instance.
        /// </summary>
        public ImportOSMCommand()
        {
            Instance = this;
        }
        ///<summary>The only instance of the ImportOSM command.</summary>
        public static ImportOSMCommand Instance { get; private set; }

        public override string EnglishName => "ImportOSM";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            XmlDocument osmDocument = new XmlDocument();
            List<Curve> allCurves = new List<Curve>();
            List<Curve> buildingCurves = new List<Curve>();
            List<Curve> terminalCurves = new List<Curve>();

            Rhino.RhinoApp.Write("set EarthAnchorPoint ");
            // Default latitude and longitude, used only when the document has no earth location
            // set.
            double latitude = 32.78014;
            double longitude = -96.800451;
            if (doc.EarthAnchorPoint.EarthLocationIsSet())
            {
                latitude = doc.EarthAnchorPoint.EarthBasepointLatitude;
                longitude = doc.EarthAnchorPoint.EarthBasepointLongitude;
            }
            // The prompts start from the current values, so pressing Enter keeps the stored or
            // default coordinates.
            RhinoGet.GetNumber("latitude", true, ref latitude);
            RhinoGet.GetNumber("longitude", true, ref longitude);
            EarthAnchorPoint anchorPoint = doc.EarthAnchorPoint;
            anchorPoint.EarthBasepointLatitude = latitude;
            anchorPoint.EarthBasepointLongitude = longitude;
            // EarthAnchorPoint is read, edited and assigned back so that the new coordinates are
            // stored on the document.
            doc.EarthAnchorPoint = anchorPoint;

            // After this transform, a point's X is longitude and Y is latitude, in degrees; its
            // inverse maps node coordinates back into model units.
            Transform modelToEarth = Rhino.RhinoDoc.ActiveDoc.EarthAnchorPoint.GetModelToEarthTransform(doc.ModelUnitSystem);
            Transform earthToModel;
            modelToEarth.TryGetInverse(out earthToModel);

            double meterScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            // The 4000 m half-size is scaled to model units. In millimetres meterScale is 1000, so
            // halfExtent is 4,000,000 and the box spans 8 km on each side of the base point.
            double halfExtent = 4000.0 * meterScale;
            Point3d basePoint = doc.EarthAnchorPoint.ModelBasePoint;
            Point3d upperCorner = basePoint + new Vector3d(halfExtent, halfExtent, 0.0);
            Point3d lowerCorner = basePoint - new Vector3d(halfExtent, halfExtent, 0.0);
            // Once transformed, the corners become minimum and maximum longitude and latitude,
            // which is the order the bbox query string uses.
            upperCorner = modelToEarth * upperCorner;
            lowerCorner = modelToEarth * lowerCorner;

            Layer heavyLayer, mediumLayer, lightLayer;
            // The outs arrive in light, medium, heavy order, matching the layers named "05-light",
            // "01-heavy" and "00-x-heavy".
            makeLayers(doc, out lightLayer, out mediumLayer, out heavyLayer);

            Rhino.RhinoApp.WriteLine(" ");
            Rhino.RhinoApp.WriteLine("loading OSM data");
            // The CORGI_OVERPASS_URL environment variable, if set, replaces the default endpoint.
            // Invariant culture with four decimals keeps the bbox using dots, such as -96.8364,
            // whatever the system locale.
            string url = (Environment.GetEnvironmentVariable("CORGI_OVERPASS_URL") ?? "https://overpass-api.de/api/map") + "?bbox="
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", lowerCorner.X) + ","
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", lowerCorner.Y) + ","
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", upperCorner.X) + ","
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", upperCorner.Y);
            // DTD processing is prohibited, so a downloaded document that declares a DTD fails to
            // load instead of being expanded.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader reader = XmlReader.Create(url, readerSettings))
            {
                osmDocument.Load(reader);
            }

            // node id -> latitude, longitude
            XmlNodeList nodes = osmDocument.GetElementsByTagName("node");
            // Keys are node ids; each value holds latitude at index 0 and longitude at index 1.
            // Add throws on a repeated id.
            Dictionary<string, List<double>> nodeCoordinates = new Dictionary<string, List<double>>();
            for (int i = 0; i < nodes.Count; i++)
            {
                string id = nodes[i].Attributes["id"].Value;
                List<double> coordinates = new List<double>();
                double nodeLatitude = 0.0;
                // If parsing fails, the coordinate stays 0.0 and the node is still stored.
                double.TryParse(nodes[i].Attributes["lat"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out nodeLatitude);
                double nodeLongitude = 0.0;
                double.TryParse(nodes[i].Attributes["lon"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out nodeLongitude);
                coordinates.Add(nodeLatitude);
                coordinates.Add(nodeLongitude);
                nodeCoordinates.Add(id, coordinates);
            }

            XmlNodeList ways = osmDocument.GetElementsByTagName("way");
            for (int i = 0; i < ways.Count; i++)
            {
                List<Point3d> wayPoints = new List<Point3d>();
                foreach (XmlNode child in ways[i].ChildNodes)
                {
                    if (child.Name == "nd")
                    {
                        string reference = child.Attributes["ref"].Value;
                        // References to nodes that are not in the download, such as ones outside
                        // the bbox, are skipped. A way can therefore lose vertices or end up with
                        // too few to form a curve.
                        if (nodeCoordinates.ContainsKey(reference))
                        {
                            List<double> coordinates = nodeCoordinates[reference];
                            // Swapping the indices puts longitude in X and latitude in Y, matching
                            // the earth-space layout of modelToEarth.
                            Point3d earthPoint = new Point3d(coordinates[1], coordinates[0], 0.0);
                            Point3d modelPoint = earthToModel * earthPoint;
                            wayPoints.Add(modelPoint);
                        }
                    }
                }
                Curve wayCurve = new PolylineCurve(wayPoints).ToNurbsCurve();
                // The null check keeps a failed conversion out of the list.
                if (wayCurve != null)
                    allCurves.Add(wayCurve);

                // The array is new on each pass of the outer loop, so only entry i can be set. The
                // scan below therefore adds at most this one way's building curve.
                bool[] isBuilding = new bool[ways.Count];
                foreach (XmlNode child in ways[i].ChildNodes)
                {
                    if (child.Name == "tag")
                    {
                        // The key test is a substring match, so keys such as "building:levels"
                        // also mark the way as a building.
                        if (child.Attributes["k"].Value.Contains("building"))
                            isBuilding[i] = true;
                    }
                }
                for (int j = 0; j < ways.Count; j++)
                {
                    if (isBuilding[j])
                    {
                        List<Point3d> buildingPoints = new List<Point3d>();
                        foreach (XmlNode child in ways[j].ChildNodes)
                        {
                            if (child.Name == "nd")
                            {
                                string reference = child.Attributes["ref"].Value;
                                if (nodeCoordinates.ContainsKey(reference))
                                {
                                    List<double> coordinates = nodeCoordinates[reference];
                                    Point3d earthPoint = new Point3d(coordinates[1], coordinates[0], 0.0);
                                    Point3d modelPoint = earthToModel * earthPoint;
                                    buildingPoints.Add(modelPoint);
                                }
                            }
                        }
                        Curve buildingCurve = new PolylineCurve(buildingPoints).ToNurbsCurve();
                        if (buildingCurve != null)
                            buildingCurves.Add(buildingCurve);
                    }
                }

                // Same pattern as the building check. The way qualifies when some tag's key
                // contains "aeroway" and that same tag's value contains "terminal", for example
                // aeroway=terminal.
                bool[] isTerminal = new bool[ways.Count];
                foreach (XmlNode child in ways[i].ChildNodes)
                {
                    if (child.Name == "tag")
                    {
                        if (child.Attributes["k"].Value.Contains("aeroway") && child.Attributes["v"].Value.Contains("terminal"))
                            isTerminal[i] = true;
                    }
                }
                for (int j = 0; j < ways.Count; j++)
                {
                    if (isTerminal[j])
                    {
                        List<Point3d> terminalPoints = new List<Point3d>();
                        foreach (XmlNode child in ways[j].ChildNodes)
                        {
                            if (child.Name == "nd")
                            {
                                string reference = child.Attributes["ref"].Value;
                                if (nodeCoordinates.ContainsKey(reference))
                                {
                                    List<double> coordinates = nodeCoordinates[reference];
                                    Point3d earthPoint = new Point3d(coordinates[1], coordinates[0], 0.0);
                                    Point3d modelPoint = earthToModel * earthPoint;
                                    terminalPoints.Add(modelPoint);
                                }
                            }
                        }
                        Curve terminalCurve = new PolylineCurve(terminalPoints).ToNurbsCurve();
                        if (terminalCurve != null)
                            terminalCurves.Add(terminalCurve);
                    }
                }
            }

            ObjectAttributes lightAttributes = new ObjectAttributes();
            lightAttributes.LayerIndex = lightLayer.Index;
            // DisplayOrder sets the draw order: terminals (2) over buildings (1) over plain ways
            // (-1). This is needed because a building or terminal way also has an identical light
            // copy.
            lightAttributes.DisplayOrder = -1;
            ObjectAttributes mediumAttributes = new ObjectAttributes();
            mediumAttributes.LayerIndex = mediumLayer.Index;
            mediumAttributes.DisplayOrder = 1;
            ObjectAttributes heavyAttributes = new ObjectAttributes();
            heavyAttributes.LayerIndex = heavyLayer.Index;
            heavyAttributes.DisplayOrder = 2;

            for (int i = 0; i < allCurves.Count; i++)
            {
                // The AddCurve calls add each curve under the given attributes, which place it on
                // the chosen layer.
                doc.Objects.AddCurve(allCurves[i], lightAttributes);
            }
            for (int i = 0; i < buildingCurves.Count; i++)
            {
                doc.Objects.AddCurve(buildingCurves[i], mediumAttributes);
            }
            for (int i = 0; i < terminalCurves.Count; i++)
            {
                doc.Objects.AddCurve(terminalCurves[i], heavyAttributes);
            }

            doc.Views.Redraw();
            Rhino.RhinoApp.WriteLine("OSM file imported");
            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Looks up each layer by name and creates it with its colour and plot weight only if
        /// missing. An existing layer is returned unchanged.
        /// </summary>
        private void makeLayers(Rhino.RhinoDoc doc, out Layer layer5, out Layer layer1, out Layer layer0)
        {
            string lightName = "05-light";
            string heavyName = "01-heavy";
            string extraHeavyName = "00-x-heavy";

            layer5 = doc.Layers.FindName(lightName);
            if (layer5 == null)
            {
                layer5 = doc.Layers.FindIndex(doc.Layers.Add(lightName, System.Drawing.Color.FromArgb(209, 209, 209)));
                layer5.PlotWeight = 0.13;
            }

            layer1 = doc.Layers.FindName(heavyName);
            if (layer1 == null)
            {
                layer1 = doc.Layers.FindIndex(doc.Layers.Add(heavyName, System.Drawing.Color.FromArgb(53, 53, 53)));
                layer1.PlotWeight = 0.5;
            }

            layer0 = doc.Layers.FindName(extraHeavyName);
            if (layer0 == null)
            {
                layer0 = doc.Layers.FindIndex(doc.Layers.Add(extraHeavyName, System.Drawing.Color.FromArgb(17, 17, 17)));
                layer0.PlotWeight = 0.7;
            }
        }
    }
}
