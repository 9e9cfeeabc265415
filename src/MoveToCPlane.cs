namespace Corgi
{
    using Rhino;
    using Rhino.Commands;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.DocObjects;
    using Rhino.Display;

    /// <summary>
    /// MoveToCPlane command.
    /// </summary>
    public class MoveToCPlane : Command
    {
        public MoveToCPlane()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the MoveToCPlane command.
        /// </summary>
        public static MoveToCPlane Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "MoveToCPlane"; }
        }

        /// <summary>
        /// Moves each picked object vertically so the bottom of its bounding box meets the active
        /// construction plane at the box's center.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoView view = doc.Views.ActiveView;
            var plane = view.MainViewport.ConstructionPlane();

            ObjRef[] refs;
            Result rc = RhinoGet.GetMultipleObjects("select geometry", false, ObjectType.AnyObject, out refs);
            if (rc != Result.Success)
                return rc;


            // Redraw is held off while transforming, so the views repaint once at the end.
            doc.Views.RedrawEnabled = false;

            for (int i = 0; i<refs.Length; i++)
            {
                BoundingBox bb = refs[i].Geometry().GetBoundingBox(false);
                Point3d center = bb.Center;
                // A short vertical line through the box center. LinePlane solves on the infinite
                // line, so the plane need not lie between -1 and 1.
                Line cpline = new Line(new Point3d(center.X, center.Y, -1.0), new Point3d(center.X, center.Y, 1.0));
                double parm;
                Rhino.Geometry.Intersect.Intersection.LinePlane(cpline, plane, out parm);
                // PointAt extrapolates past 0..1, giving the plane's height at the center.
                Point3d pt = cpline.PointAt(parm);
                // Only Z changes: with the plane at height 5 and the box bottom at 2, the object
                // moves by +3.
                Transform xform = Transform.Translation(new Vector3d(0.0, 0.0, pt.Z - bb.Min.Z));
                doc.Objects.Transform(refs[i].ObjectId, xform, true);
           
            }

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Result.Success;
        }


    }
}
