// Stand-in of RhinoCommon for Corgi: meshes (triangles and quads), hatches (planar loops with a
// pattern), point clouds, and area and volume properties computed on polygons.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public partial struct MeshFace
  {
    public int A, B, C, D;
    public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public bool IsTriangle => C == D;
    public bool IsQuad => C != D;
    internal int[] Indices => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
  }

  public partial class MeshVertexList : IEnumerable<Point3f>
  {
    internal readonly List<Point3f> List = new List<Point3f>();
    public int Count => List.Count;
    public Point3f this[int index] { get => List[index]; set => List[index] = value; }
    public int Add(double x, double y, double z) { List.Add(new Point3f((float)x, (float)y, (float)z)); return List.Count - 1; }
    public int Add(Point3d p) => Add(p.X, p.Y, p.Z);
    public void AddVertices(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); }
    public Point3d[] ToPoint3dArray() => List.Select(p => (Point3d)p).ToArray();
    public bool SetVertex(int index, Point3d p) { List[index] = new Point3f((float)p.X, (float)p.Y, (float)p.Z); return true; }
    public IEnumerator<Point3f> GetEnumerator() => List.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class MeshFaceList : IEnumerable<MeshFace>
  {
    internal readonly List<MeshFace> List = new List<MeshFace>();
    public int Count => List.Count;
    public MeshFace this[int index] { get => List[index]; set => List[index] = value; }
    public int AddFace(int a, int b, int c) { List.Add(new MeshFace(a, b, c)); return List.Count - 1; }
    public int AddFace(int a, int b, int c, int d) { List.Add(new MeshFace(a, b, c, d)); return List.Count - 1; }
    public int AddFace(MeshFace face) { List.Add(face); return List.Count - 1; }
    public IEnumerator<MeshFace> GetEnumerator() => List.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class MeshVertexColorList : IEnumerable<Color>
  {
    internal readonly List<Color> List = new List<Color>();
    public int Count => List.Count;
    public Color this[int index] { get => List[index]; set => List[index] = value; }
    public int Add(Color c) { List.Add(c); return List.Count - 1; }
    public int Add(int r, int g, int b) => Add(Color.FromArgb(r, g, b));
    public bool SetColors(Color[] colors) { List.Clear(); List.AddRange(colors); return true; }
    public void Clear() => List.Clear();
    public IEnumerator<Color> GetEnumerator() => List.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class Mesh : GeometryBase
  {
    public Mesh() { VertexColors.Mesh = this; }
    public MeshVertexList Vertices { get; private set; } = new MeshVertexList();
    public MeshFaceList Faces { get; private set; } = new MeshFaceList();
    public MeshVertexColorList VertexColors { get; private set; } = new MeshVertexColorList();
    public override ObjectType ObjectType => ObjectType.Mesh;
    /// <summary>
    /// Only requires at least one vertex and one face. RhinoCommon's mesh validity also checks that
    /// every face index refers to an existing vertex, which this stub never does.
    /// </summary>
    public override bool IsValid => Vertices.Count > 0 && Faces.Count > 0;
    internal IEnumerable<Point3d[]> FacePolygons() => Faces.Select(f => f.Indices.Select(i => (Point3d)Vertices[i]).ToArray());
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.ToPoint3dArray());
    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < Vertices.Count; i++) Vertices.SetVertex(i, xform * (Point3d)Vertices[i]);
      return true;
    }
    protected override GeometryBase DuplicateGeometry()
    {
      var m = new Mesh();
      m.Vertices.List.AddRange(Vertices.List); m.Faces.List.AddRange(Faces.List); m.VertexColors.List.AddRange(VertexColors.List);
      return m;
    }
    public Mesh DuplicateMesh() => (Mesh)Duplicate();
    public void Append(Mesh other)
    {
      int n = Vertices.Count;
      Vertices.List.AddRange(other.Vertices.List);
      Faces.List.AddRange(other.Faces.List.Select(f => new MeshFace(f.A + n, f.B + n, f.C + n, f.D + n)));
      if (VertexColors.Count == n && other.VertexColors.Count == other.Vertices.Count) VertexColors.List.AddRange(other.VertexColors.List);
    }
    /// <summary>A mesh of a Brep: each polygon face as a fan of triangles (faces with holes keep their outer loop).</summary>
    internal static Mesh FromPolygons(IEnumerable<IList<Point3d>> polygons)
    {
      var m = new Mesh();
      foreach (var p in polygons)
      {
        int start = m.Vertices.Count;
        m.Vertices.AddVertices(p);
        if (p.Count == 4) m.Faces.AddFace(start, start + 1, start + 2, start + 3);
        else for (int i = 1; i + 1 < p.Count; i++) m.Faces.AddFace(start, start + i, start + i + 1);
      }
      return m;
    }
    internal override string ToText()
    {
      var s = "mesh " + string.Join(" ", Vertices.Select(v => P(v))) + " faces=" + string.Join(";", Faces.Select(f => string.Join(",", f.Indices)));
      if (VertexColors.Count > 0) s += " colors=" + string.Join(";", VertexColors.Select(c => TextLine.ColorText(c)));
      return s;
    }
    [TextForm("mesh")]
    static GeometryBase Read(TextLine l)
    {
      var m = new Mesh();
      m.Vertices.AddVertices(l.Points(0));
      foreach (var f in l.Get("faces", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        var ix = f.Split(',').Select(int.Parse).ToArray();
        m.Faces.AddFace(ix.Length == 4 ? new MeshFace(ix[0], ix[1], ix[2], ix[3]) : new MeshFace(ix[0], ix[1], ix[2]));
      }
      if (l.Has("colors"))
        foreach (var c in l.Get("colors").Split(';')) { var v = c.Split(',').Select(int.Parse).ToArray(); m.VertexColors.Add(v[0], v[1], v[2]); }
      return m;
    }
  }

  [RhinoObjectFor(typeof(Mesh))]
  public partial class MeshObject : RhinoObject
  {
    internal MeshObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    public Mesh MeshGeometry => (Mesh)Geometry;
  }

  /// <summary>A hatch: planar boundary loops (the first is the outer one) filled with a pattern.</summary>
  public partial class Hatch : GeometryBase
  {
    internal List<List<Point3d>> Loops = new List<List<Point3d>>();
    public int PatternIndex { get; set; }
    public double PatternRotation { get; set; }
    public double PatternScale { get; set; } = 1;
    public Point3d BasePoint { get; set; }
    public override ObjectType ObjectType => ObjectType.Hatch;
    public Plane Plane => new Plane(Loops[0][0], Polygon.VectorArea(Loops[0]));
    public Curve[] Get3dCurves(bool outer) => Loops.Skip(outer ? 0 : 1).Take(outer ? 1 : int.MaxValue).Select(l => (Curve)new PolylineCurve(l.Concat(new[] { l[0] }))).ToArray();
    /// <summary>Area of the outer loop less the inner ones.</summary>
    internal double Area => Math.Max(0, Polygon.Area(Loops[0]) - Loops.Skip(1).Sum(l => Polygon.Area(l)));
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Loops.SelectMany(l => l));
    public override bool Transform(Transform xform) { Loops = Loops.Select(l => l.Select(p => xform * p).ToList()).ToList(); BasePoint = xform * BasePoint; return true; }
    protected override GeometryBase DuplicateGeometry() { var h = (Hatch)MemberwiseClone(); h.Loops = Loops.Select(l => l.ToList()).ToList(); return h; }
    internal override string ToText() => "hatch " + string.Join(" | ", Loops.Select(l => string.Join(" ", l.Select(P)))) + " pattern=" + PatternIndex;
    [TextForm("hatch")]
    static GeometryBase Read(TextLine l)
    {
      var pattern = l.Get("pattern", "0");
      int index = int.TryParse(pattern, out int i) ? i : l.Doc.HatchPatterns.FindName(pattern)?.Index ?? throw new FormatException("no hatch pattern " + pattern);
      return new Hatch { Loops = Polygon.Split(l.Args, "|").Select(p => p.Select(Brep.Pt).ToList()).ToList(), PatternIndex = index };
    }
  }

  [RhinoObjectFor(typeof(Hatch))]
  public partial class HatchObject : RhinoObject
  {
    internal HatchObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    public Hatch HatchGeometry => (Hatch)Geometry;
  }

  public partial class PointCloudItem
  {
    readonly PointCloud cloud; readonly int index;
    internal PointCloudItem(PointCloud cloud, int index) { this.cloud = cloud; this.index = index; }
    public Point3d Location { get => cloud.Points[index]; set => cloud.Points[index] = value; }
    public Color Color { get => cloud.Colors.Count > index ? cloud.Colors[index] : Color.Black; set { while (cloud.Colors.Count < cloud.Count) cloud.Colors.Add(Color.Black); cloud.Colors[index] = value; } }
    public int Index => index;
  }

  public partial class PointCloud : GeometryBase, IEnumerable<PointCloudItem>
  {
    internal List<Point3d> Points = new List<Point3d>();
    internal List<Color> Colors = new List<Color>();
    public PointCloud() { }
    public PointCloud(IEnumerable<Point3d> points) { Points.AddRange(points); }
    public override ObjectType ObjectType => ObjectType.PointSet;
    public int Count => Points.Count;
    public bool ContainsColors => Colors.Count > 0 && Colors.Count == Points.Count;
    public PointCloudItem this[int index] => new PointCloudItem(this, index);
    public void Add(Point3d point) { Points.Add(point); }
    public void Add(Point3d point, Color color) { Points.Add(point); Colors.Add(color); }
    public void AddRange(IEnumerable<Point3d> points) => Points.AddRange(points);
    public void AddRange(IEnumerable<Point3d> points, IEnumerable<Color> colors) { Points.AddRange(points); Colors.AddRange(colors); }
    public Point3d[] GetPoints() => Points.ToArray();
    public Color[] GetColors() => Colors.ToArray();
    public IEnumerator<PointCloudItem> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
    public override bool Transform(Transform xform) { Points = Points.Select(p => xform * p).ToList(); return true; }
    protected override GeometryBase DuplicateGeometry() => new PointCloud(Points) { Colors = Colors.ToList() };
    internal override string ToText() => "pointcloud " + string.Join(" ", Points.Select((p, i) => P(p) + (ContainsColors ? "@" + TextLine.ColorText(Colors[i]) : "")));
    [TextForm("pointcloud")]
    static GeometryBase Read(TextLine l)
    {
      var pc = new PointCloud();
      foreach (var a in l.Args)
      {
        var parts = a.Split('@');
        if (parts.Length == 2) { var c = parts[1].Split(',').Select(int.Parse).ToArray(); pc.Add(Brep.Pt(parts[0]), Color.FromArgb(c[0], c[1], c[2])); }
        else pc.Add(Brep.Pt(a));
      }
      return pc;
    }
  }

  [RhinoObjectFor(typeof(PointCloud))]
  public partial class PointCloudObject : RhinoObject
  {
    internal PointCloudObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    public PointCloud PointCloudGeometry => (PointCloud)Geometry;
  }

  /// <summary>Area and centroid of planar polygons: faces, hatches, closed curves, meshes.</summary>
  public partial class AreaMassProperties
  {
    public double Area { get; private set; }
    public Point3d Centroid { get; private set; }
    static AreaMassProperties Of(IEnumerable<(IList<Point3d> loop, bool hole)> loops)
    {
      double area = 0; var c = Vector3d.Zero;
      foreach (var (loop, hole) in loops)
      {
        var cen = Polygon.Centroid(loop, out double a);
        if (hole) a = -a;
        area += a; c += new Vector3d(cen) * a;
      }
      return new AreaMassProperties { Area = area, Centroid = area == 0 ? Point3d.Origin : new Point3d(c / area) };
    }
    public static AreaMassProperties Compute(BrepFace face) => Of(face.LoopList.Select(l => ((IList<Point3d>)l.Points, l.LoopType == BrepLoopType.Inner)));
    public static AreaMassProperties Compute(Brep brep) => Combine(brep.FaceList.Select(Compute));
    public static AreaMassProperties Compute(Hatch hatch) => Of(hatch.Loops.Select((l, i) => ((IList<Point3d>)l, i > 0)));
    public static AreaMassProperties Compute(Curve closedPlanarCurve) => closedPlanarCurve.IsClosed ? Of(new[] { ((IList<Point3d>)Extrusion.Loop(closedPlanarCurve), false) }) : null;
    public static AreaMassProperties Compute(Mesh mesh) => Combine(mesh.FacePolygons().Select(p => Of(new[] { ((IList<Point3d>)p, false) })));
    /// <summary>
    /// Only extrusions and PlaneSurface instances get a result here; every other surface gives
    /// null. RhinoCommon integrates area over any surface.
    /// </summary>
    public static AreaMassProperties Compute(Surface surface) => surface is Extrusion e ? Compute(e.ToBrep()) : surface is PlaneSurface p ? Of(new[] { ((IList<Point3d>)p.Corners(), false) }) : null;
    public static AreaMassProperties Compute(GeometryBase geometry)
    {
      switch (geometry)
      {
        case Brep b: return Compute(b);
        case Hatch h: return Compute(h);
        case Curve c: return Compute(c);
        case Mesh m: return Compute(m);
        case Surface s: return Compute(s);
        default: return null;
      }
    }
    static AreaMassProperties Combine(IEnumerable<AreaMassProperties> parts)
    {
      var list = parts.ToList(); double area = list.Sum(p => p.Area);
      var c = list.Aggregate(Vector3d.Zero, (s, p) => s + new Vector3d(p.Centroid) * p.Area);
      return new AreaMassProperties { Area = area, Centroid = area == 0 ? Point3d.Origin : new Point3d(c / area) };
    }
  }

  /// <summary>Volume of closed polygon Breps: the divergence theorem over the faces' vector areas.</summary>
  public partial class VolumeMassProperties
  {
    public double Volume { get; private set; }
    public Point3d Centroid { get; private set; }
    public static VolumeMassProperties Compute(Brep brep)
    {
      double v = 0; var c = Vector3d.Zero;
      foreach (var f in brep.FaceList)
        foreach (var l in f.LoopList)
        {
          var p = l.Points;
          var outer = Polygon.VectorArea(f.OuterLoop.Points);
          double sign = l.LoopType == BrepLoopType.Outer || Polygon.VectorArea(p) * outer < 0 ? 1 : -1;
          for (int i = 1; i + 1 < p.Length; i++)
          {
            // signed tetrahedron volume from the origin
            double tv = sign * (new Vector3d(p[0]) * Vector3d.CrossProduct(new Vector3d(p[i]), new Vector3d(p[i + 1]))) / 6;
            v += tv; c += (new Vector3d(p[0]) + new Vector3d(p[i]) + new Vector3d(p[i + 1])) / 4 * tv;
          }
        }
      var r = new VolumeMassProperties { Volume = Math.Abs(v), Centroid = v == 0 ? Point3d.Origin : new Point3d(c / v) };
      return r;
    }
    public static VolumeMassProperties Compute(Extrusion extrusion) => Compute(extrusion.ToBrep());
    /// <summary>
    /// A Mesh gives null in this stub, unlike RhinoCommon, whose VolumeMassProperties also computes
    /// the volume of closed meshes.
    /// </summary>
    public static VolumeMassProperties Compute(GeometryBase geometry) => geometry is Brep b ? Compute(b) : geometry is Extrusion e ? Compute(e) : null;
  }
}
