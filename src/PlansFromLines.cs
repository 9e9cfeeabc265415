using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;

namespace Corgi
{
    /// <summary>
    /// Command that makes one plan layout per selected curve. Each curve is treated as a straight
    /// line between its ends, and the curves are handled from lowest to highest.
    /// </summary>
    public class PlansFromLines : Rhino.Commands.Command
    {
        public PlansFromLines()
        {
            // Rhino creates each command once, so the object built here is the one exposed through
            // Instance.
            Instance = this;
        }
        ///<summary>The only instance of the PlansFromLines command.</summary>
        public static PlansFromLines Instance { get; private set; }

        public override string EnglishName => "PlansFromLines";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            // The undo record opens before selection, so every exit path below must call
            // EndUndoRecord with this serial.
            uint undo = doc.BeginUndoRecord("PlansFromLines");

            Rhino.Input.Custom.GetObject getCurves = new Rhino.Input.Custom.GetObject();
            getCurves.SetCommandPrompt("select curves");
            getCurves.GeometryFilter = ObjectType.Curve;
            getCurves.GroupSelect = true;
            // At least one curve is required, and a maximum of 0 means there is no upper limit.
            getCurves.GetMultiple(1, 0);
            getCurves.SubObjectSelect = false;
            getCurves.EnableClearObjectsOnEntry(false);
            getCurves.DeselectAllBeforePostSelect = false;
            if (getCurves.CommandResult() != Rhino.Commands.Result.Success)
            {
                // Closing the record here keeps a cancelled selection from leaving an undo record
                // open.
                doc.EndUndoRecord(undo);
                return getCurves.CommandResult();
            }

            double scale = 1200.0;
            RhinoGet.GetNumber("Scale 1:x", true, ref scale);
            // AddPlanFromLine uses this offset as-is in model units, while it converts the near
            // offset there from meters.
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
            // The parent layer is read back by index so the two child layers below can point at
            // its Id.
            Layer controlLayer = doc.Layers.FindIndex(controlLayerIndex);

            // Full paths join parent and child names with "::". An existing layer is reused
            // without changing its colors or weights.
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
                // Both ends take the lower Z. For example, ends at Z 3.0 and 5.0 both end up at
                // 3.0, so the plan is cut at the lower end.
                double lowestZ = Math.Min(curves[i].PointAtStart.Z, curves[i].PointAtEnd.Z);
                curves[i].SetStartPoint(new Point3d(curves[i].PointAtStart.X, curves[i].PointAtStart.Y, lowestZ));
                curves[i].SetEndPoint(new Point3d(curves[i].PointAtEnd.X, curves[i].PointAtEnd.Y, lowestZ));
            }

            // After flattening, start Z equals end Z, so sorting by start Z orders the layouts by
            // height.
            Array.Sort(curves, (c1, c2) => c1.PointAtStart.Z.CompareTo(c2.PointAtStart.Z));

            for (int i = 0; i < curves.Length; i++)
            {
                // Only the two end points are used, and any bends in the curve between them are
                // ignored.
                Line sectionLine = new Line(curves[i].PointAtStart, curves[i].PointAtEnd);
                AddPlanFromLine(doc, sectionLine, scale, clippingOffset, cutLineIndex, farClippingIndex);
            }

            doc.EndUndoRecord(undo);
            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Builds one layout page with a full-page detail looking down on a plane through the line.
        /// The view is clipped between nearOffset above that plane and farOffset below it.
        /// </summary>
        public static Rhino.Commands.Result AddPlanFromLine(Rhino.RhinoDoc doc, Line sectionLine, double scale, double farOffset, int cutLineIndex, int farClippingIndex)
        {
            double meterScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            // Near clipping sits 1.2 m above the plane, expressed in model units; for example,
            // 1200 in a millimeter model.
            double nearOffset = 1.2 * meterScale;

            // For a flat line from (0,0,3) to (10,0,3), X axis is (-1,0,0), Y axis is (0,-1,0) and
            // the normal is (0,0,1), so the plane is horizontal at Z 3. A vertical or zero-length
            // line gives a zero Y axis.
            Vector3d xAxis = sectionLine.From - sectionLine.To;
            Vector3d yAxis = Vector3d.CrossProduct(sectionLine.To - sectionLine.From, Vector3d.ZAxis);
            Plane plane = new Plane(sectionLine.PointAt(0.5), xAxis, yAxis);
            // Keeps the plane normal pointing up so the view looks down from above.
            if (plane.ZAxis * Vector3d.ZAxis < 0.0)
            {
                plane.Flip();
            }

            double inchScale = RhinoMath.UnitScale(UnitSystem.Inches, doc.PageUnitSystem);
            double millimeterScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);
            // The default sheet is 17 x 11 inches in page units; for example, 431.8 x 279.4 with
            // millimeter pages.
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

