/*
 * Regrades one curve so that its height changes evenly along its length between the two end
 * elevations. Three yes/no options are asked before the curve is picked. The curve is converted to
 * NURBS, each Greville point gets a new Z from its arc-length position, and a copy with those
 * points either replaces the original or is added beside it. Optionally the original end tangents
 * are reapplied, and the new slope, rise over plan length, is printed.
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
    public class SlopeCrv : Rhino.Commands.Command
    {
        public SlopeCrv()
        {
            Instance = this;
        }

        ///<summary>The only instance of the SlopeCrv command.</summary>
        public static SlopeCrv Instance
        {
            get;private set;
        }

        public override string EnglishName => "SlopeCrv";


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("The {0} command will change Z elevations in curves.", EnglishName);

            GetObject go = new GetObject();
            go.SetCommandPrompt("select a curve");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            go.GroupSelect = false;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            bool keepStart = false;
            bool keepEnd = false;
            bool deleteIn = false;
            if (RhinoGet.GetBool("Keep Tangent Start", true, "Off", "On", ref keepStart) == Result.Cancel)
                return Result.Cancel;
            if (RhinoGet.GetBool("Keep Tangent End", true, "Constant Slope", "Keep End Tangent", ref keepEnd) == Result.Cancel)
                return Result.Cancel;
            if (RhinoGet.GetBool("delete input", true, "keep", "delete", ref deleteIn) == Result.Cancel)
                return Result.Cancel;

            GetResult res = go.Get();
            if (res != GetResult.Object)
            {
                return go.CommandResult();
            }
            RhinoObject o = go.Object(0).Object();
            NurbsCurve crv = ((Curve)o.Geometry).ToNurbsCurve();
            if (crv == null)
            {
                RhinoApp.WriteLine("failed to convert to nurbscurve");
                return Result.Failure;
            }
            //store original end condition tangents
            Vector3d sTangent = crv.TangentAtStart;
            Vector3d eTangent = crv.TangentAtEnd;
            //calc curve length
            double curveLength = crv.GetLength();
            if (curveLength == 0)
            {
                RhinoApp.WriteLine("zero length curve");
                return Result.Failure;
            }

            double height = crv.PointAtEnd.Z - crv.PointAtStart.Z;

            //calc new elevations
            Point3d[] newPts = crv.GrevillePoints().ToArray();
            // Each Greville point's Z is the start Z plus the rise times the arc length from the
            // first Greville parameter to that point's parameter, divided by the full length: on a
            // 10-unit curve rising 2, a point 5 units along gets start Z plus 1. X and Y are
            // unchanged.
            for(int i =0; i < newPts.Length;i++)
            {
                var dom = new Interval(crv.GrevilleParameter(0),crv.GrevilleParameter(i));
                double dist = crv.GetLength(dom);
                double ratio = dist/curveLength;
                double newZ = crv.PointAtStart.Z +height*ratio;
                newPts[i].Z = newZ;
            }


            //apply new elevations to new curve
            NurbsCurve newCrv = crv.DuplicateCurve().ToNurbsCurve();
            // SetGrevillePoints takes one point per control point, so a count mismatch ends the
            // command with Failure before anything is added.
            if (newPts.Length == newCrv.Points.Count) {
                newCrv.SetGrevillePoints(newPts);
            }
            else
            {
                //this shouldn't happen
                return Result.Failure;
            }
            // SetEndCondition with false acts on the start and with true on the end, holding the
            // current end point and imposing the tangent saved before regrading.
            if (keepStart)
            {
                //fix tangency
                newCrv.SetEndCondition(false, NurbsCurve.NurbsCurveEndConditionType.Tangency, newCrv.PointAtStart, sTangent);
            }
            if (keepEnd)
            {
                newCrv.SetEndCondition(true, NurbsCurve.NurbsCurveEndConditionType.Tangency, newCrv.PointAtEnd, eTangent);
            }
            //apply new crv to selected crv
            if (deleteIn)
            {
                doc.Objects.Replace(o.Id,newCrv);
            }
            else
            {
                RhinoDoc.ActiveDoc.Objects.AddCurve(newCrv);
            }
            

            //calculate slope of new crv
            double newHeight = height;
            // The rise is reused from the input curve, and the run is the length of a copy
            // flattened onto world XY, so the printed slope is total rise over plan length.
            Transform to2d = Transform.PlanarProjection(Plane.WorldXY);
            NurbsCurve flatCurve = (NurbsCurve)newCrv.Duplicate();
            flatCurve.Transform(to2d);
            double newFlatLength = flatCurve.GetLength();
            if (newFlatLength != 0)
            {
                double newSlope = newHeight / newFlatLength;
                RhinoApp.WriteLine("Crv updated, slope = " + newSlope.ToString());
            }
            else
            {
                RhinoApp.WriteLine("infinate slope error");
            }
            

            return Result.Success;
        }


    }
}
