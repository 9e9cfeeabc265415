// Stand-in of RhinoCommon for Corgi: meshes of Breps (faces triangulated by ear clipping), closest
// points and line hits on mesh triangles, hatches from curves, and user strings on geometry.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
  public abstract partial class GeometryBase
  {
    internal NameValueCollection UserStrings = new NameValueCollection();
    public bool SetUserString(string key, string value) { if (value == null) UserStrings.Remove(key); else UserStrings[key] = value; return true; }
    internal GeometryBase WithUserStrings(GeometryBase from) { UserStrings = new NameValueCollection(from.UserStrings); return this; }
  }

  public partial class MeshingParameters
  {
    /// <summary>
    /// This stub returns default-constructed parameters, and CreateFromBrep below ignores them
    /// anyway. RhinoCommon's FastRenderMesh is a preset tuned for quick, coarse render meshes.
    /// </summary>
    public static MeshingParameters FastRenderMesh => new MeshingParameters();
  }

  public partial class MeshVertexColorList
  {
    internal Mesh Mesh;
    public bool CreateMonotoneMesh(Color baseColor) { List.Clear(); List.AddRange(Enumerable.Repeat(baseColor, Mesh.Vertices.Count)); return true; }
  }

  public partial class Mesh
  {
    /// <summary>One mesh a face: the face's loops triangulated.</summary>
    public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) => brep.FacePolygons().Select(loops =>
    {
      // The meshing parameters are ignored here. Each triangle also gets three vertices of its
      // own, so neighbouring triangles share none. RhinoCommon, unlike this stub, meshes according
      // to the parameters and shares vertices between adjacent faces.
      var m = new Mesh();
      foreach (var t in Triangulate(loops)) { int i = m.Vertices.Count; m.Vertices.AddVertices(t); m.Faces.AddFace(i, i + 1, i + 2); }
      return m;
    }).ToArray();
    /// <summary>Ear clipping in the outer loop's plane, each hole first bridged into the outer loop.</summary>
    static IEnumerable<Point3d[]> Triangulate(List<List<Point3d>> loops)
    {
      var plane = new Plane(loops[0][0], Polygon.VectorArea(loops[0]));
      Func<Point3d, Point3d> local = p => { plane.RemapToPlaneSpace(p, out var q); return new Point3d(q.X, q.Y, 0); };
      Func<List<Point3d>, bool, List<Point3d>> orient = (l, ccw) => (Polygon.VectorArea(l.Select(local).ToList()).Z > 0) == ccw ? l.ToList() : l.AsEnumerable().Reverse().ToList();
      var ring = orient(loops[0], true);
      foreach (var hole in loops.Skip(1).Select(h => orient(h, false)).OrderByDescending(h => h.Max(p => local(p).X)))
      {
        int hi = hole.IndexOf(hole.OrderByDescending(p => local(p).X).First());
        int m = Enumerable.Range(0, ring.Count).Where(i => !Crosses(local(hole[hi]), local(ring[i]), ring.Select(local).ToList()) && !Crosses(local(hole[hi]), local(ring[i]), hole.Select(local).ToList()))
          .OrderBy(i => ring[i].DistanceTo(hole[hi])).First();
        var h = hole.Skip(hi).Concat(hole.Take(hi + 1));
        ring = ring.Take(m + 1).Concat(h).Concat(ring.Skip(m)).ToList();
      }
      var r = ring.Select(local).ToList();
      var idx = Enumerable.Range(0, ring.Count).ToList();
      while (idx.Count > 3)
      {
        int n = idx.Count, ear = -1;
        for (int k = 0; k < n && ear < 0; k++)
        {
          Point3d a = r[idx[(k + n - 1) % n]], b = r[idx[k]], c = r[idx[(k + 1) % n]];
          if (Vector3d.CrossProduct(b - a, c - b).Z <= 1e-12) continue;
          if (idx.Select(i => r[i]).Any(p => p != a && p != b && p != c && Polygon.Contains(new[] { a, b, c }, p))) continue;
          ear = k;
        }
        if (ear < 0) ear = 0;
        yield return new[] { ring[idx[(ear + n - 1) % n]], ring[idx[ear]], ring[idx[(ear + 1) % n]] };
        idx.RemoveAt(ear);
      }
      if (idx.Count == 3) yield return idx.Select(i => ring[i]).ToArray();
    }
    /// <summary>Whether the segment a-b properly crosses an edge of the closed loop.</summary>
    static bool Crosses(Point3d a, Point3d b, List<Point3d> loop)
    {
      Func<Point3d, Point3d, Point3d, double> side = (p, q, s) => Vector3d.CrossProduct(q - p, s - p).Z;
      for (int i = 0; i < loop.Count; i++)
      {
        Point3d c = loop[i], d = loop[(i + 1) % loop.Count];
        if (c == a || c == b || d == a || d == b) continue;
        if (side(a, b, c) * side(a, b, d) < 0 && side(c, d, a) * side(c, d, b) < 0) return true;
      }
      return false;
    }
    internal IEnumerable<(int face, Point3d[] triangle)> Triangles() =>
      Faces.SelectMany((f, i) => (f.IsQuad ? new[] { new[] { f.A, f.B, f.C }, new[] { f.A, f.C, f.D } } : new[] { new[] { f.A, f.B, f.C } })
        .Select(t => (i, t.Select(v => (Point3d)Vertices[v]).ToArray())));
    public Point3d ClosestPoint(Point3d testPoint) => Triangles().Select(t => ClosestOnTriangle(t.triangle, testPoint))
      .OrderBy(p => p.DistanceTo(testPoint)).DefaultIfEmpty(Point3d.Unset).First();
    static Point3d ClosestOnTriangle(Point3d[] t, Point3d p)
    {
      var n = Vector3d.CrossProduct(t[1] - t[0], t[2] - t[0]);
      if (!n.IsTiny(1e-15))
      {
        var q = new Plane(t[0], n).ClosestPoint(p);
        if (Polygon.Contains(t, q)) return q;
      }
      return Enumerable.Range(0, 3).Select(i => new Line(t[i], t[(i + 1) % 3]).ClosestPoint(p, true)).OrderBy(q => q.DistanceTo(p)).First();
    }
  }

  public partial class Hatch
  {
    /// <summary>Hatches from closed curves: a curve inside an odd number of larger ones is a hole of the smallest outer one around it.</summary>
    public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
    {
      // The tolerance argument is never used in this stub, whereas RhinoCommon uses it when it
      // builds the hatch boundaries from the curves.
      var loops = curves.Where(c => c.IsClosed).Select(Extrusion.Loop).OrderByDescending(l => Polygon.Area(l)).ToList();
      var hatches = new List<Hatch>();
      for (int i = 0; i < loops.Count; i++)
      {
        var l = loops[i];
        if (loops.Take(i).Count(o => Polygon.Contains(o, l[0])) % 2 == 0)
          hatches.Add(new Hatch { Loops = { l }, PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale });
        else hatches.Last(h => Polygon.Contains(h.Loops[0], l[0])).Loops.Add(l);
      }
      return hatches.ToArray();
    }
    /// <summary>The boundary curves.</summary>
    public GeometryBase[] Explode() => Get3dCurves(true).Concat(Get3dCurves(false)).Cast<GeometryBase>().ToArray();
  }
}

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    /// <summary>Where the segment meets the mesh: the first hit on each face it passes.</summary>
    public static Point3d[] MeshLine(Mesh mesh, Line line, out int[] faceIds)
    {
      var hits = mesh.Triangles().Select(t => (t.face, s: Hit(line.From, line.Direction, t.triangle))).Where(h => h.s >= 0 && h.s <= 1)
        .GroupBy(h => h.face).Select(g => g.First()).ToList();
      faceIds = hits.Select(h => h.face).ToArray();
      return hits.Select(h => line.PointAt(h.s)).ToArray();
    }
    /// <summary>Where the lines through the points along the direction meet the meshes.</summary>
    public static Point3d[] ProjectPointsToMeshes(IEnumerable<Mesh> meshes, IEnumerable<Point3d> points, Vector3d direction, double tolerance) =>
      points.SelectMany(p => meshes.SelectMany(m => m.Triangles()).Select(t => Hit(p, direction, t.triangle)).Where(s => !double.IsNaN(s)).Select(s => p + direction * s)).ToArray();
    /// <summary>The line parameter where o + s d meets the triangle (Moeller-Trumbore), NaN when it misses.</summary>
    static double Hit(Point3d o, Vector3d d, Point3d[] t)
    {
      Vector3d e1 = t[1] - t[0], e2 = t[2] - t[0], p = Vector3d.CrossProduct(d, e2);
      double det = e1 * p;
      if (Math.Abs(det) < 1e-15) return double.NaN;
      var tv = o - t[0];
      double u = tv * p / det;
      var q = Vector3d.CrossProduct(tv, e1);
      double v = d * q / det;
      return u < 0 || v < 0 || u + v > 1 ? double.NaN : e2 * q / det;
    }
  }
}
