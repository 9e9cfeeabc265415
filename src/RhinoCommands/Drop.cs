/*
 * Drops each selected object straight down until the bottom centre of its bounding box meets the
 * first hit among the document's other normal objects. An object with nothing below it stays where
 * it is. Redrawing is suspended while the objects move and is turned back on at each return.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Corgi
{
    public class Drop : Command
    {
        public Drop()
        {
            Instance = this;
        }

        public static Drop Instance { get; private set; }

        public override string EnglishName => "Drop";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            doc.Views.RedrawEnabled = false;

            //Select Breps to move
            ObjRef[] objs;
            var cmd = Rhino.Input.RhinoGet.GetMultipleObjects(
                "select geometry", false, Rhino.DocObjects.ObjectType.AnyObject, out objs);
            if (cmd != Result.Success)
            {
                doc.Views.RedrawEnabled = true;
                return cmd;
            }

            Rhino.DocObjects.ObjectEnumeratorSettings docObjs = new Rhino.DocObjects.ObjectEnumeratorSettings();
            docObjs.NormalObjects = true;
            docObjs.ObjectTypeFilter = Rhino.DocObjects.ObjectType.AnyObject;
            Rhino.DocObjects.RhinoObject[] allObjects = doc.Objects.FindByFilter(docObjs);

            List<GeometryBase> allGeometry = new List<GeometryBase>();
            for(int i=0; i < allObjects.Length; i++)
            {
                // Every selected object is left out of the targets, so a ray can never hit the
                // object being dropped or another object in the selection.
                if (allObjects[i].Geometry != null && !System.Array.Exists(objs, o => o.ObjectId == allObjects[i].Id))
                {

                    allGeometry.Add(allObjects[i].Geometry);
                }
            }
            for (int i = 0; i < objs.Length; i++)
            {
                BoundingBox bbox = objs[i].Geometry().GetBoundingBox(false);
                Point3d bboxCenter = bbox.Center;
                // The ray starts at the centre of the box's bottom face and points down along -Z.
                bboxCenter.Z = bbox.Min.Z;
                Ray3d ray = new Ray3d(bboxCenter, Vector3d.ZAxis *-1);

                // With a reflection limit of 1, the result holds at most the first surface hit.
                Point3d[] intersections = Rhino.Geometry.Intersect.Intersection.RayShoot(ray, allGeometry, 1);

                if (intersections.Length != 0)
                {
                // Moves the object by the negative gap to the hit point. For example, a bottom at
                // Z 10 that hits Z 2 gives (10-2)*-1 = -8.
                Transform xyzMove = Transform.Translation(0, 0, (bboxCenter.Z - intersections[0].Z) * -1);

                // true replaces the original object with the moved one instead of adding a copy.
                doc.Objects.Transform(objs[i], xyzMove, true);

                }
            }
            doc.Views.RedrawEnabled = true;

            doc.Views.Redraw();


            return Result.Success;
        }
    }
}
