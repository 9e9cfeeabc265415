/*
 * Replaces each selected object that resolves to a Brep with a capped box extrusion. The plane of
 * the Brep's first face orients a bounding box, and that box becomes an Extrusion that takes the
 * original object's place in the document. Redraw is paused for the loop and restored afterwards.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Corgi
{
    public class ExtrusionsFromBox : Command
    {
        public ExtrusionsFromBox()
        {
            Instance = this;
        }

        public static ExtrusionsFromBox Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "ExtrusionsFromBox"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //get input

            ObjRef[] objs;
            var rc = RhinoGet.GetMultipleObjects("select boxes", false, Rhino.DocObjects.ObjectType.AnyObject, out objs);
            if (rc != Rhino.Commands.Result.Success)
                return rc;
            doc.Views.RedrawEnabled = false;

            System.Collections.Generic.List<System.Guid> markDelete = new System.Collections.Generic.List<System.Guid>();
            for(int i=0; i<objs.Length; i++)
            {
                Brep b = objs[i].Brep();
                // Objects with no Brep form are skipped and stay unchanged.
                if (b == null)
                    continue;
                Plane p;
                b.Faces[0].TryGetPlane(out p);
                Rhino.Geometry.Box box;
                // Any Brep, box-shaped or not, ends up replaced by the box that bounds it in the
                // first face's plane.
                b.GetBoundingBox(p, out box);

                Extrusion e = Extrusion.CreateBoxExtrusion(box, true);

                // Replace swaps the geometry under the same object id instead of adding a new
                // object.
                doc.Objects.Replace(objs[i].ObjectId, e);
            }

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Rhino.Commands.Result.Success;
        }
    }
}
