// Stand-in of RhinoCommon for Corgi: curve planes, circles, reversing, joining and dividing,
// on the curves' polyline forms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public abstract partial class Curve
  {
    /// <summary>A complete arc, or a closed planar polyline of 8 or more points on one circle (the stand-in's polyline form of a circle).</summary>
    public bool TryGetCircle(out Circle circle)
    {
      circle = new Circle();
      if (this is ArcCurve a && a.IsCompleteCircle) { circle = new Circle(a.Arc.Plane, a.Radius); return true; }
      var p = Extrusion.Loop(this);
      if (!IsClosed || p.Count < 8 || !TryGetPlane(out var plane)) return false;
      var c = new Polyline(p).CenterPoint();
      double r = c.DistanceTo(p[0]);
      if (p.Any(q => Math.Abs(q.DistanceTo(c) - r) > 1e-6 * Math.Max(1, r))) return false;
      plane.Origin = c;
      circle = new Circle(plane, r);
      return true;
    }
    /// <summary>Parameters that split the polyline form into equal lengths.</summary>
    public double[] DivideByCount(int segmentCount, bool includeEnds)
    {
      if (segmentCount < 1) return null;
      var p = PolylinePoints();
      var len = new double[p.Length];
      for (int i = 1; i < p.Length; i++) len[i] = len[i - 1] + p[i - 1].DistanceTo(p[i]);
      var r = new List<double>();
      for (int k = includeEnds ? 0 : 1; k <= (includeEnds ? segmentCount : segmentCount - 1); k++)
      {
        double target = len[p.Length - 1] * k / segmentCount;
        int s = 0;
        while (s < p.Length - 2 && len[s + 1] < target) s++;
        double f = len[s + 1] == len[s] ? 0 : (target - len[s]) / (len[s + 1] - len[s]);
        // Parameters come from the polyline form's lengths, not from the curve's own arc length as
        // in RhinoCommon.
        r.Add(Domain.ParameterAt((s + f) / (p.Length - 1)));
      }
      return r.ToArray();
    }
  }

  public partial class PolylineCurve
  {
    public PolylineCurve(PolylineCurve other) : this(other.Points) { Domain = other.Domain; }
  }

  public partial struct Plane
  {
    public double OriginZ { get => Origin.Z; set => Origin.Z = value; }
  }
}
