// Stand-in of RhinoCommon for Corgi: 2-D points, rectangles, a line's heights, a curve's plane and
// end points, the escape key event, and the namespaces the callers import.
using System;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry
{
  public partial struct Point2d
  {
    public double X, Y;
    public Point2d(double x, double y) { X = x; Y = y; }
  }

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
    public bool SetStartPoint(Point3d point) => SetEnd(point, true);
    public bool SetEndPoint(Point3d point) => SetEnd(point, false);
    bool SetEnd(Point3d point, bool start)
    {
      switch (this)
      {
        case LineCurve c: var l = c.Line; if (start) l.From = point; else l.To = point; c.Line = l; return true;
        case PolylineCurve c: c.Points[start ? 0 : c.Points.Count - 1] = point; return true;
        case NurbsCurve c: c.CvPoints[start ? 0 : c.CvPoints.Count - 1] = point; return true;
      }
      return false;
    }
  }
}

namespace Rhino
{
  public static partial class RhinoApp
  {
    /// <summary>Never raised: the stand-in's command line has no escape key.</summary>
    public static event EventHandler EscapeKeyPressed;
  }
}

namespace Rhino.UI.Controls { internal static class NamespaceIssue7 { } }
namespace Rhino.Collections { internal static class NamespaceIssue7 { } }
