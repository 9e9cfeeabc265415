/*
 * Builds rectangular pipes along picked curves. Side lengths and a rotation angle are prompted,
 * with the last used values as defaults, and saved back once all prompts succeed. A rectangle
 * centred on the world origin is rotated about Z and moved onto a frame at each curve's start. It
 * is then extruded along straight curves or swept along all others, and each curve's new objects
 * go into a fresh group with that curve's attributes.
 */
using System;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Corgi
{
    public class SquarePipe : Rhino.Commands.Command
    {
        public SquarePipe()
        {
            Instance = this;
        }

        ///<summary>The only instance of the SquarePipe command.</summary>
        public static SquarePipe Instance
        {
            get;private set;
        }

        public override string EnglishName => "SquarePipe";


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            double length = Settings.GetDouble("SquarePipeLength", 1.0);
            double width = Settings.GetDouble("SquarePipeWidth", 1.0);
            double rot = Settings.GetDouble("SquarePipeRotation", 0.0);

            ObjRef[] rhObj;

            Result res = RhinoGet.GetMultipleObjects("select curves", false, ObjectType.Curve, out rhObj);
            if (res != Result.Success)
            {
                return Result.Failure;
            }

            // Any cancelled or failed prompt returns Failure, and the stored settings keep their
            // earlier values.
            res = RhinoGet.GetNumber("Length of Sides", true, ref length, double.MinValue, double.MaxValue);
            if (res != Result.Success)
            {
                return Result.Failure;
            }

            res = RhinoGet.GetNumber("Width of Sides", true, ref width, double.MinValue, double.MaxValue);
            if (res != Result.Success)
            {
                return Result.Failure;
            }

            res = RhinoGet.GetNumber("Rotation Angle", true, ref rot, double.MinValue, double.MaxValue);
            if (res != Result.Success)
            {
                return Result.Failure;
            }
            Settings.SetDouble("SquarePipeLength", length);
            Settings.SetDouble("SquarePipeWidth", width);
            Settings.SetDouble("SquarePipeRotation", rot);



            // Redraw stays off while the objects are added and is turned back on, with one redraw,
            // at the end.
            doc.Views.RedrawEnabled = false;
            // Half sizes centre the rectangle on the origin, with length along X and width along
            // Y; the repeated first point closes it, and rot is taken in degrees.
            double len = length * 0.5;
            double wid = width * 0.5;

            Point3d[] pts = new Point3d[]
            {
                new Point3d(-len,-wid,0),
                new Point3d(len,-wid,0),
                new Point3d(len,wid,0),
                new Point3d(-len,wid,0),
                new Point3d(-len,-wid,0)
            };

            Polyline pl = new Polyline(pts);
            var rotation = Transform.Rotation((rot * Math.PI) / 180.0, Vector3d.ZAxis, new Point3d(0, 0, 0));
            pl.Transform(rotation);

            NurbsCurve[] crvs = new NurbsCurve[rhObj.Length];

            for (int i = 0; i < crvs.Length; i++)
            {
                // Each input curve gets its own new group; the attributes fetched here, with that
                // group added, are passed to every object made for that curve.
                int gIndex = doc.Groups.Add();
                ObjectAttributes oAtt = rhObj[i].Object().Attributes;
                oAtt.AddToGroup(gIndex);
                Curve crv = rhObj[i].Curve();
                crvs[i] = crv.ToNurbsCurve();
                crvs[i].PerpendicularFrameAt(crvs[i].Domain.Min, out Plane perpPlane);

                PolylineCurve sweeper = new PolylineCurve(pl.Duplicate());

                // For a straight curve the profile frame is rebuilt unless the tangent is exactly
                // parallel to the active construction plane's Z axis; a nearly vertical line still
                // takes the rebuilt frame.
                if (crvs[i].IsLinear())
                {
                    Vector3d curveDir = crvs[i].TangentAtStart;
                    curveDir.Unitize();
                    double zDot = curveDir * doc.Views.ActiveView.ActiveViewport.ConstructionPlane().ZAxis;
                    bool pipeIsVertical = Math.Abs(zDot) == 1.0;
                    if (!pipeIsVertical)
                    {
                        // xAxis is perpendicular to the construction plane's Z axis and yAxis is
                        // perpendicular to both xAxis and the tangent. Using -yAxis makes the
                        // frame's normal point along the tangent, so with rot 0 the rectangle's
                        // length side stays parallel to the construction plane.
                        Vector3d xAxis = Vector3d.CrossProduct(crvs[i].TangentAtStart, doc.Views.ActiveView.ActiveViewport.ConstructionPlane().ZAxis);
                        Vector3d yAxis = Vector3d.CrossProduct(xAxis, crvs[i].TangentAtStart);
                        perpPlane = new Plane(crvs[i].PointAtStart, xAxis, -yAxis);
                    }
                    Transform orient = Transform.PlaneToPlane(Plane.WorldXY, perpPlane);
                    sweeper.Transform(orient);
                    // The extrusion runs the full length of the curve and is capped at both ends.
                    Extrusion extrusion = Extrusion.Create(sweeper, crvs[i].GetLength(), true);
                    doc.Objects.AddExtrusion(extrusion, oAtt);
                }
                else
                {
                    Transform orient = Transform.PlaneToPlane(Plane.WorldXY, perpPlane);
                    sweeper.Transform(orient);
                    // Curved rails use a one-rail sweep at model tolerances with miter type 1; a
                    // closed rail gives a closed sweep, and on an open rail the planar ends of the
                    // result are capped.
                    var sweep = new SweepOneRail();
                    sweep.AngleToleranceRadians = doc.ModelAngleToleranceRadians;
                    sweep.ClosedSweep = crvs[i].IsClosed;
                    sweep.SweepTolerance = doc.ModelAbsoluteTolerance;
                    sweep.MiterType = 1;
                    Brep[] breps = sweep.PerformSweep(crvs[i], sweeper);

                    if (!sweep.ClosedSweep)
                    {
                        for (int j = 0; j < breps.Length; j++)
                        {
                            breps[j] = breps[j].CapPlanarHoles(doc.ModelAbsoluteTolerance);
                        }
                    }
                    for (int j = 0; j < breps.Length; j++)
                    {

                        doc.Objects.AddBrep(breps[j], oAtt);
                    }
                }





            }
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();







            return Result.Success;


        }


    }
}
