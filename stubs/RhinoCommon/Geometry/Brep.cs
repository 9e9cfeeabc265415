// Stand-in of RhinoCommon for Corgi: a Brep is a set of planar polygon faces (an outer loop and
// inner loops) over shared vertices; extrusions are profiles pushed along a vector and build such
// faces. Areas, centroids and volumes are computed on those polygons.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public partial class BrepVertex
  {
    internal BrepVertex(Brep brep, int index, Point3d location) { Brep = brep; VertexIndex = index; Location = location; }
    public Brep Brep { get; }
    public int VertexIndex { get; internal set; }
    public Point3d Location { get; set; }
  }

  public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2, Slit = 3, CurveOnSurface = 4, PointOnSurface = 5 }

  public partial class BrepLoop
  {
    internal readonly List<int> VertexIndices;
    internal BrepLoop(BrepFace face, List<int> vertices, BrepLoopType type) { Face = face; VertexIndices = vertices; LoopType = type; }
    public BrepFace Face { get; }
    public Brep Brep => Face.Brep;
    public BrepLoopType LoopType { get; }
    public int LoopIndex => Face.Brep.Loops.IndexOf(this);
    internal Point3d[] Points => VertexIndices.Select(i => Face.Brep.VertexList[i].Location).ToArray();
    /// <summary>The loop as a closed polyline.</summary>
    public Curve To3dCurve() => new PolylineCurve(Points.Concat(new[] { Points[0] }));
  }

  public partial class BrepFace
  {
    internal readonly List<BrepLoop> LoopList = new List<BrepLoop>();
    internal BrepFace(Brep brep) { Brep = brep; }
    public Brep Brep { get; }
    public int FaceIndex => Brep.Faces.IndexOf(this);
    public BrepLoopList Loops => new BrepLoopList(LoopList);
    public BrepLoop OuterLoop => LoopList.FirstOrDefault(l => l.LoopType == BrepLoopType.Outer);
    /// <summary>Newell's vector area of the face: outer loop less the inner loops.</summary>
    internal Vector3d VectorArea
    {
      get
      {
        var a = Vector3d.Zero;
        foreach (var l in LoopList)
        {
          var v = Polygon.VectorArea(l.Points);
          a += l.LoopType == BrepLoopType.Outer ? v : (v * Polygon.VectorArea(OuterLoop.Points) > 0 ? -v : v);
        }
        return a;
      }
    }
    public Vector3d Normal { get { var n = VectorArea; n.Unitize(); return n; } }
    public bool TryGetPlane(out Plane plane)
    {
      var pts = OuterLoop.Points;
      plane = new Plane(pts[0], pts[1] - pts[0], Vector3d.CrossProduct(Normal, pts[1] - pts[0]));
      var p = plane;
      return pts.All(q => Math.Abs(p.DistanceTo(q)) < 1e-6);
    }
    /// <summary>
    /// duplicateMeshes is ignored, because this stub's faces carry no render meshes, while Rhino
    /// copies the face's meshes when it is true.
    /// </summary>
    public Brep DuplicateFace(bool duplicateMeshes) => Brep.CreateFromFaces(new[] { LoopList.Select(l => l.Points.ToList()).ToList() });
  }

  public partial class BrepLoopList : IEnumerable<BrepLoop>
  {
    readonly List<BrepLoop> list;
    internal BrepLoopList(List<BrepLoop> list) { this.list = list; }
    public int Count => list.Count;
    public BrepLoop this[int index] => list[index];
    public IEnumerator<BrepLoop> GetEnumerator() => list.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>A read-only list of a Brep's parts.</summary>
  public partial class BrepPartList<T> : IEnumerable<T>
  {
    readonly Func<List<T>> list;
    internal BrepPartList(Func<List<T>> list) { this.list = list; }
    public int Count => list().Count;
    public T this[int index] => list()[index];
    public int IndexOf(T item) => list().IndexOf(item);
    public IEnumerator<T> GetEnumerator() => list().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class Brep : GeometryBase
  {
    internal readonly List<BrepVertex> VertexList = new List<BrepVertex>();
    internal readonly List<BrepFace> FaceList = new List<BrepFace>();
    public override ObjectType ObjectType => ObjectType.Brep;
    public BrepPartList<BrepVertex> Vertices => new BrepPartList<BrepVertex>(Corners);
    public BrepPartList<BrepFace> Faces => new BrepPartList<BrepFace>(() => FaceList);
    public BrepPartList<BrepLoop> Loops => new BrepPartList<BrepLoop>(() => FaceList.SelectMany(f => f.LoopList).ToList());
    /// <summary>The edges: each pair of consecutive loop vertices, once.</summary>
    internal List<(int, int)> EdgePairs()
    {
      var set = new List<(int, int)>();
      foreach (var l in FaceList.SelectMany(f => f.LoopList))
        for (int i = 0; i < l.VertexIndices.Count; i++)
        {
          int a = l.VertexIndices[i], b = l.VertexIndices[(i + 1) % l.VertexIndices.Count];
          var e = a < b ? (a, b) : (b, a);
          if (!set.Contains(e)) set.Add(e);
        }
      return set;
    }
    /// <summary>Closed when every edge is shared by exactly two face loops.</summary>
    public bool IsSolid
    {
      get
      {
        if (FaceList.Count == 0) return false;
        var count = new Dictionary<(int, int), int>();
        foreach (var l in FaceList.SelectMany(f => f.LoopList))
          for (int i = 0; i < l.VertexIndices.Count; i++)
          {
            int a = l.VertexIndices[i], b = l.VertexIndices[(i + 1) % l.VertexIndices.Count];
            var e = a < b ? (a, b) : (b, a);
            count[e] = count.TryGetValue(e, out int c) ? c + 1 : 1;
          }
        return count.Values.All(c => c == 2);
      }
    }
    public bool IsSurface => FaceList.Count == 1;
    /// <summary>
    /// Any Brep with at least one face counts as valid in this stub, while Rhino's IsValid checks
    /// the Brep's topology and geometry.
    /// </summary>
    public override bool IsValid => FaceList.Count > 0;

    /// <summary>A Brep from faces, each a list of loops (outer first), each a list of points; equal points share a vertex.</summary>
    internal static Brep CreateFromFaces(IEnumerable<List<List<Point3d>>> faces)
    {
      var b = new Brep();
      foreach (var loops in faces) b.AddFace(loops);
      return b;
    }
    internal void AddFace(List<List<Point3d>> loops)
    {
      var face = new BrepFace(this);
      bool first = true;
      foreach (var loop in loops)
      {
        var pts = loop.ToList();
        if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) < 1e-9) pts.RemoveAt(pts.Count - 1);
        face.LoopList.Add(new BrepLoop(face, pts.Select(VertexAt).ToList(), first ? BrepLoopType.Outer : BrepLoopType.Inner));
        first = false;
      }
      FaceList.Add(face);
    }
    int VertexAt(Point3d p)
    {
      int i = VertexList.FindIndex(v => v.Location.DistanceTo(p) < 1e-9);
      if (i >= 0) return i;
      VertexList.Add(new BrepVertex(this, VertexList.Count, p));
      return VertexList.Count - 1;
    }
    internal List<List<List<Point3d>>> FacePolygons() => FaceList.Select(f => f.LoopList.Select(l => l.Points.ToList()).ToList()).ToList();

    /// <summary>
    /// The accurate flag is ignored here, and the box is always the tight box of the vertex
    /// locations; in Rhino a false flag may give a looser box.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(VertexList.Select(v => v.Location));
    public override bool Transform(Transform xform) { foreach (var v in VertexList) v.Location = xform * v.Location; return true; }
    protected override GeometryBase DuplicateGeometry() => CreateFromFaces(FacePolygons());
    public Brep DuplicateBrep() => (Brep)Duplicate();
    /// <summary>A Brep of a Brep or an extrusion; null for other geometry.</summary>
    public static Brep TryConvertBrep(GeometryBase geometry) => geometry is Brep b ? b.DuplicateBrep() : geometry is Extrusion e ? e.ToBrep() : null;
    public void Append(Brep other) { foreach (var f in other.FacePolygons()) AddFace(f); }

    /// <summary>A closed box of six faces.</summary>
    public static Brep CreateFromBox(BoundingBox box) => CreateFromBox(box.GetCorners());
    public static Brep CreateFromBox(Box box) => CreateFromBox(box.GetCorners());
    public static Brep CreateFromBox(IEnumerable<Point3d> corners)
    {
      var c = corners.ToArray();
      int[][] f = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
      return CreateFromFaces(f.Select(ix => new List<List<Point3d>> { ix.Select(i => c[i]).ToList() }));
    }

    internal override string ToText() => "brep " + string.Join(" / ", FacePolygons().Select(loops => string.Join(" | ", loops.Select(l => string.Join(" ", l.Select(P))))));
    [TextForm("brep")]
    static GeometryBase Read(TextLine l) => CreateFromFaces(Polygon.Split(l.Args, "/").Select(face => Polygon.Split(face, "|").Select(loop => loop.Select(Pt).ToList()).ToList()));
    [TextForm("box")]
    static GeometryBase ReadBox(TextLine l) => CreateFromBox(new BoundingBox(l.Point(0), l.Point(1)));
    internal static Point3d Pt(string s) => Point3d.TryParse(s, out var p) ? p : throw new FormatException("not a point: " + s);
  }

  [RhinoObjectFor(typeof(Brep))]
  public partial class BrepObject : RhinoObject
  {
    internal BrepObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    public Brep BrepGeometry => (Brep)Geometry;
  }

  /// <summary>A profile (outer and inner closed polylines) pushed along a vector, capped or not.</summary>
  public partial class Extrusion : Surface
  {
    internal List<List<Point3d>> Profiles = new List<List<Point3d>>();
    internal Vector3d Path;
    internal bool Capped;
    public override ObjectType ObjectType => ObjectType.Extrusion;
    /// <summary>
    /// Both caps read the same flag in this stub, unlike Rhino, where an extrusion can be capped at
    /// its top and bottom separately.
    /// </summary>
    public bool IsCappedAtTop => Capped;
    public bool IsCappedAtBottom => Capped;
    public int ProfileCount => Profiles.Count;
    public Line PathLine { get { var c = new Polyline(Profiles[0]).CenterPoint(); return new Line(c, Path); } }
    /// <summary>Side faces for every profile edge; caps with holes when capped.</summary>
    public Brep ToBrep() => ToBrep(false);
    /// <summary>
    /// splitKinkyFaces is ignored, and each profile segment always gives its own side face; Rhino
    /// keeps one side face per profile unless it is asked to split at kinks.
    /// </summary>
    public Brep ToBrep(bool splitKinkyFaces)
    {
      var b = new Brep();
      foreach (var p in Profiles)
        for (int i = 0; i < p.Count; i++)
        {
          var a = p[i]; var c = p[(i + 1) % p.Count];
          if (a.DistanceTo(c) < 1e-12) continue;
          b.AddFace(new List<List<Point3d>> { new List<Point3d> { a, c, c + Path, a + Path } });
        }
      if (Capped && Profiles.Count > 0)
      {
        b.AddFace(Profiles.Select(p => p.AsEnumerable().Reverse().ToList()).ToList());
        b.AddFace(Profiles.Select(p => p.Select(q => q + Path).ToList()).ToList());
      }
      return b;
    }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Profiles.SelectMany(p => p.Concat(p.Select(q => q + Path))));
    public override bool Transform(Transform xform)
    {
      var o = Profiles[0][0];
      Profiles = Profiles.Select(p => p.Select(q => xform * q).ToList()).ToList();
      Path = (xform * (o + Path)) - Profiles[0][0];
      return true;
    }
    protected override GeometryBase DuplicateGeometry() => new Extrusion { Profiles = Profiles.Select(p => p.ToList()).ToList(), Path = Path, Capped = Capped };
    internal static List<Point3d> Loop(Curve c)
    {
      var pts = c.PolylinePoints().ToList();
      if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) < 1e-9) pts.RemoveAt(pts.Count - 1);
      // counter-clockwise seen from the path
      return pts;
    }
    /// <summary>A planar closed curve pushed along its plane's normal by the height.</summary>
    public static Extrusion Create(Curve planarCurve, double height, bool cap)
    {
      var loop = Loop(planarCurve);
      var n = Polygon.VectorArea(loop); n.Unitize();
      return new Extrusion { Profiles = { loop }, Path = n * height, Capped = cap && planarCurve.IsClosed };
    }
    public bool AddInnerProfile(Curve innerProfile)
    {
      var toWorld = ProfileToWorld;
      var loop = Loop(innerProfile).Select(p => toWorld * p).ToList();
      if (Polygon.VectorArea(loop) * Polygon.VectorArea(Profiles[0]) > 0) loop.Reverse();
      Profiles.Add(loop);
      return true;
    }
    internal override string ToText() => "extrusion " + string.Join(" | ", Profiles.Select(p => string.Join(" ", p.Select(P)))) + " path=" + P(new Point3d(Path)) + " cap=" + (Capped ? "true" : "false");
    [TextForm("extrusion")]
    static GeometryBase Read(TextLine l) => new Extrusion
    {
      Profiles = Polygon.Split(l.Args, "|").Select(p => p.Select(Brep.Pt).ToList()).ToList(),
      Path = new Vector3d(l.Point("path", Point3d.Origin)), Capped = l.Bool("cap", true)
    };
  }

  [RhinoObjectFor(typeof(Extrusion))]
  public partial class ExtrusionObject : RhinoObject
  {
    internal ExtrusionObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    public Extrusion ExtrusionGeometry => (Extrusion)Geometry;
  }

  /// <summary>Plain polygon math: vector areas, centroids, inside tests.</summary>
  internal static class Polygon
  {
    public static Vector3d VectorArea(IList<Point3d> p)
    {
      var a = Vector3d.Zero;
      for (int i = 0; i < p.Count; i++) a += Vector3d.CrossProduct(new Vector3d(p[i]), new Vector3d(p[(i + 1) % p.Count]));
      return a * 0.5;
    }
    public static double Area(IList<Point3d> p) => VectorArea(p).Length;
    /// <summary>Area-weighted centroid of a planar polygon (fan triangulation, signed).</summary>
    public static Point3d Centroid(IList<Point3d> p, out double area)
    {
      var n = VectorArea(p); area = n.Length;
      if (area == 0) { area = 0; return new Polyline(p).CenterPoint(); }
      n.Unitize();
      var c = Vector3d.Zero; double total = 0;
      for (int i = 1; i + 1 < p.Count; i++)
      {
        double a = Vector3d.CrossProduct(p[i] - p[0], p[i + 1] - p[0]) * n / 2;
        c += (new Vector3d(p[0]) + new Vector3d(p[i]) + new Vector3d(p[i + 1])) / 3 * a;
        total += a;
      }
      return new Point3d(c / total);
    }
    /// <summary>Point in polygon, on the polygon's plane (even-odd rule in its 2-D projection).</summary>
    public static bool Contains(IList<Point3d> poly, Point3d q)
    {
      var n = VectorArea(poly);
      int ax = Math.Abs(n.X) > Math.Abs(n.Y) ? (Math.Abs(n.X) > Math.Abs(n.Z) ? 0 : 2) : (Math.Abs(n.Y) > Math.Abs(n.Z) ? 1 : 2);
      Func<Point3d, (double, double)> f = ax == 0 ? (Func<Point3d, (double, double)>)(p => (p.Y, p.Z)) : ax == 1 ? (p => (p.Z, p.X)) : (p => (p.X, p.Y));
      var (x, y) = f(q);
      bool inside = false;
      for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
      {
        var (xi, yi) = f(poly[i]); var (xj, yj) = f(poly[j]);
        if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) inside = !inside;
      }
      return inside;
    }
    public static List<List<string>> Split(IEnumerable<string> args, string separator)
    {
      var r = new List<List<string>> { new List<string>() };
      foreach (var a in args) if (a == separator) r.Add(new List<string>()); else r[r.Count - 1].Add(a);
      return r.Where(x => x.Count > 0).ToList();
    }
  }
}
