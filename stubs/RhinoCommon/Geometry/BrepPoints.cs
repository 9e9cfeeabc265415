// Stand-in of RhinoCommon for Corgi: points against polygon Breps (inside tests by ray parity,
// projection of points onto faces along a direction), a face's plane surface (u along the face's
// first edge), and curves as degree-1 NURBS curves through their polyline points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public partial class Brep
  {
    /// <summary>Each face as a plane surface: origin at its first vertex, X along its first edge, extents around its outer loop.</summary>
    internal static Surface FaceSurface(BrepFace f)
    {
      var p = f.OuterLoop.Points;
      var plane = new Plane(p[0], p[1] - p[0], Vector3d.CrossProduct(f.Normal, p[1] - p[0]));
      var uv = p.Select(q => { plane.ClosestParameter(q, out double u, out double v); return (u, v); }).ToList();
      return new PlaneSurface(plane, new Interval(uv.Min(t => t.u), uv.Max(t => t.u)), new Interval(uv.Min(t => t.v), uv.Max(t => t.v)));
    }

    /// <summary>Where the line through the point along the direction meets a face (inside its outer loop, outside its holes).</summary>
    internal IEnumerable<(double t, Point3d hit)> LineHits(Point3d point, Vector3d direction)
    {
      foreach (var f in FaceList)
      {
        var n = f.Normal; double d = direction * n;
        if (Math.Abs(d) < 1e-15) continue;
        double t = ((f.OuterLoop.Points[0] - point) * n) / d;
        var hit = point + direction * t;
        if (Polygon.Contains(f.OuterLoop.Points, hit) && !f.LoopList.Any(l => l.LoopType == BrepLoopType.Inner && Polygon.Contains(l.Points, hit))) yield return (t, hit);
      }
    }

    /// <summary>Inside a closed Brep when a ray crosses its faces an odd number of times; within tolerance of a face counts as inside unless strictly inside is asked.</summary>
    public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
    {
      if (!IsSolid) return false;
      if (FaceList.Any(f => { var n = f.Normal; double d = (point - f.OuterLoop.Points[0]) * n; return Math.Abs(d) <= tolerance && Polygon.Contains(f.OuterLoop.Points, point - n * d); }))
        return !strictlyIn;
      return LineHits(point, new Vector3d(0.5773, 0.4142, 0.7071)).Count(h => h.t > 0) % 2 == 1;
    }
  }

  public abstract partial class Surface
  {
    public virtual Interval Domain(int direction) => throw new NotSupportedException("the stand-in knows the domain of plane surfaces only");
    public virtual bool ClosestPoint(Point3d testPoint, out double u, out double v) => throw new NotSupportedException("the stand-in finds closest points on plane surfaces only");
  }

  public partial class PlaneSurface
  {
    public override Interval Domain(int direction) => direction == 0 ? XExtents : YExtents;
    public override bool ClosestPoint(Point3d testPoint, out double u, out double v) => Plane.ClosestParameter(testPoint, out u, out v);
  }


}

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    /// <summary>The points projected along the direction (both ways) onto the Breps' faces; indices name the source point of each.</summary>
    public static Point3d[] ProjectPointsToBrepsEx(IEnumerable<Brep> breps, IEnumerable<Point3d> points, Vector3d direction, double tolerance, out int[] indices)
    {
      var hits = points.SelectMany((p, i) => breps.SelectMany(b => b.LineHits(p, direction)).Select(h => (h.hit, i))).ToList();
      indices = hits.Select(h => h.i).ToArray();
      return hits.Select(h => h.hit).ToArray();
    }
  }
}
