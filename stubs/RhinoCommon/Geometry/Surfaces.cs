// Stand-in of RhinoCommon for Corgi: surfaces. A plane surface is a rectangle on a plane.
using System;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public abstract partial class Surface : GeometryBase
  {
    public override ObjectType ObjectType => ObjectType.Surface;
  }

  public partial class PlaneSurface : Surface
  {
    public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents) { Plane = plane; XExtents = xExtents; YExtents = yExtents; }
    public Plane Plane { get; protected set; }
    internal Interval XExtents, YExtents;
    internal Point3d[] Corners() => new[] { Plane.PointAt(XExtents.T0, YExtents.T0), Plane.PointAt(XExtents.T1, YExtents.T0), Plane.PointAt(XExtents.T1, YExtents.T1), Plane.PointAt(XExtents.T0, YExtents.T1) };
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Corners());
    public override bool Transform(Transform xform)
    {
      var c = Corners().Select(p => xform * p).ToArray();
      var p0 = Plane; p0.Transform(xform);
      p0.Origin = c[0];
      Plane = p0;
      XExtents = new Interval(0, c[0].DistanceTo(c[1])); YExtents = new Interval(0, c[0].DistanceTo(c[3]));
      return true;
    }
    public bool TryGetPlane(out Plane plane) { plane = Plane; return true; }
    internal override string ToText() => "planesurface " + Plane + " " + XExtents + " " + YExtents;
    internal static Interval ReadInterval(string s) { var p = s.Split(','); return new Interval(double.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture)); }
    [TextForm("planesurface")]
    static GeometryBase Read(TextLine l) { Plane.TryParse(l.Arg(0), out var plane); return new PlaneSurface(plane, ReadInterval(l.Arg(1)), ReadInterval(l.Arg(2))); }
  }
}
