/*
 * Builds one layout page for each selected curve, using the rectangle that bounds the curve in its
 * own plane to place the plan and, when no scale is given, to size it. RunCommand collects the
 * curves along with Scale and Far_Clipping options and finds or creates the clipping layers
 * through MakeLayers. It then derives a plane and a rectangle for each curve, sorts the pairs by
 * height and calls AddPlan for each, all inside one undo record. AddPlan adds a full-sheet top
 * detail aligned to the plane and either fits the rectangle height to the sheet or applies a fixed
 * 1:x scale. It then adds two hidden clipping planes that act only in that detail, hides the
 * clipping layers there, and stores the clipping plane ids and offsets on the detail.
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
using System.IO;
using System.Drawing;

namespace Corgi
{
    public class PlansFromRectangles : Command
    {
        ///<summary>Public constructor</summary>
        public PlansFromRectangles()
        {
            // Every construction overwrites Instance, so it refers to the most recently created
            // command object.
            Instance = this;
        }

        ///<summary>The only instance of the PlansFromRectangles command.</summary>
        public static PlansFromRectangles Instance { get; private set; }

        public override string EnglishName => "PlansFromRectangles";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Only curves can be picked, and group selection takes whole groups. Objects already
            // selected when the command starts are kept rather than cleared, and nothing is
            // deselected before post-selection.
            GetObject go = new GetObject();
            go.SetCommandPrompt("select Rectangles");
            go.GeometryFilter = ObjectType.Curve;
            go.GroupSelect = true;
            go.SubObjectSelect = true;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            go.EnableHighlight(true);

            // set up options for option dialog
            var scaleOption = new OptionDouble(0);
            // Scale starts at 0 and has no lower bound; AddPlan reads any value at or below 0 as
            // fit to the rectangle. Far_Clipping starts at 4.0 and cannot go below 0.
            var farClippingOption = new OptionDouble(4.0, 0, double.MaxValue);
            go.AddOptionDouble("Scale", ref scaleOption);
            go.AddOptionDouble("Far_Clipping", ref farClippingOption);

            // Choosing an option returns GetResult.Option and prompts again with the selection
            // kept. The loop ends only on Success, and any other command result, such as a cancel,
            // is returned as it is.
            while (true)
            {
                // GetMultiple(1, 0) needs at least one curve and sets no upper limit.
                GetResult res = go.GetMultiple(1, 0);

                if (res == GetResult.Option)
                {
                    continue;
                }

                if (go.CommandResult() != Result.Success)
                {
                    return go.CommandResult();
                }

                break;
            } // end while

            // Get the options values
            double scale = scaleOption.CurrentValue;
            // Values are read after the loop so that the last option edits are the ones used.
            double farOffset = farClippingOption.CurrentValue;

            // Define undo
            var rc = doc.BeginUndoRecord("PlansFromRectangles");

            int i_cutLineLayerIndex = 0;
            int i_farClippingIndex = 0;
            // Both layer indices are shared by every plan built below.
            var success = MakeLayers(doc, ref i_cutLineLayerIndex, ref i_farClippingIndex);



            /////////////// planarBoxes Method ///////////////
            Curve[] curves = new Curve[go.ObjectCount];
            // The three arrays stay index-aligned with the selection: entry i holds curve i, its
            // plane and its bounding rectangle.
            Plane[] cPlaneArray = new Plane[go.ObjectCount];
            Rectangle3d[] rectArray = new Rectangle3d[go.ObjectCount];


            for (int i = 0; i < curves.Length; i++)
            {
                curves[i] = (Curve)go.Object(i).Object().Geometry;
                // TryGetPlane writes the curve's plane straight into cPlaneArray[i].
                curves[i].TryGetPlane(out cPlaneArray[i]);

                Box boundingBox;
                // With a plane given, GetBoundingBox returns through the out Box a box aligned to
                // that plane. Its X and Y intervals become a rectangle that encloses the curve,
                // with edges along the plane's X and Y axes.
                BoundingBox bBox = curves[i].GetBoundingBox(cPlaneArray[i], out boundingBox);
                rectArray[i] = new Rectangle3d(cPlaneArray[i], boundingBox.X, boundingBox.Y);

                // This is to get rid of an issue with planes derived from curves placed other than on the right level in world Z-Axis
                var zHeightPt = rectArray[i].Center;
                // Moving the origin to the rectangle's center keeps the plane's orientation. The
                // plan view, the height used in the layout name and both clipping planes are then
                // all measured from that center.
                cPlaneArray[i].Origin = zHeightPt;
            }
            // Sorting the planes as keys with the rectangles as items reorders both arrays
            // together. Each plane stays paired with its rectangle while plans are added from the
            // lowest origin Z upward.
            Array.Sort(cPlaneArray, rectArray, Comparer<Plane>.Create(delegate(Plane c1, Plane c2) {
                return c1.Origin.Z.CompareTo(c2.Origin.Z);
            }));

            for (int i = 0; i < cPlaneArray.Length; i++)
            {
                // The result of AddPlan is not read, so a failed layout for one curve does not
                // stop the rest.
                AddPlan(doc, cPlaneArray[i], scale, rectArray[i], farOffset, i_cutLineLayerIndex, i_farClippingIndex);
            }
            /////////////// planarBoxes Method ///////////////

            doc.EndUndoRecord(rc);

            return Result.Success;
        }

        /// <summary>
        /// Looks up a parent layer and its two child layers by full path, adds whichever are
        /// missing with fixed colors and plot weights, and returns the child indices through ref.
        /// Layers that are found are left unchanged. Returns false when an Add gives a negative
        /// index.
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
                // Reached only when FindByFullPath returns the -1 passed as its not-found value.
                // With no ParentLayerId set, the new layer goes at the top level.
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

            // The children need the parent's Id, so its Layer is fetched from the index whether it
            // was found or created.
            var _parentLayer = doc.Layers.FindIndex(parentLayerIndex);



            ////////// cutLine layer

            cutLineIndex = doc.Layers.FindByFullPath("02 GEOMETRY CTRL::Section Cut Line", -1);
            if (cutLineIndex == -1)
            {
                // Without the ParentLayerId set below, the new layer would sit at the top level,
                // and the full-path lookup above would miss it on the next run.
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
            // Same find-or-add rule, with a grey color and a plot weight of zero.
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
        /// Builds the layout for one plane and its rectangle, and returns Failure only if the page
        /// view or the detail cannot be made. rect is used only when scale is 0 or less.
        /// </summary>
        public static Result AddPlan(RhinoDoc doc, Plane cPlane, double scale, Rectangle3d rect, double farOffset, int cutLineIndex, int farClippingIndex)
        {
            // get scaling factor for model units
            double modelUnitScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);

            // get the real heights based on set rules
            double nearOffset = 0;
            
            // Get the near clipping based on fixed value
            nearOffset = 1.2 * modelUnitScale;
            
            // Find page layout size
            double pageUnits = RhinoMath.UnitScale(UnitSystem.Inches, doc.PageUnitSystem);
            // nearOffset is a fixed 1.2 m converted to model units through modelUnitScale, for
            // example 1200 in a millimeter model. pageUnits and pageMillimeters convert inches and
            // millimeters into page units for the sheet size.
            double pageMillimeters = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);

            // Set page size to 11x17 inches
            double pageLength= 17.0 * pageUnits;
            // This is the default 17 by 11 inch sheet, for example 431.8 by 279.4 on a millimeter
            // page.
            double pageHeight = 11.0 * pageUnits;

            var unitSystem = doc.ModelUnitSystem;
            bool metric = false;
            // Metric model units pick A3 instead. The test looks at the model unit system, while
            // the sheet size is expressed in page units.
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
                pageLength = 420 * pageMillimeters;
                pageHeight = 297 * pageMillimeters;
            }

            // Get all current page views
            RhinoPageView[] pageViews = doc.Views.GetPageViews();

            // Set layout name, page view name is the same
            string levelName = string.Format("{0:0.000}", cPlane.Origin.Z);
            // For Z = -0.25 the name is "Plan -0.250", and the same text names the layout, the
            // detail and both clipping planes.
            string name = string.Format("Plan " + levelName);


            // Make a page view with the name
            RhinoPageView layout = doc.Views.AddPageView(name, pageLength, pageHeight);
            //Make sure a valid view got created
            if (layout is null){
              return Result.Failure;
            }

            //Define the lower left and uppder right corner of the detail viewport
            Point2d corner1 = new Point2d(0, pageHeight);
            // These two points span the whole sheet, so the detail covers the full page.
            Point2d corner2 = new Point2d(pageLength, 0);

            //Make the Detail viewport
            DetailViewObject detailView = layout.AddDetailView(name, corner1, corner2, DefinedViewportProjection.Top);
            // Make sure a valid viewport got created
            if (detailView is null){
              // The page view created above stays in the document on this return path.
              return Result.Failure;
            }
            // enters the plan view
            layout.SetActiveDetail(detailView.Id);


            // set construction plane and RHINO world axis
            // ! has to set CPlane first, otherwise cannot get exact planar top/bottom view
            detailView.Viewport.SetConstructionPlane(cPlane);
            detailView.CommitChanges();

            // Puts the view onto the plane's origin and axes after the construction plane has been
            // committed.
            detailView.Viewport.SetToPlanView(cPlane.Origin, cPlane.XAxis, cPlane.YAxis, true);
            detailView.CommitViewportChanges();

            // Switches to ambient occlusion, then hides the grid and axes, committing the viewport
            // changes after each step.
            detailView.Viewport.DisplayMode = DisplayModeDescription.GetDisplayMode(DisplayModeDescription.AmbientOcclusionId);
            detailView.CommitViewportChanges();

            detailView.Viewport.ConstructionGridVisible = false;
            detailView.CommitViewportChanges();

            detailView.Viewport.ConstructionAxesVisible = false;
            detailView.Viewport.WorldAxesVisible = false;
            detailView.CommitViewportChanges();

            
            // A scale of zero or less fits the plan: SetScale(rect.Height, model units,
            // pageHeight, page units) maps the rectangle's Y extent onto the full sheet height,
            // and the rectangle's width is not used. For example, a 30 m tall rectangle in a meter
            // model on a millimeter A3 page maps 30 m to 297 mm, about 1:101. A positive scale
            // gives one page inch per scale model inches.
            if (scale <= 0)
            {
                detailView.DetailGeometry.SetScale(rect.Height, doc.ModelUnitSystem,  pageHeight, doc.PageUnitSystem);
            }else{
                // set the scale of the detail viewport
                detailView.DetailGeometry.SetScale(scale, UnitSystem.Inches, 1, UnitSystem.Inches);
            }

            //Lock the view from changes
            detailView.DetailGeometry.IsProjectionLocked = true;

            // Locking the projection before the commit stops navigation inside the detail from
            // changing the chosen scale and view.
            detailView.CommitChanges();

            // add clipping plane
            List<Guid> detailViewportId = new List<Guid>();
            // Limiting the clipping planes to this detail's viewport id keeps them from cutting
            // any other view.
            detailViewportId.Add(detailView.Viewport.Id);

            ObjectAttributes attributes = new ObjectAttributes();
            attributes.Visible = false;
            attributes.LayerIndex = cutLineIndex;
            attributes.Name = name;

            // The -1 x point reverses the x axis. This plane sits nearOffset above cPlane along
            // its normal and faces the opposite way, because (-X) × Y = -Z.
            var nearClipBottom = cPlane.PointAt(0, 0, nearOffset);
            var nearClipXDir = cPlane.PointAt(-1, 0, nearOffset);
            var nearClipYDir = cPlane.PointAt(0, 1, nearOffset);

            Plane nearPlane = new Plane(nearClipBottom, nearClipXDir, nearClipYDir);

            // The near plane is drawn 1 by 1 in model units, whatever the size of rect.
            var nearClipGuid = doc.Objects.AddClippingPlane(nearPlane, 1, 1, detailViewportId, attributes);

            var farClipBottom = cPlane.PointAt(0, 0, -farOffset);
            // The far plane keeps +X, so its normal matches cPlane's and points back toward the
            // near plane. Together they bound the band from farOffset below the plane to
            // nearOffset above it, and farOffset is taken as model units without conversion.
            var farClipXDir = cPlane.PointAt(1, 0, -farOffset);
            var farClipYDir = cPlane.PointAt(0, 1, -farOffset);
            Plane farPlane = new Plane(farClipBottom, farClipXDir, farClipYDir);

            ObjectAttributes farAttributes = new ObjectAttributes();
            farAttributes.Visible = false;
            farAttributes.LayerIndex = farClippingIndex;
            farAttributes.Name = name;

            // Drawn at half the far offset on each side. With Far_Clipping at 0, the far plane
            // lies on cPlane itself and both magnitudes are 0.
            var farClipGuid = doc.Objects.AddClippingPlane(
                farPlane,
                farOffset * 0.5,
                farOffset * 0.5,
                detailViewportId,
                farAttributes);



            // turn off clipping box and cut line layers for this viewport
            if( cutLineIndex > 0)
            {
                // SetPerViewportVisible hides each clipping layer inside this detail only. The
                // guards skip an index of 0 or below.
                doc.Layers.FindIndex(cutLineIndex).SetPerViewportVisible(detailView.Id, false);
            }
            if(farClippingIndex > 0)
            {
                doc.Layers.FindIndex(farClippingIndex).SetPerViewportVisible(detailView.Id, false);
            }
            

            //record clipping plane ids and clipping offsets as user strings
            //so we can find these for later editing

            detailView.DetailGeometry.SetUserString("nearClipID", nearClipGuid.ToString());
            // Keys are fixed strings, spaces included. Ids are stored as Guid text, and offsets
            // use double.ToString in the current culture.
            detailView.DetailGeometry.SetUserString("nearClip offset", nearOffset.ToString());
            detailView.DetailGeometry.SetUserString("farClipID", farClipGuid.ToString());
            detailView.DetailGeometry.SetUserString("farClip offset", farOffset.ToString());


            return Result.Success;
        }

    }
}
