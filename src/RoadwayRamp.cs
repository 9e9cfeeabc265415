/*
 * Turns a picked curve into a ramp by raising its points linearly in Z between two clicked
 * elevations, measured along arc length. The curve is converted to NURBS of degree at least 3 and
 * oriented so it starts at the end nearer the first click. Each Greville point then gets an
 * elevation in proportion to its arc-length distance from the start, and end tangents are
 * reimposed. The new curve replaces the old one and its slope is printed.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Corgi
{
  public class RoadwayRamp : Command
  {
    public RoadwayRamp()
    {
      Instance = this;
    }

    ///<summary>The only instance of the RoadwayRamp command.</summary>
    public static RoadwayRamp Instance { get; private set; }

    public override string EnglishName => "RoadwayRamp";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      RhinoApp.WriteLine("The {0} command will change Z elevations in curves.", EnglishName);

      var gc = new GetObject();
      gc.SetCommandPrompt("select a curve");
      gc.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
      gc.GroupSelect = false;
      gc.SubObjectSelect = false;
      gc.EnableClearObjectsOnEntry(false);
      gc.DeselectAllBeforePostSelect = false;
      var oR = gc.Get();
      // Any result other than a picked object, including cancel, ends the command.
      if (oR != Rhino.Input.GetResult.Object)
        return gc.CommandResult();

      var src = gc.Object(0).Object();

      var gpStart = new GetPoint();
      gpStart.SetCommandPrompt("click the start of the curve");
      // With AcceptNothing set, pressing Enter returns Nothing, which also ends the command
      // through the non-Point branch.
      gpStart.AcceptNothing(true);
      if (gpStart.Get() != Rhino.Input.GetResult.Point)
        return gpStart.CommandResult();

      var gpEnd = new GetPoint();
      gpEnd.SetCommandPrompt("click anywhere to set the end elevation");
      gpEnd.AcceptNothing(true);
      if (gpEnd.Get() != Rhino.Input.GetResult.Point)
        return gpEnd.CommandResult();

      NurbsCurve srcCrv = ((Curve)src.Geometry).ToNurbsCurve();
      if (srcCrv.Degree <= 2)
      {
        srcCrv.IncreaseDegree(3);
      }

      Point3d selP0 = gpStart.Point();
      Point3d selP1 = gpEnd.Point();
      double distance0 = selP0.DistanceTo(srcCrv.PointAtStart);
      double distance1 = selP0.DistanceTo(srcCrv.PointAtEnd);
      // Only the first click orients the curve. If that click is closer to the curve's end, the
      // curve is reversed so the start elevation applies there.
      if (distance1 < distance0)
      {
        srcCrv.Reverse();
      }

      // The end points keep the curve's plan position but take their Z from the two clicks. The
      // tangents are read now, before any elevation is changed.
      Point3d pointStart = new Point3d(srcCrv.PointAtStart); pointStart.Z = selP0.Z;
      Point3d pointEnd = new Point3d(srcCrv.PointAtEnd); pointEnd.Z = selP1.Z;
      Vector3d tangentStart = srcCrv.TangentAtStart;
      Vector3d tangentEnd = srcCrv.TangentAtEnd;

      // Arc length computation.
      double srcLength = srcCrv.GetLength();
      if (srcLength == 0.0) // Cannot divide by zero.
      {
        return Result.Failure;
      }

      double elevationChange = selP1.Z - selP0.Z;
      Point3d[] controlPts = srcCrv.GrevillePoints().ToArray();
      for (int i = 0; i < controlPts.Length; i++)
      {
        // Arc length from the first Greville point up to this one.
        Interval greControlDomain = new Interval(srcCrv.GrevilleParameter(0), srcCrv.GrevilleParameter(i));
        // Perhaps if the ramp does not require a monotonic curve, it could be stretched with a multiplier ratio here.

        double arcLengthToPt = srcCrv.GetLength(greControlDomain);
        // Each Greville point rises by its share of the total arc length. With a length of 100, a
        // point 25 along it, start Z 0 and end Z 10, the ratio is 0.25 and its Z becomes 2.5. The
        // first point always gets the start elevation because its interval has zero length.
        double lengthRatio = arcLengthToPt / srcLength;
        double riseToPt = elevationChange * lengthRatio;
        controlPts[i].Z = selP0.Z + riseToPt;
      }

      NurbsCurve nurbsRamp = srcCrv.DuplicateCurve().ToNurbsCurve();
      // The edited points are applied only if their count matches the duplicate's control points.
      // Otherwise the command fails before the document is changed.
      if(controlPts.Length == nurbsRamp.Points.Count)
      {
        nurbsRamp.SetGrevillePoints(controlPts);
      }
      else
      {
        return (Result.Failure);
      }

      // Set the endpoint Tangents
      nurbsRamp.SetEndCondition(false, NurbsCurve.NurbsCurveEndConditionType.Tangency, 
        pointStart, tangentStart);
      nurbsRamp.SetEndCondition(true, NurbsCurve.NurbsCurveEndConditionType.Tangency, 
        pointEnd, tangentEnd);
      
      
      // The ramp is added as a new object and the source curve is deleted, so the result has a new
      // id.
      RhinoDoc.ActiveDoc.Objects.AddCurve(nurbsRamp);
      RhinoDoc.ActiveDoc.Objects.Delete(src);

      // Return the slope of the new ramp.
      double dRise = elevationChange;

      // The horizontal run is found with Pythagoras, treating the ramp length as the hypotenuse. A
      // length of 100 and a rise of 10 give a run of about 99.5 and a slope of about 0.1005.
      double flatLength = Math.Sqrt(Math.Pow(nurbsRamp.GetLength(),2) - Math.Pow(dRise,2));
      // A zero run, as when the rise equals the ramp length, prints an error and returns Nothing,
      // although the ramp has already been added at this point.
      if (flatLength == 0)
      {
        RhinoApp.WriteLine("zero length = error");
        return Result.Nothing;
      }

      double slope = dRise / flatLength;
      RhinoApp.WriteLine("Ramp updated, slope = " + slope.ToString());

      return Result.Success;

    }
  }
}
