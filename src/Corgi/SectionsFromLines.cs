/*
 * Turns picked curves into section layouts. RunCommand reads a drawing scale and a clipping depth,
 * makes sure a parent layer with cut-line and far-clipping sublayers exists, and reduces each
 * curve to a level line between its end points. AddSectionFromLine then builds a new page layout
 * holding one full-page detail that looks at that line at the given scale, plus a pair of hidden
 * clipping planes aimed only at that detail, and records their ids on the detail. All changes made
 * by one run sit in a single undo record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using System.Drawing;
using Rhino.Geometry;
using Rhino.UI;

namespace Corgi
{
    public class SectionsFromLines:Command
    {
        public SectionsFromLines()
        {
            Instance = this;
        }

        ///<summary>The only instance of the SectionsFromLines command.</summary>
        public static SectionsFromLines Instance
        {
            get;private set;
        }

        public override string EnglishName =>"SectionsFromLines";


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var undoRecordSerialNumber = doc.BeginUndoRecord("SectionsFromLines");

            var go = new GetObject();
            go.SetCommandPrompt("select curves");
            go.GeometryFilter = ObjectType.Curve;
            go.GroupSelect = true;
            // Accepts one or more curves; group selection lets one pick take a whole group.
            go.GetMultiple(1,0);
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;

            if (go.CommandResult() != Result.Success)
            {
                return go.CommandResult();
            }

            double scale = 1200.0;
            // The prompt's result is not read: unless a number is entered the scale stays 1200,
            // which later becomes a 1:1200 detail.
            RhinoGet.GetNumber("Scale 1:x",true, ref scale);

            double farOffset = 100.0;
            RhinoGet.GetNumber("Clipping Offset",true, ref farOffset);




            int saveLayer = doc.Layers.CurrentLayerIndex;

            //create layers if they don't exist
            int dataLayerIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL",-1);

            // Layers are looked up by full path and created only when missing, so repeated runs
            // reuse them; both sublayers are parented by the id of the parent that was found or
            // just added.
            if (dataLayerIndex == -1)
            {
                Rhino.DocObjects.Layer parent = new Layer();
                parent.Name = "02 GEOMETRY CTRL";
                parent.Color = Color.FromArgb(243,243,243);
                parent.PlotColor = Color.FromArgb(243,243,243);
                parent.PlotWeight = 0.001;
                dataLayerIndex = doc.Layers.Add(parent);
            }

            Rhino.DocObjects.Layer parentLayer = doc.Layers.FindIndex(dataLayerIndex);

            int cutLayerIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL::Section Cut Line",-1);
            if (cutLayerIndex == -1)
            {
                Layer cutLineLayer = new Layer();
                cutLineLayer.ParentLayerId = parentLayer.Id;
                cutLineLayer.Name = "Section Cut Line";
                cutLineLayer.Color = Color.FromArgb(1,1,1);
                cutLineLayer.PlotColor = Color.FromArgb(1,1,1);
                cutLineLayer.PlotWeight = 0.7;
                cutLayerIndex = doc.Layers.Add(cutLineLayer);
            }

            int farClippingIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL::Section Far Clipping",-1);
            if (farClippingIndex == -1)
            {
                Layer farClippingLayer = new Layer();
                farClippingLayer.ParentLayerId = parentLayer.Id;
                farClippingLayer.Name = "Section Far Clipping";
                farClippingLayer.Color = Color.FromArgb(127,127,127);
                farClippingLayer.PlotColor = Color.FromArgb(127,127,127);
                farClippingLayer.PlotWeight = 0.0;
                farClippingIndex = doc.Layers.Add(farClippingLayer);
            }
            


            // Only the curve's end points are used, lowered to the smaller of their two Z values,
            // so a curve from Z 3 to Z 5 gives a level line at Z 3; any bends between the ends are
            // ignored.
            for	(int i=0;	i<go.ObjectCount;	i++)
            {
                RhinoObject obj =	go.Object(i).Object();
                Curve crv = (Curve)obj.Geometry;

                Point3d start = crv.PointAtStart;
                Point3d end = crv.PointAtEnd;

                double elevation = Math.Min(start.Z,end.Z);
                start.Z =elevation;
                end.Z = elevation;
                Line sectionLine = new Line(start,end);

                AddSectionFromLine(doc,sectionLine,scale,farOffset,cutLayerIndex,farClippingIndex);

            }

            doc.EndUndoRecord(undoRecordSerialNumber);

            return Result.Success;
        }

        /// <summary>
        /// Returns Failure only when the page view cannot be added; if the page exists but its
        /// detail cannot be created, it still returns Success without the view setup, clipping
        /// planes or user strings.
        /// </summary>
        public static Result AddSectionFromLine(	RhinoDoc doc,	Line sectionLine, double scale, double farOffset,int cutLineIndex, int farClippingIndex)
        {
            // The section plane sits at the line's midpoint with its X axis pointing from the end
            // back to the start and its Y axis along world Z, so its normal is horizontal and
            // perpendicular to the line.
            var plane = new Plane(sectionLine.PointAt(0.5), sectionLine.From - sectionLine.To, Vector3d.ZAxis);
            double nearOffset = 0;


            // The page defaults to 17 by 11 inches converted to page units; for any metric model
            // unit it becomes 420 by 297 millimetres, also converted to page units, whatever unit
            // the page itself uses.
            double paperUnitScale = RhinoMath.UnitScale(UnitSystem.Inches, doc.PageUnitSystem);
            double modelUnitScale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);
            double width = 17.0 * paperUnitScale;
            double height = 11.0 * paperUnitScale;
            bool isMetricModelAndPaper = false;
            switch (doc.ModelUnitSystem)
            {
                case UnitSystem.Millimeters:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Centimeters:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Decimeters:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Meters:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Dekameters:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Hectometers:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Kilometers:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Megameters:
                    isMetricModelAndPaper = true;
                    break;
                case UnitSystem.Gigameters:
                    isMetricModelAndPaper = true;
                    break;
            }
            if (isMetricModelAndPaper)
            {
                width = 420.0 * modelUnitScale;
                height = 297.0 * modelUnitScale;
            }






            
            

            Rhino.Display.RhinoPageView[] views = doc.Views.GetPageViews();
            // Layout names count existing page views plus one: with two pages already present the
            // new one is Section 3.
            int viewCount = null == views ? 1 : views.Length + 1;
            string viewName = string.Format("Section {0}", viewCount);


            Rhino.Display.RhinoPageView pageView = doc.Views.AddPageView(viewName, width, height);
            if (null != pageView)
            {
                Point2d viewportTopLeft = new Point2d(0.0, height);
                Point2d viewportBottomRight = new Point2d(width, 0.0);
                Rhino.DocObjects.DetailViewObject detail = pageView.AddDetailView(viewName, viewportTopLeft, viewportBottomRight, Rhino.Display.DefinedViewportProjection.Top);
                if (null != detail)
                {
                    // "Activate" the current detail inside the current page. This is the detail
                    // object that all changes to the attributes will get applied to.
                    pageView.SetActiveDetail(detail.Id);
                    // The detail starts as a Top view and is then aimed at the section plane, its
                    // X and Y matching the plane's axes; each group of viewport edits is committed
                    // before the next.
                    detail.Viewport.SetToPlanView(plane.Origin, plane.XAxis, plane.YAxis, true);
                    detail.CommitViewportChanges();
                    detail.Viewport.DisplayMode = Rhino.Display.DisplayModeDescription.GetDisplayMode(Rhino.Display.DisplayModeDescription.AmbientOcclusionId);
                    detail.CommitViewportChanges();
                    // Set some common detail attributes.
                    detail.Viewport.ConstructionGridVisible = false;
                    detail.CommitViewportChanges();
                    detail.Viewport.ConstructionAxesVisible = false;
                    detail.Viewport.WorldAxesVisible = false;
                    detail.CommitViewportChanges();

                    // Set model scale for detail and lock projection
                    detail.DetailGeometry.SetScale(scale, UnitSystem.Inches, 1, UnitSystem.Inches);
                    // SetScale makes scale model inches equal one page inch, so with the same unit
                    // on both sides 1200 gives 1:1200; locking keeps that projection fixed in the
                    // detail.
                    detail.DetailGeometry.IsProjectionLocked = true;
                    detail.CommitChanges();

                    // Add a near clipping plane to the model space using this detail view as its target.
                    List<Guid> targetViews = new List<Guid>();
                    // Both clipping planes list only this detail's viewport as their target, so
                    // they clip this view and no other.
                    targetViews.Add(detail.Viewport.Id);



                    var attributes = new ObjectAttributes();
                    attributes.Visible = false;
                    attributes.LayerIndex = cutLineIndex;
                    attributes.Name = viewName+" nearClip";
                    // The near plane passes through the section line with its X axis reversed, so
                    // its normal points opposite to the section plane's normal; its size values
                    // are 1 and 1.
                    var planeCR = new Plane(plane.PointAt(0.0, 0.0, 0.0), plane.PointAt(-1.0, 0.0, 0.0), plane.PointAt(0.0, 1.0, 0.0));
                    var clippingPlaneId = doc.Objects.AddClippingPlane(planeCR, 1, 1, targetViews,attributes);

                    // Add a far clipping plane to the model space with the same constraints as above.



                    var planeFC = new Plane(plane.PointAt(0.0, 0.0, -1*farOffset), plane.PointAt(1.0, 0.0, -1*farOffset), plane.PointAt(0.0, 1.0, -1*farOffset));

                    var farAttributes = new ObjectAttributes();
                    farAttributes.Visible = false;
                    farAttributes.LayerIndex = farClippingIndex;
                    farAttributes.Name = viewName + " farClip";


                    // The far plane, built just above, lies farOffset back along the section
                    // plane's normal and keeps that plane's orientation, so the two clipping
                    // planes face opposite ways; its size values are half of farOffset, 50 each
                    // for an offset of 100.
                    var farClippingPlaneId = doc.Objects.AddClippingPlane(planeFC, farOffset*0.5, farOffset * 0.5, targetViews,farAttributes);

                    // The clipping plane ids and offsets are stored as user strings on the detail
                    // under these keys; the near offset is always 0.
                    detail.DetailGeometry.SetUserString("nearClipID",clippingPlaneId.ToString());
                    detail.DetailGeometry.SetUserString("nearClip offset", nearOffset.ToString());
                    detail.DetailGeometry.SetUserString("farClipID", farClippingPlaneId.ToString());
                    detail.DetailGeometry.SetUserString("farClip offset", farOffset.ToString());
                }

                return Result.Success;
            }


            return Result.Failure;

        }
    }
}
