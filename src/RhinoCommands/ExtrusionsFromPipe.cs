/*
 * Converts selected pipe-like Breps into capped cylinder extrusions. A Brep qualifies only with
 * exactly three faces and two vertices, and only when its second face's outer boundary is a
 * circle. That circle and the distance between the two vertices define the new cylinder, which
 * replaces the original. Any Brep that fails a test is left as it is.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Corgi
{
    public class ExtrusionsFromPipe : Command
    {
        public ExtrusionsFromPipe()
        {
            Instance = this;
        }

        public static ExtrusionsFromPipe Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "ExtrusionsFromPipe"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //get input

            ObjRef[] objs;
            var rc = RhinoGet.GetMultipleObjects("select pipes",false, ObjectType.Brep,out objs);
            if (rc != Result.Success)
                return rc;

            doc.Views.RedrawEnabled = false;

            for(int i = 0; i < objs.Length;i++)
            {
                Brep b = objs[i].Brep();

                // Three faces and two vertices is the topology this test treats as a capped pipe;
                // anything else is skipped.
                if(b.Faces.Count == 3 && b.Vertices.Count ==2)
                {
                    Curve tc = b.Faces[1].OuterLoop.To3dCurve();
                    Circle circ;

                    if (!tc.TryGetCircle(out circ))
                        continue;
                    // The height is the straight distance between the Brep's two vertices.
                    double h = b.Vertices[0].Location.DistanceTo(b.Vertices[1].Location);

                    // A negative height runs the cylinder from the circle's plane against the
                    // circle's normal.
                    Cylinder cyl = new Cylinder(circ,-h);
                    // The two true arguments cap both ends, so the result is a closed solid.
                    Extrusion ext = Extrusion.CreateCylinderExtrusion(cyl, true, true);

                    doc.Objects.Replace(objs[i].ObjectId, ext);
                }
            }

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
