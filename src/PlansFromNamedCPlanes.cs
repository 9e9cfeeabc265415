/*
 * Builds one layout page for each named construction plane in the document, in order from the
 * lowest plane origin Z to the highest. RunCommand asks for a drawing scale and a far clipping
 * offset. It then finds or creates the clipping layers through MakeLayers and calls AddPlan once
 * per plane, all inside one undo record. AddPlan sizes the sheet from the unit systems and adds a
 * full-sheet top detail aligned to the plane, with a fixed and locked scale. It also adds two
 * hidden clipping planes, one above the plane and one below it, that act only in that detail, and
 * writes their ids and offsets onto the detail as user strings.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.DocObjects;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace Corgi
{
    public class PlansFromNamedCPlanes : Command
    {
        ///<summary>Public constructor</summary>
        public PlansFromNamedCPlanes()
        {
            // Every construction overwrites Instance, so it always refers to the most recently
            // created command object.
            Instance = this;
        }

        ///<summary>The only instance of the PlansFromNamedCPlanes command.</summary>
        public static PlansFromNamedCPlanes Instance { get; private set; }

        public override string EnglishName => "PlansFromNamedCPlanes";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // if there are no NamedCPlanes, return
            if (doc.NamedConstructionPlanes.Count < 1)
            {
                // With no named planes there is nothing to lay out, so the command returns Nothing
                // before any prompt or undo record.
                RhinoApp.WriteLine("no Named CPlanes saved in the file. Make 1 Named CPlane to start. Command cancelled.");
                return Result.Nothing;
            }

            // ask for the scale of the plan to make
            double scale = 1200;
            // Pressing Enter keeps 1200. The number is the x in 1:x and is applied later as model
            // inches per page inch, so 1200 gives 1:1200.
            var result = RhinoGet.GetNumber("Scale 1:x", true, ref scale);
            // Escape or any other non-success result ends the command before anything is added to
            // the document.
            if (result != Result.Success) return Result.Cancel;

            // The far offset is the distance below each plane to the lower clipping plane. It is
            // used as given in model units, so 4.0 in a millimeter model means 4 mm.
            double farOffset = 4.0;
            result = RhinoGet.GetNumber("Clipping Offset", true, ref farOffset);
            if (result != Result.Success) return Result.Cancel;

            // Define undo
            var rc = doc.BeginUndoRecord("PlansFromNamedCPlanes");
            // Layer creation and all clipping plane additions fall after BeginUndoRecord, so the
            // changes of one run are grouped under one undo step.
            int i_cutLineLayerIndex = 0;
            int i_farClippingIndex = 0;
            // MakeLayers writes both indices through ref, using either layers found by full path
            // or newly added ones.
            var success = MakeLayers(doc, ref i_cutLineLayerIndex, ref i_farClippingIndex);

            // Get named planes from doc
            Plane[] cPlaneArray = new Plane[doc.NamedConstructionPlanes.Count];
            // Only the Plane of each named construction plane is copied. Its name is not carried
            // over, because the layout is later named from its Z height.
            for (int i = 0; i < cPlaneArray.Length; i++)
            {
                cPlaneArray[i] = doc.NamedConstructionPlanes[i].Plane;
            }

            // Sort by height
            Array.Sort(cPlaneArray, delegate (Plane c1, Plane c2)
            {
                // Ascending origin Z adds layouts from the lowest level upward. Array.Sort is not
                // stable, so planes at equal Z keep no guaranteed order.
                return c1.Origin.Z.CompareTo(c2.Origin.Z);
            });



            for (int i = 0; i < cPlaneArray.Length; i++)
            {
                // Each plane gets its own layout, detail and pair of clipping planes, and all of
                // them share the two layer indices found above.
                AddPlan(doc, cPlaneArray[i], scale, farOffset, i_cutLineLayerIndex, i_farClippingIndex);
            }
            
            // All early returns happen before the record is opened, so this is the only place it
            // needs closing.
            doc.EndUndoRecord(rc);

            return Result.Success;
        }

        /// <summary>
        /// Finds a parent layer and two child layers by full path, adds whichever are missing with
        /// preset colors and plot weights, and passes the child indices back through ref. Layers
        /// that already exist are reused as they are, without changing their settings. Returns
        /// false when any Layers.Add gives a negative index, and true otherwise, including when all
        /// three layers already existed.
        /// </summary>
        private bool MakeLayers(RhinoDoc doc, ref int cutLineIndex, ref int farClippingIndex)
        {
            bool success = true;
            int i_currentLayerIndex = doc.Layers.CurrentLayerIndex;

            // parent layer
            int parentLayerIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL", -1);
            
            // check if it's already there
            if (parentLayerIndex == -1)
            {
                // The -1 passed to FindByFullPath is its not-found value, which is what triggers
                // creation. No ParentLayerId is set, so this layer is added at the top level.
                Layer parentLayer = new Layer();
                parentLayer.Name = "02 GEOMETRY CTRL";
                parentLayer.Color = Color.FromArgb(243, 243, 243);
                parentLayer.PlotColor = Color.FromArgb(243, 243, 243);
                parentLayer.PlotWeight = 0.001;
                parentLayerIndex = doc.Layers.Add(parentLayer);
                if (parentLayerIndex < 0)
                {
                    success=false;
                }
            }

            // The parent is fetched by index whether it was found or just created, because the
            // child layers need its Id rather than its index.
            var _parentLayer = doc.Layers.FindIndex(parentLayerIndex);



            ////////// cutLine layer

            cutLineIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL::Section Cut Line", -1);
            // The lookup uses the full path under the parent, so a layer with the same name
            // elsewhere in the tree is not reused.
            if (cutLineIndex == -1)
            {
                // Setting ParentLayerId below is what gives this layer the full path searched for
                // above. Without it, the next run would not find the layer and would add another
                // one.
                Layer cutLineLayer = new Layer();
                // make sure the parent layer is correct
                cutLineLayer.ParentLayerId = _parentLayer.Id;
                cutLineLayer.Name = "Section Cut Line";
                cutLineLayer.Color = Color.FromArgb(1, 1, 1);
                cutLineLayer.PlotColor = Color.FromArgb(1, 1, 1);
                cutLineLayer.PlotWeight = 0.7;
                cutLineIndex = doc.Layers.Add(cutLineLayer);
                if(cutLineIndex < 0){
                    success = false;
                }
            }



            ////////// far clipping layer

            farClippingIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL::Section Far Clipping", -1);
            // The far clipping layer follows the same find-or-add rule, with a grey color and a
            // plot weight of zero.
            if (farClippingIndex == -1)
            {
                Layer farClippingLayer = new Layer();
                farClippingLayer.ParentLayerId = _parentLayer.Id;
                farClippingLayer.Name = "Section Far Clipping";
                farClippingLayer.Color = Color.FromArgb(127, 127, 127);
                farClippingLayer.PlotColor = Color.FromArgb(127, 127, 127);
                farClippingLayer.PlotWeight = 0.0;
                farClippingIndex = doc.Layers.Add(farClippingLayer);
                if (farClippingIndex < 0)
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Builds the layout for one plane and returns Failure when the page view or its detail
        /// cannot be created, and Success otherwise.
        /// </summary>
        public static Result AddPlan(RhinoDoc doc, Plane cPlane, double scale, double farOffset, int cutLineIndex, int farClippingIndex)
        {
            // get scaling factor for model units
            double modelUnitScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);

            // get the real heights based on set rules
            double nearOffset = 0;

            // Get the near clipping based on fixed value
            nearOffset = 1.2 * modelUnitScale;
            
            // Find page layout size
            double pageUnits = RhinoMath.UnitScale(UnitSystem.Inches, doc.PageUnitSystem);
            // UnitScale(from, to) gives how many target units equal one source unit.
            // modelUnitScale turns meters into model units, so nearOffset is always 1.2 m (1200 in
            // millimeters, 120 in centimeters). pageUnits and pageMillimeters turn inches and
            // millimeters into page units.
            double pageMillimeters = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);

            // Set page size to 11x17 inches
            double pageWidth = 17.0 * pageUnits;
            // This is the default 17 by 11 inch sheet. On a millimeter page it comes out as 431.8
            // by 279.4.
            double pageHeight = 11.0 * pageUnits;

            var unitSystem = doc.ModelUnitSystem;
            bool metric = false;
            // The paper choice follows the model unit system, not the page unit system. Any listed
            // metric model unit switches to A3, while inches, feet and every unit not listed keep
            // the 17 by 11 inch sheet.
            switch (unitSystem) {
              case UnitSystem.Millimeters: metric = true; break;
              case UnitSystem.Centimeters: metric = true; break;
              case UnitSystem.Decimeters: metric = true; break;
              case UnitSystem.Meters: metric = true; break;
              case UnitSystem.Dekameters: metric = true; break;
              case UnitSystem.Hectometers: metric = true; break;
              case UnitSystem.Kilometers: metric = true; break;
              case UnitSystem.Megameters: metric = true; break;
              case UnitSystem.Gigameters: metric = true; break;
              default: break;
            }
            if(metric){
                // A3 paper size
                pageWidth = 420 * pageMillimeters;
                // A3 in page units. On an inch page this is about 16.54 by 11.69.
                pageHeight = 297 * pageMillimeters;
            }


            // Get all current page views
            RhinoPageView[] pageViews = doc.Views.GetPageViews();

            // Set layout name, page view name is the same
            string levelName = string.Format("{0:0.000}", cPlane.Origin.Z);
            // The name is the plane origin Z with three decimals in the current culture, so Z =
            // 3.5 gives "Plan 3.500". The same text names the page, the detail and both clipping
            // planes, so two planes at the same height produce the same name.
            string name = string.Format("Plan " + levelName);


            // Make a page view with the name
            RhinoPageView layout = doc.Views.AddPageView(name, pageWidth, pageHeight);
            //Make sure a valid view got created
            if (layout is null){
              return Result.Failure;
            }

            //Define the lower left and uppder right corner of the detail viewport
            Point2d corner1 = new Point2d(0, pageHeight);
            // The two points are opposite corners of the whole sheet, so the detail fills the page
            // edge to edge.
            Point2d corner2 = new Point2d(pageWidth, 0);

            //Make the Detail viewport
            DetailViewObject detailView = layout.AddDetailView(name, corner1, corner2, DefinedViewportProjection.Top);
            // Make sure a valid viewport got created
            if (detailView is null){
              // The page view added above is left in place on this return path.
              return Result.Failure;
            }
            // enters the plan view
            layout.SetActiveDetail(detailView.Id);


            // set construction plane and RHINO world axis
            // ! has to set CPlane first, otherwise cannot get exact planar top/bottom view
            detailView.Viewport.SetConstructionPlane(cPlane);
            detailView.CommitChanges();

            // Aligns the detail so it looks onto the plane, with the plane's X and Y as screen
            // axes. The last argument also sets the construction plane.
            detailView.Viewport.SetToPlanView(cPlane.Origin, cPlane.XAxis, cPlane.YAxis, true);
            detailView.CommitViewportChanges();

            // The display mode is looked up by its ambient occlusion id. The grid and axes are
            // then hidden, and each change is committed to the viewport in turn.
            detailView.Viewport.DisplayMode = DisplayModeDescription.GetDisplayMode(DisplayModeDescription.AmbientOcclusionId);
            detailView.CommitViewportChanges();

            detailView.Viewport.ConstructionGridVisible = false;
            detailView.CommitViewportChanges();

            detailView.Viewport.ConstructionAxesVisible = false;
            detailView.Viewport.WorldAxesVisible = false;
            detailView.CommitViewportChanges();

            // set the scale of the detail viewport
            detailView.DetailGeometry.SetScale(scale, UnitSystem.Inches, 1, UnitSystem.Inches);

            //Lock the view from changes
            detailView.DetailGeometry.IsProjectionLocked = true;

            // SetScale(scale, inches, 1, inches) makes one page inch show scale model inches,
            // which is 1:scale in any unit system. The projection lock stops navigation inside the
            // detail from changing it, and CommitChanges stores both settings on the detail.
            detailView.CommitChanges();

            // add clipping plane
            List<Guid> detailViewportId = new List<Guid>();
            // The clipping planes get only this detail's viewport id, so they cut the model in
            // this plan and in no other view.
            detailViewportId.Add(detailView.Viewport.Id);

            ObjectAttributes attributes = new ObjectAttributes();
            attributes.Visible = false;
            attributes.LayerIndex = cutLineIndex;
            // Both clipping planes are hidden objects on their own layers and carry the layout's
            // name, so they can be traced back to it.
            attributes.Name = name;

            // The -1 x point reverses the x axis. The near plane sits nearOffset along the plane
            // normal, and its normal points the opposite way to cPlane's, because (-X) × Y = -Z.
            var nearClipBottom = cPlane.PointAt(0, 0, nearOffset);
            var nearClipXDir = cPlane.PointAt(-1, 0, nearOffset);
            var nearClipYDir = cPlane.PointAt(0, 1, nearOffset);

            Plane nearPlane = new Plane(nearClipBottom, nearClipXDir, nearClipYDir);

            // The near clipping plane is drawn 1 by 1 in model units.
            var nearClipGuid = doc.Objects.AddClippingPlane(nearPlane, 1, 1, detailViewportId, attributes);

            var farClipBottom = cPlane.PointAt(0, 0, -farOffset);
            // The far plane lies farOffset below and keeps +X, so its normal matches cPlane's. The
            // two normals face each other across the band that runs from farOffset below the plane
            // to nearOffset above it.
            var farClipXDir = cPlane.PointAt(1, 0, -farOffset);
            var farClipYDir = cPlane.PointAt(0, 1, -farOffset);
            Plane farPlane = new Plane(farClipBottom, farClipXDir, farClipYDir);

            ObjectAttributes farAttributes = new ObjectAttributes();
            farAttributes.Visible = false;
            farAttributes.LayerIndex = farClippingIndex;
            farAttributes.Name = name;

            // Both magnitudes are half the far offset, so the default 4.0 gives 2 and 2.
            var farClipGuid = doc.Objects.AddClippingPlane(
                farPlane,
                farOffset * 0.5,
                farOffset * 0.5,
                detailViewportId,
                farAttributes);


            //record clipping plane ids and clipping offsets as user strings
            //so we can find these for later editing

            detailView.DetailGeometry.SetUserString("nearClipID", nearClipGuid.ToString());
            // Ids and offsets are stored as text under fixed keys, so anything reading them back
            // must use these exact key names, spaces included.
            detailView.DetailGeometry.SetUserString("nearClip offset", nearOffset.ToString());
            detailView.DetailGeometry.SetUserString("farClipID", farClipGuid.ToString());
            detailView.DetailGeometry.SetUserString("farClip offset", farOffset.ToString());


            return Result.Success;
        }

    }
}
