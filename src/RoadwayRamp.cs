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
      if (oR != Rhino.Input.GetResult.Object)
        return gc.CommandResult();

      var src = gc.Object(0).Object();

      var gpStart = new GetPoint();
      gpStart.SetCommandPrompt("click the start of the curve");
      gpStart.AcceptNothing(true);
      if (gpStart.Get() != Rhino.Input.GetResult.Point)
        return gpStart.CommandResult();

      var gpEnd = new GetPoint();
      gpEnd.SetCommandPrompt("click anywhere to set the end elevation");
      gpEnd.AcceptNothing(true);
      if (gpEnd.Get() != Rhino.Input.GetResult.Point)
        return gpEnd.CommandResult();

      Arc ampStore = new Arc(Plane.WorldXY, 1, Math.PI);
      NurbsCurve ampCrv = ((Curve)src.Geometry).ToNurbsCurve();
      if (ampCrv.Degree <= 2)
      {
        ampCrv.IncreaseDegree(3);
      }

      Point3d selP0 = gpStart.Point();
      Point3d selP1 = gpEnd.Point();
      double distance0 = selP0.DistanceTo(ampCrv.PointAtStart);
      double distance1 = selP0.DistanceTo(ampCrv.PointAtEnd);
      if (distance1 < distance0)
      {
        ampCrv.Reverse();
      }

      Point3d pointStart = new Point3d(ampCrv.PointAtStart); pointStart.Z = selP0.Z;
      Point3d pointEnd = new Point3d(ampCrv.PointAtEnd); pointEnd.Z = selP1.Z;
      Vector3d tangentStart = ampCrv.TangentAtStart;
      Vector3d tangentEnd = ampCrv.TangentAtEnd;

      // Arc length computation.
      double srcLength = ampCrv.GetLength();
      if (srcLength == 0.0) // Cannot divide by zero.
      {
        return Result.Failure;
      }

      double elevationChange = selP1.Z - selP0.Z;
      Point3d[] controlPts = ampCrv.GrevillePoints().ToArray();
      for (int i = 0; i < controlPts.Length; i++)
      {
        // Arc length from the first Greville point up to this one.
        Interval greControlDomain = new Interval(ampCrv.GrevilleParameter(0), ampCrv.GrevilleParameter(i));
        // Perhaps if the ramp does not require a monotonic curve, it could be stretched with a multiplier ratio here.

        double arcLength2ampPT = ampCrv.GetLength(greControlDomain);
        double arcLen2inv = arcLength2ampPT / srcLength;
        double tangentElevation = elevationChange * arcLen2inv;
        controlPts[i].Z = selP0.Z + tangentElevation;
      }

      NurbsCurve nurbsRamp = ampCrv.DuplicateCurve().ToNurbsCurve();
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
      
      
      RhinoDoc.ActiveDoc.Objects.AddCurve(nurbsRamp);
      RhinoDoc.ActiveDoc.Objects.Delete(src);

      // Return the slope of the new ramp.
      double dRise = elevationChange;

      double hypo = Math.Sqrt(Math.Pow(nurbsRamp.GetLength(),2) - Math.Pow(dRise,2));
      if (hypo == 0)
      {
        RhinoApp.WriteLine("zero length = error");
        return Result.Nothing;
      }

      double slope = dRise / hypo;
      RhinoApp.WriteLine("Ramp updated, slope = " + slope.ToString());

      return Result.Success;

    }
  }
}
