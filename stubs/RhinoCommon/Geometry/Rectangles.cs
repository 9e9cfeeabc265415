// Stand-in of RhinoCommon for Corgi: 2-D points, rectangles, a line's heights, and a curve's plane.
using System;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry
{
  public partial struct Rectangle3d
  {
    public Rectangle3d(Plane plane, Interval width, Interval height) { Plane = plane; X = width; Y = height; }
    public Plane Plane { get; }
    public Interval X { get; }
    public Interval Y { get; }
    public double Height => Y.Length;
    public Point3d Center => Plane.PointAt(X.Mid, Y.Mid);
  }

  public partial struct Line
  {
    public double FromZ => From.Z;
  }

  public abstract partial class Curve
  {
    /// <summary>The plane of a planar curve: at its start, along its first segment, its normal by its turning sense.</summary>
    public bool TryGetPlane(out Plane plane)
    {
      var p = PolylinePoints();
      var n = Polygon.VectorArea(p);
      plane = Plane.WorldXY;
      if (n.IsTiny(1e-12)) return false;
      var x = p.Skip(1).Select(q => q - p[0]).First(v => !v.IsTiny(1e-12));
      plane = new Plane(p[0], x, Vector3d.CrossProduct(n, x));
      var pl = plane;
      return p.All(q => Math.Abs(pl.DistanceTo(q)) < 1e-6);
    }
  }
}
