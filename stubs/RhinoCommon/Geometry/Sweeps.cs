// Stand-in of RhinoCommon for Corgi: lofts and one-rail sweeps built of polygon faces
// between sections sampled on the polyline forms, planar caps of open edges, the surfaces of such
// Breps, and rays and projections that hit Brep faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public enum LoftType { Normal = 0, Loose = 1, Tight = 2, Straight = 3, Developable = 4, Uniform = 5 }

  /// <summary>Faces built together by one loft or sweep share one surface (index 0); others are their own.</summary>
  public partial class BrepFace { internal int SurfaceIndex = -1; }

  public partial class Brep
  {
    /// <summary>Faces between consecutive sections (lists of as many points), all of one surface.</summary>
    internal static Brep FromSections(List<List<Point3d>> s, bool closedSections, bool closedLoft)
    {
      var b = new Brep();
      int m = s[0].Count;
      for (int k = 0; k + 1 < s.Count || (closedLoft && k < s.Count); k++)
        for (int j = 0; j + 1 < m || (closedSections && j < m); j++)
        {
          List<Point3d> A = s[k], B = s[(k + 1) % s.Count];
          var quad = new List<Point3d> { A[j], A[(j + 1) % m], B[(j + 1) % m], B[j] };
          quad = quad.Where((p, i) => p.DistanceTo(quad[(i + 1) % 4]) > 1e-9).ToList();
          if (quad.Count < 3) continue;
          b.AddFace(new List<List<Point3d>> { quad });
          b.FaceList[b.FaceList.Count - 1].SurfaceIndex = 0;
        }
      return b;
    }

    /// <summary>A ruled surface through the curves' polyline forms (resampled by length where their point counts differ).</summary>
    public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
    {
      var c = curves.ToList();
      if (c.Count < 2) return new Brep[0];
      int m = c.Max(x => x.PolylinePoints().Length);
      var s = c.Select(x => x.PolylinePoints().Length == m ? x.PolylinePoints().ToList()
        : Enumerable.Range(0, m).Select(i => x.PointAtNormalizedLength(i / (double)(m - 1))).ToList()).ToList();
      bool ring = c[0].IsClosed;
      if (ring) foreach (var x in s) x.RemoveAt(m - 1);
      return new[] { FromSections(s, ring, closed && c.Count > 2) };
    }

    public Surface[] Surfaces => FaceList.GroupBy(f => f.SurfaceIndex < 0 ? -1 - f.FaceIndex : f.SurfaceIndex)
      .Select(g => g.Count() == 1 ? FaceSurface(g.First()) : new FacetSurface(g.Select(f => f.LoopList.Select(l => l.Points.ToList()).ToList()).ToList())).ToArray();

    /// <summary>Closes each loop of open edges that lies in a plane with a face; null when none was capped.</summary>
    public Brep CapPlanarHoles(double tolerance)
    {
      var edges = FaceList.SelectMany(f => f.LoopList).SelectMany(l => l.VertexIndices.Select((v, i) => (a: v, b: l.VertexIndices[(i + 1) % l.VertexIndices.Count]))).ToList();
      var count = new Dictionary<(int, int), int>();
      foreach (var (a, b) in edges) { var k = a < b ? (a, b) : (b, a); count[k] = count.TryGetValue(k, out int c) ? c + 1 : 1; }
      var next = new Dictionary<int, int>();
      foreach (var (a, b) in edges) if (count[a < b ? (a, b) : (b, a)] == 1) next[b] = a;
      var capped = DuplicateBrep();
      int added = 0;
      while (next.Count > 0)
      {
        int first = next.Keys.First(), cur = first;
        var loop = new List<Point3d>();
        bool closed = false;
        while (next.TryGetValue(cur, out int v)) { next.Remove(cur); loop.Add(VertexList[cur].Location); if (closed = v == first) break; cur = v; }
        var n = Polygon.VectorArea(loop);
        if (!closed || loop.Count < 3 || n.IsTiny()) continue;
        var plane = new Plane(loop[0], n);
        if (loop.Any(p => Math.Abs(plane.DistanceTo(p)) > Math.Max(tolerance, 1e-9))) continue;
        capped.AddFace(new List<List<Point3d>> { loop });
        added++;
      }
      return added > 0 ? capped : null;
    }
  }

  /// <summary>A surface of polygon faces (a loft's or a sweep's); a document holds it as a Brep.</summary>
  internal sealed class FacetSurface : Surface
  {
    List<List<List<Point3d>>> faces;
    internal FacetSurface(List<List<List<Point3d>>> faces) { this.faces = faces; }
    public Brep ToBrep() { var b = Brep.CreateFromFaces(faces); foreach (var f in b.FaceList) f.SurfaceIndex = 0; return b; }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(faces.SelectMany(f => f.SelectMany(l => l)));
    public override bool Transform(Transform x) { faces = faces.Select(f => f.Select(l => l.Select(p => x * p).ToList()).ToList()).ToList(); return true; }
    internal override string ToText() => ToBrep().ToText();
  }

  /// <summary>Sweeps a shape along a rail's polyline form: carried along each segment, mitred at each corner, turned onto the next segment.</summary>
  public partial class SweepOneRail
  {
    public double AngleToleranceRadians { get; set; }
    public bool ClosedSweep { get; set; }
    public double SweepTolerance { get; set; }
    public int MiterType { get; set; }
    public Brep[] PerformSweep(Curve rail, Curve crossSection)
    {
      var r = rail.PolylinePoints().ToList();
      for (int i = r.Count - 1; i > 0; i--) if (r[i].DistanceTo(r[i - 1]) < 1e-12) r.RemoveAt(i);
      var shape = crossSection.PolylinePoints().ToList();
      bool ring = crossSection.IsClosed, closed = ClosedSweep && rail.IsClosed;
      if (ring) shape.RemoveAt(shape.Count - 1);
      var sections = new List<List<Point3d>> { shape };
      for (int i = 1; i < r.Count; i++)
      {
        var d = r[i] - r[i - 1]; d.Unitize();
        var e = i + 1 < r.Count ? r[i + 1] - r[i] : closed ? r[1] - r[0] : d; e.Unitize();
        var miter = d + e; miter.Unitize();
        var q = r[i];
        sections.Add(shape.Select(p => p + d * (((q - p) * miter) / (d * miter))).ToList());
        var carry = Transform.Rotation(d, e, q) * Transform.Translation(r[i] - r[i - 1]);
        shape = shape.Select(p => carry * p).ToList();
      }
      if (closed) { sections[0] = sections[sections.Count - 1]; sections.RemoveAt(sections.Count - 1); }
      return new[] { Brep.FromSections(sections, ring, closed) };
    }
  }

  public partial struct Ray3d
  {
    public Ray3d(Point3d position, Vector3d direction) { Position = position; Direction = direction; }
    public Point3d Position { get; }
    public Vector3d Direction { get; }
  }
}

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    /// <summary>Parameters along the line p + t dir where it meets the faces.</summary>
    static IEnumerable<double> Hits(IEnumerable<Brep> breps, Point3d p, Vector3d dir)
    {
      foreach (var f in breps.Where(b => b != null).SelectMany(b => b.FaceList))
      {
        var n = f.VectorArea; double dn = dir * n;
        if (Math.Abs(dn) < 1e-15) continue;
        double t = ((f.OuterLoop.Points[0] - p) * n) / dn;
        var q = p + dir * t;
        if (f.LoopList.Count(l => Polygon.Contains(l.Points, q)) % 2 == 1) yield return t; // inside the outer loop, in no hole
      }
    }

    /// <summary>Each point moved along the direction (either way) onto the Breps' faces, the nearest hit first.</summary>
    public static Point3d[] ProjectPointsToBreps(IEnumerable<Brep> breps, IEnumerable<Point3d> points, Vector3d direction, double tolerance) =>
      points.SelectMany(p => Hits(breps, p, direction).OrderBy(Math.Abs).Select(t => p + direction * t)).ToArray();

    /// <summary>The first hit of the ray on the Breps, extrusions and surfaces ahead of its start (reflections are not followed).</summary>
    public static Point3d[] RayShoot(Ray3d ray, IEnumerable<GeometryBase> geometry, int maxReflections)
    {
      var breps = geometry.Select(g => g is Brep b ? b : g is Extrusion e ? e.ToBrep() : g is FacetSurface f ? f.ToBrep()
        : g is PlaneSurface s ? Brep.CreateFromFaces(new[] { new List<List<Point3d>> { s.Corners().ToList() } }) : null);
      var ahead = Hits(breps, ray.Position, ray.Direction).Where(t => t > 1e-9).ToList();
      return ahead.Count == 0 ? new Point3d[0] : new[] { ray.Position + ray.Direction * ahead.Min() };
    }
  }
}
