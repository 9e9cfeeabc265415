using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Corgi
{
    public class Arrow : Rhino.Commands.Command
    {
        public Arrow()
        {
            Instance = this;
        }
        ///<summary>The only instance of the Arrow command.</summary>
        public static Arrow Instance { get; private set; }

        public override string EnglishName => "Arrow";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("Add Arrow", EnglishName);
            double meterScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            double totalWidth = Settings.GetDouble("RibbonMultipleTotalWidth", 1.0);
            RhinoGet.GetNumber("Total Width", true, ref totalWidth, double.MinValue, double.MaxValue);
            Settings.SetDouble("RibbonMultipleTotalWidth", totalWidth);
            double arrowScale = Settings.GetDouble("ArrowScale", 5.0 * meterScale);
            double cornerRadius = Settings.GetDouble("ArrowRadius", 10.0 * meterScale);

            ObjRef[] curveRefs;
            Rhino.Commands.Result result = RhinoGet.GetMultipleObjects("select curves", false, ObjectType.Curve, out curveRefs);
            if (result != Rhino.Commands.Result.Success)
                return Rhino.Commands.Result.Failure;
            if (curveRefs.Length < 1)
                return Rhino.Commands.Result.Failure;

            // curves drawn on a layout get sizes in paper scale
            ActiveSpace space = curveRefs[0].Object().Attributes.Space;
            if (space == ActiveSpace.PageSpace)
            {
                arrowScale = 0.003 * meterScale;
                cornerRadius = 0.01 * meterScale;
            }

            result = RhinoGet.GetNumber("arrow head size", true, ref arrowScale, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, double.MaxValue);
            if (result != Rhino.Commands.Result.Success)
                return Rhino.Commands.Result.Failure;

            result = RhinoGet.GetNumber("path corner radius", true, ref cornerRadius, 0.0, double.MaxValue);
            if (result != Rhino.Commands.Result.Success)
                return Rhino.Commands.Result.Failure;

            Settings.SetDouble("ArrowScale", arrowScale);
            Settings.SetDouble("ArrowRadius", cornerRadius);

            for (int i = 0; i < curveRefs.Length; i++)
            {
                Curve curve = curveRefs[i].Curve();

                Polyline arrowHead = new Polyline(3);
                arrowHead.Add(new Point3d(-0.75, 1.0, 0.0));
                arrowHead.Add(new Point3d(0.0, 0.0, 0.0));
                arrowHead.Add(new Point3d(-0.75, -1.0, 0.0));

                Vector3d side = Vector3d.CrossProduct(curve.TangentAtEnd, doc.Views.ActiveView.ActiveViewport.ConstructionPlane().ZAxis);
                Plane endPlane = new Plane(curve.PointAtEnd, curve.TangentAtEnd, side);
                Transform scaling = Transform.Scale(Point3d.Origin, arrowScale);
                Transform orientation = Transform.PlaneToPlane(Plane.WorldXY, endPlane);
                arrowHead.Transform(scaling);
                arrowHead.Transform(orientation);

                Curve filletedCurve = Curve.CreateFilletCornersCurve(curve, cornerRadius, doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);

                int groupIndex = doc.Groups.Add();
                ObjectAttributes attributes = curveRefs[i].Object().Attributes;
                attributes.AddToGroup(groupIndex);
                attributes.Name = "Arrow";
                string key = "Name";
                string value = "Arrow";
                attributes.SetUserString(key, value);

                doc.Objects.AddPolyline(arrowHead, attributes);
                if (filletedCurve != null)
                    doc.Objects.Replace(curveRefs[i].ObjectId, filletedCurve);
                doc.Objects.ModifyAttributes(curveRefs[i].ObjectId, attributes, true);
                doc.Groups.AddToGroup(groupIndex, curveRefs[i].ObjectId);
            }

            return Rhino.Commands.Result.Success;
        }
    }

    public class ImportEarthAnchorPointCommand : Rhino.Commands.Command
    {
        public ImportEarthAnchorPointCommand()
        {
            Instance = this;
        }
        ///<summary>The only instance of the ImportEarthAnchorPoint command.</summary>
        public static ImportEarthAnchorPointCommand Instance { get; private set; }

        public override string EnglishName => "ImportEarthAnchorPoint";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("select 3dm file");
            string fileName = "";
            Rhino.UI.OpenFileDialog dialog = new Rhino.UI.OpenFileDialog
            {
                Title = "Select Central File",
                Filter = "Rhino Files|*.3dm"
            };
            if (dialog.ShowOpenDialog())
            {
                fileName = dialog.FileName;
                Rhino.RhinoDoc sourceDoc = Rhino.RhinoDoc.OpenHeadless(fileName);
                doc.EarthAnchorPoint = sourceDoc.EarthAnchorPoint;
                sourceDoc.Dispose();
                Rhino.RhinoApp.WriteLine("earth anchor point imported");
            }
            return Rhino.Commands.Result.Success;
        }
    }

    public class ImportOSMCommand : Rhino.Commands.Command
    {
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
            double latitude = 32.78014;
            double longitude = -96.800451;
            if (doc.EarthAnchorPoint.EarthLocationIsSet())
            {
                latitude = doc.EarthAnchorPoint.EarthBasepointLatitude;
                longitude = doc.EarthAnchorPoint.EarthBasepointLongitude;
            }
            RhinoGet.GetNumber("latitude", true, ref latitude);
            RhinoGet.GetNumber("longitude", true, ref longitude);
            EarthAnchorPoint anchorPoint = doc.EarthAnchorPoint;
            anchorPoint.EarthBasepointLatitude = latitude;
            anchorPoint.EarthBasepointLongitude = longitude;
            doc.EarthAnchorPoint = anchorPoint;

            Transform modelToEarth = Rhino.RhinoDoc.ActiveDoc.EarthAnchorPoint.GetModelToEarthTransform(doc.ModelUnitSystem);
            Transform earthToModel;
            modelToEarth.TryGetInverse(out earthToModel);

            double meterScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            double halfExtent = 4000.0 * meterScale;
            Point3d basePoint = doc.EarthAnchorPoint.ModelBasePoint;
            Point3d upperCorner = basePoint + new Vector3d(halfExtent, halfExtent, 0.0);
            Point3d lowerCorner = basePoint - new Vector3d(halfExtent, halfExtent, 0.0);
            upperCorner = modelToEarth * upperCorner;
            lowerCorner = modelToEarth * lowerCorner;

            Layer heavyLayer, mediumLayer, lightLayer;
            makeLayers(doc, out lightLayer, out mediumLayer, out heavyLayer);

            Rhino.RhinoApp.WriteLine(" ");
            Rhino.RhinoApp.WriteLine("loading OSM data");
            string url = (Environment.GetEnvironmentVariable("CORGI_OVERPASS_URL") ?? "https://overpass-api.de/api/map") + "?bbox="
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", lowerCorner.X) + ","
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", lowerCorner.Y) + ","
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", upperCorner.X) + ","
                + string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", upperCorner.Y);
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
            using (XmlReader reader = XmlReader.Create(url, readerSettings))
            {
                osmDocument.Load(reader);
            }

            // node id -> latitude, longitude
            XmlNodeList nodes = osmDocument.GetElementsByTagName("node");
            Dictionary<string, List<double>> nodeCoordinates = new Dictionary<string, List<double>>();
            for (int i = 0; i < nodes.Count; i++)
            {
                string id = nodes[i].Attributes["id"].Value;
                List<double> coordinates = new List<double>();
                double nodeLatitude = 0.0;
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
                        if (nodeCoordinates.ContainsKey(reference))
                        {
                            List<double> coordinates = nodeCoordinates[reference];
                            Point3d earthPoint = new Point3d(coordinates[1], coordinates[0], 0.0);
                            Point3d modelPoint = earthToModel * earthPoint;
                            wayPoints.Add(modelPoint);
                        }
                    }
                }
                Curve wayCurve = new PolylineCurve(wayPoints).ToNurbsCurve();
                if (wayCurve != null)
                    allCurves.Add(wayCurve);

                bool[] isBuilding = new bool[ways.Count];
                foreach (XmlNode child in ways[i].ChildNodes)
                {
                    if (child.Name == "tag")
                    {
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
            lightAttributes.DisplayOrder = -1;
            ObjectAttributes mediumAttributes = new ObjectAttributes();
            mediumAttributes.LayerIndex = mediumLayer.Index;
            mediumAttributes.DisplayOrder = 1;
            ObjectAttributes heavyAttributes = new ObjectAttributes();
            heavyAttributes.LayerIndex = heavyLayer.Index;
            heavyAttributes.DisplayOrder = 2;

            for (int i = 0; i < allCurves.Count; i++)
            {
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

    public class DisplayColorByMaterial : Rhino.Commands.Command
    {
        public DisplayColorByMaterial()
        {
            Instance = this;
        }
        ///<summary>The only instance of the DisplayColorByMaterial command.</summary>
        public static DisplayColorByMaterial Instance { get; private set; }

        public override string EnglishName => "DisplayColorByMaterial";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("The {0} command will change to display color By Material.", EnglishName);
            Rhino.Input.Custom.GetObject getObjects = new Rhino.Input.Custom.GetObject();
            getObjects.SetCommandPrompt("Select objects");
            getObjects.EnablePreSelect(true, false);
            getObjects.ReferenceObjectSelect = true;
            getObjects.SubObjectSelect = false;
            getObjects.GroupSelect = true;
            getObjects.GeometryFilter = ObjectType.AnyObject;
            getObjects.GetMultiple(1, 0);
            if (getObjects.CommandResult() != Rhino.Commands.Result.Success)
                return getObjects.CommandResult();

            ObjRef[] objRefs = getObjects.Objects();
            foreach (ObjRef objRef in objRefs)
            {
                RhinoObject rhinoObject = objRef.Object();
                displayColorByMaterial(doc, rhinoObject);
            }
            doc.Views.Redraw();
            return Rhino.Commands.Result.Success;
        }

        private bool displayColorByMaterial(Rhino.RhinoDoc doc, RhinoObject obj)
        {
            obj.Attributes.ColorSource = ObjectColorSource.ColorFromMaterial;
            obj.CommitChanges();
            // blocks pass the setting on to their contents
            if (obj.ObjectType == ObjectType.InstanceReference)
            {
                InstanceReferenceGeometry instanceReference = obj.Geometry as InstanceReferenceGeometry;
                Guid definitionId = instanceReference.ParentIdefId;
                InstanceDefinition definition = doc.InstanceDefinitions.FindId(definitionId);
                RhinoObject[] definitionObjects = definition.GetObjects();
                for (int i = 0; i < definitionObjects.Length; i++)
                {
                    displayColorByMaterial(doc, definitionObjects[i]);
                }
            }
            return true;
        }
    }

    public class PlansFromLines : Rhino.Commands.Command
    {
        public PlansFromLines()
        {
            Instance = this;
        }
        ///<summary>The only instance of the PlansFromLines command.</summary>
        public static PlansFromLines Instance { get; private set; }

        public override string EnglishName => "PlansFromLines";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            uint undo = doc.BeginUndoRecord("PlansFromLines");

            Rhino.Input.Custom.GetObject getCurves = new Rhino.Input.Custom.GetObject();
            getCurves.SetCommandPrompt("select curves");
            getCurves.GeometryFilter = ObjectType.Curve;
            getCurves.GroupSelect = true;
            getCurves.GetMultiple(1, 0);
            getCurves.SubObjectSelect = false;
            getCurves.EnableClearObjectsOnEntry(false);
            getCurves.DeselectAllBeforePostSelect = false;
            if (getCurves.CommandResult() != Rhino.Commands.Result.Success)
            {
                doc.EndUndoRecord(undo);
                return getCurves.CommandResult();
            }

            double scale = 1200.0;
            RhinoGet.GetNumber("Scale 1:x", true, ref scale);
            double clippingOffset = 200.0;
            RhinoGet.GetNumber("Clipping Offset", true, ref clippingOffset);

            int controlLayerIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL", -1);
            if (controlLayerIndex == -1)
            {
                Layer controlLayerNew = new Layer();
                controlLayerNew.Name = "02 GEOMETRY CTRL";
                controlLayerNew.Color = System.Drawing.Color.FromArgb(243, 243, 243);
                controlLayerNew.PlotColor = System.Drawing.Color.FromArgb(243, 243, 243);
                controlLayerNew.PlotWeight = 0.001;
                controlLayerIndex = doc.Layers.Add(controlLayerNew);
            }
            Layer controlLayer = doc.Layers.FindIndex(controlLayerIndex);

            int cutLineIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL::Section Cut Line", -1);
            if (cutLineIndex == -1)
            {
                Layer cutLineLayer = new Layer();
                cutLineLayer.ParentLayerId = controlLayer.Id;
                cutLineLayer.Name = "Section Cut Line";
                cutLineLayer.Color = System.Drawing.Color.FromArgb(1, 1, 1);
                cutLineLayer.PlotColor = System.Drawing.Color.FromArgb(1, 1, 1);
                cutLineLayer.PlotWeight = 0.7;
                cutLineIndex = doc.Layers.Add(cutLineLayer);
            }

            int farClippingIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL::Section Far Clipping", -1);
            if (farClippingIndex == -1)
            {
                Layer farClippingLayer = new Layer();
                farClippingLayer.ParentLayerId = controlLayer.Id;
                farClippingLayer.Name = "Section Far Clipping";
                farClippingLayer.Color = System.Drawing.Color.FromArgb(127, 127, 127);
                farClippingLayer.PlotColor = System.Drawing.Color.FromArgb(127, 127, 127);
                farClippingLayer.PlotWeight = 0.0;
                farClippingIndex = doc.Layers.Add(farClippingLayer);
            }

            // flatten each line to the height of its lower end
            Curve[] curves = new Curve[getCurves.ObjectCount];
            for (int i = 0; i < curves.Length; i++)
            {
                curves[i] = (Curve)getCurves.Object(i).Object().Geometry;
                double lowestZ = Math.Min(curves[i].PointAtStart.Z, curves[i].PointAtEnd.Z);
                curves[i].SetStartPoint(new Point3d(curves[i].PointAtStart.X, curves[i].PointAtStart.Y, lowestZ));
                curves[i].SetEndPoint(new Point3d(curves[i].PointAtEnd.X, curves[i].PointAtEnd.Y, lowestZ));
            }

            Array.Sort(curves, (c1, c2) => c1.PointAtStart.Z.CompareTo(c2.PointAtStart.Z));

            for (int i = 0; i < curves.Length; i++)
            {
                Line sectionLine = new Line(curves[i].PointAtStart, curves[i].PointAtEnd);
                AddPlanFromLine(doc, sectionLine, scale, clippingOffset, cutLineIndex, farClippingIndex);
            }

            doc.EndUndoRecord(undo);
            return Rhino.Commands.Result.Success;
        }

        public static Rhino.Commands.Result AddPlanFromLine(Rhino.RhinoDoc doc, Line sectionLine, double scale, double farOffset, int cutLineIndex, int farClippingIndex)
        {
            double meterScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            double nearOffset = 1.2 * meterScale;

            Vector3d xAxis = sectionLine.From - sectionLine.To;
            Vector3d yAxis = Vector3d.CrossProduct(sectionLine.To - sectionLine.From, Vector3d.ZAxis);
            Plane plane = new Plane(sectionLine.PointAt(0.5), xAxis, yAxis);
            if (plane.ZAxis * Vector3d.ZAxis < 0.0)
            {
                plane.Flip();
            }

            double inchScale = RhinoMath.UnitScale(UnitSystem.Inches, doc.PageUnitSystem);
            double millimeterScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);
            double pageWidth = 17.0 * inchScale;
            double pageHeight = 11.0 * inchScale;

            bool isMetric = false;
            switch (doc.ModelUnitSystem)
            {
                case UnitSystem.Millimeters:
                case UnitSystem.Centimeters:
                case UnitSystem.Decimeters:
                case UnitSystem.Meters:
                case UnitSystem.Dekameters:
                case UnitSystem.Hectometers:
                case UnitSystem.Kilometers:
                case UnitSystem.Megameters:
                case UnitSystem.Gigameters:
                    isMetric = true;
                    break;
            }
            // metric models get an A3 landscape sheet
            if (isMetric)
            {
                pageWidth = 420.0 * millimeterScale;
                pageHeight = 297.0 * millimeterScale;
            }

            string height = string.Format("{0:0.000}", sectionLine.FromZ);
            string title = "Plan " + height;
            RhinoPageView pageView = doc.Views.AddPageView(title, pageWidth, pageHeight);
            if (pageView == null)
                return Rhino.Commands.Result.Failure;

            Point2d topLeft = new Point2d(0.0, pageHeight);
            Point2d bottomRight = new Point2d(pageWidth, 0.0);
            DetailViewObject detail = pageView.AddDetailView(title, topLeft, bottomRight, DefinedViewportProjection.Top);
            if (detail != null)
            {
                pageView.SetActiveDetail(detail.Id);
                detail.Viewport.SetConstructionPlane(plane);
                detail.CommitChanges();
                detail.Viewport.SetToPlanView(plane.Origin, plane.XAxis, plane.YAxis, true);
                detail.CommitViewportChanges();
                detail.Viewport.DisplayMode = DisplayModeDescription.GetDisplayMode(DisplayModeDescription.AmbientOcclusionId);
                detail.CommitViewportChanges();
                detail.Viewport.ConstructionGridVisible = false;
                detail.CommitViewportChanges();
                detail.Viewport.ConstructionAxesVisible = false;
                detail.Viewport.WorldAxesVisible = false;
                detail.CommitViewportChanges();
                detail.DetailGeometry.SetScale(scale, UnitSystem.Inches, 1.0, UnitSystem.Inches);
                detail.DetailGeometry.IsProjectionLocked = true;
                detail.CommitChanges();

                List<Guid> viewportIds = new List<Guid>();
                viewportIds.Add(detail.Viewport.Id);

                ObjectAttributes nearAttributes = new ObjectAttributes();
                nearAttributes.Visible = false;
                nearAttributes.LayerIndex = cutLineIndex;
                nearAttributes.Name = title;
                Plane nearPlane = new Plane(plane.PointAt(0.0, 0.0, nearOffset), plane.PointAt(-1.0, 0.0, nearOffset), plane.PointAt(0.0, 1.0, nearOffset));
                Guid nearClipId = doc.Objects.AddClippingPlane(nearPlane, 1.0, 1.0, viewportIds, nearAttributes);

                Plane farPlane = new Plane(plane.PointAt(0.0, 0.0, -farOffset), plane.PointAt(1.0, 0.0, -farOffset), plane.PointAt(0.0, 1.0, -farOffset));
                ObjectAttributes farAttributes = new ObjectAttributes();
                farAttributes.Visible = false;
                farAttributes.LayerIndex = farClippingIndex;
                farAttributes.Name = title;
                Guid farClipId = doc.Objects.AddClippingPlane(farPlane, farOffset * 0.5, farOffset * 0.5, viewportIds, farAttributes);

                detail.DetailGeometry.SetUserString("nearClipID", nearClipId.ToString());
                detail.DetailGeometry.SetUserString("nearClip offset", nearOffset.ToString());
                detail.DetailGeometry.SetUserString("farClipID", farClipId.ToString());
                detail.DetailGeometry.SetUserString("farClip offset", farOffset.ToString());
            }
            return Rhino.Commands.Result.Success;
        }
    }
}
