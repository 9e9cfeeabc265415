/*
 * Drops selected objects onto base geometry. Each object moves so that the bottom centre of its
 * bounding box lands where a vertical projection meets the base breps. The user picks the objects
 * to move first and the base objects second, and selection is cleared after each pick so the two
 * sets stay apart.
 */
namespace Corgi
{
    using System.Collections.Generic;
    using Rhino;
    using Rhino.Commands;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.DocObjects;
    using Rhino.Display;
    using Rhino.Input.Custom;
    using Rhino.Geometry.Intersect;

    /// <summary>
    /// MoveToSrf command.
    /// </summary>
    public class MoveToSrf : Command
    {
        public MoveToSrf()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the MoveToSrf command.
        /// </summary>
        public static MoveToSrf Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "MoveToSrf"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoView view = doc.Views.ActiveView;
            var plane = view.MainViewport.ConstructionPlane();

            GetObject go = new GetObject();
            go.SetCommandPrompt("select geometry to move");
            go.GeometryFilter = ObjectType.AnyObject;
            go.GroupSelect = true;
            go.GetMultiple(1, 0);

            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return go.CommandResult();

            ObjRef[] refs = go.Objects();

            doc.Objects.UnselectAll();

            GetObject base_targets = new GetObject();
            base_targets.SetCommandPrompt("select base srf");
            base_targets.GeometryFilter = ObjectType.AnyObject;
            base_targets.GroupSelect = true;
            base_targets.GetMultiple(1, 0);

            if (base_targets.CommandResult() != Rhino.Commands.Result.Success)
                    return base_targets.CommandResult();

            ObjRef[] base_refs = base_targets.Objects();

            doc.Objects.UnselectAll();

            // Redraw stays off while the objects are transformed, then is turned back on for a
            // single redraw at the end.
            doc.Views.RedrawEnabled = false;

            List<Rhino.Geometry.Brep> base_breps = new List<Brep>();
            // Base objects that cannot be converted to a Brep are left out of the projection
            // targets.
            for (int i = 0; i < base_refs.Length; i++)
            {
                Brep bs = Brep.TryConvertBrep(base_refs[i].Geometry());
                if (bs != null)
                    base_breps.Add(bs);
            }

            for (int i = 0; i < refs.Length; i++)
            {
                BoundingBox bb = refs[i].Geometry().GetBoundingBox(false);
                Point3d center = bb.Center;
                // The reference point is the centre of the box's bottom face; a box from (0,0,2)
                // to (4,2,5) gives (2,1,2).
                center.Z = bb.Min.Z;
                List<Point3d> pt_list = new List<Point3d>();
                pt_list.Add(center);
                // Projection runs along the world Z axis with tolerance 0.001. When several base
                // surfaces are hit, only the first returned point is used.
                Point3d[] pr_pt = Rhino.Geometry.Intersect.Intersection.ProjectPointsToBreps(base_breps, pt_list, Vector3d.ZAxis, 0.001);

                // Objects with no hit stay where they are. If the example point projects to
                // (2,1,0.5), the translation of (0,0,-1.5) moves the box down by 1.5.
                if (pr_pt.Length > 0 ) {
                    Transform xform = Transform.Translation(pr_pt[0] - center);
                    doc.Objects.Transform(refs[i].ObjectId, xform, true);
                }
            }

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Result.Success;
        }


    }
}