            // The title is the line height to three decimals, so Z 3.5 gives "Plan 3.500". Lines
            // at the same height get the same title.
            string height = string.Format("{0:0.000}", sectionLine.FromZ);
            string title = "Plan " + height;
            RhinoPageView pageView = doc.Views.AddPageView(title, pageWidth, pageHeight);
            if (pageView == null)
                return Rhino.Commands.Result.Failure;

            // The detail spans the whole page, from its top left corner to its bottom right
            // corner.
            Point2d topLeft = new Point2d(0.0, pageHeight);
            Point2d bottomRight = new Point2d(pageWidth, 0.0);
            DetailViewObject detail = pageView.AddDetailView(title, topLeft, bottomRight, DefinedViewportProjection.Top);
            if (detail != null)
            {
                pageView.SetActiveDetail(detail.Id);
                // The construction plane is set and committed before SetToPlanView, which then
                // aligns the view with the plane axes.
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
                // One page inch shows scale model inches, so 1200 gives 1:1200 whatever the units.
                detail.DetailGeometry.SetScale(scale, UnitSystem.Inches, 1.0, UnitSystem.Inches);
                detail.DetailGeometry.IsProjectionLocked = true;
                detail.CommitChanges();

                // Listing only this detail's viewport makes the clipping planes act on this plan
                // alone.
                List<Guid> viewportIds = new List<Guid>();
                viewportIds.Add(detail.Viewport.Id);

                ObjectAttributes nearAttributes = new ObjectAttributes();
                nearAttributes.Visible = false;
                nearAttributes.LayerIndex = cutLineIndex;
                nearAttributes.Name = title;
                // The reversed X point makes this plane's normal face down while the far plane's
                // faces up. The two therefore face each other across the slab from -farOffset to
                // +nearOffset.
                Plane nearPlane = new Plane(plane.PointAt(0.0, 0.0, nearOffset), plane.PointAt(-1.0, 0.0, nearOffset), plane.PointAt(0.0, 1.0, nearOffset));
                Guid nearClipId = doc.Objects.AddClippingPlane(nearPlane, 1.0, 1.0, viewportIds, nearAttributes);

                Plane farPlane = new Plane(plane.PointAt(0.0, 0.0, -farOffset), plane.PointAt(1.0, 0.0, -farOffset), plane.PointAt(0.0, 1.0, -farOffset));
                ObjectAttributes farAttributes = new ObjectAttributes();
                farAttributes.Visible = false;
                farAttributes.LayerIndex = farClippingIndex;
                farAttributes.Name = title;
                // The far plane is drawn farOffset/2 to each side; for example, 100 for an offset
                // of 200.
                Guid farClipId = doc.Objects.AddClippingPlane(farPlane, farOffset * 0.5, farOffset * 0.5, viewportIds, farAttributes);

                // Ids and offsets are stored under these exact keys, spaces included. The offsets
                // are written in the current culture's number format.
                detail.DetailGeometry.SetUserString("nearClipID", nearClipId.ToString());
                detail.DetailGeometry.SetUserString("nearClip offset", nearOffset.ToString());
                detail.DetailGeometry.SetUserString("farClipID", farClipId.ToString());
                detail.DetailGeometry.SetUserString("farClip offset", farOffset.ToString());
            }
            return Rhino.Commands.Result.Success;
        }
    }
}
