// Stand-in of RhinoCommon for Corgi: Brep topology on the polygon faces (vertices as edge ends,
// edges, trims), face measures and sweeps, sub-Breps and trimmed copies, box and cylinder
// extrusions, and Brep-plane sections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public partial class Brep
  {
    /// <summary>The faces along each polygon segment (a seam lists its face twice).</summary>
    internal Dictionary<(int, int), List<int>> SegmentFaces()
    {
      var d = new Dictionary<(int, int), List<int>>();
      for (int f = 0; f < FaceList.Count; f++)
        foreach (var ix in FaceList[f].LoopList.Select(l => l.VertexIndices))
          for (int i = 0; i < ix.Count; i++)
          {
            var k = Key(ix[i], ix[(i + 1) % ix.Count]);
            if (!d.TryGetValue(k, out var list)) d[k] = list = new List<int>();
            list.Add(f);
          }
      return d;
    }
    internal static (int, int) Key(int a, int b) => a < b ? (a, b) : (b, a);
    /// <summary>The face across a segment of face f: another face, f itself across a seam, -1 on the boundary.</summary>
    static int Across(Dictionary<(int, int), List<int>> d, int f, int a, int b)
    {
      var list = d[Key(a, b)].ToList();
      list.Remove(f);
      return list.Count == 0 ? -1 : list[0];
    }
    /// <summary>The vertices are edge ends: loop points where the face across changes or on the boundary; a loop without one gets its first point.</summary>
    List<BrepVertex> Corners()
    {
      var d = SegmentFaces();
      var set = new HashSet<int>();
      var quiet = new List<List<int>>();
      for (int f = 0; f < FaceList.Count; f++)
        foreach (var ix in FaceList[f].LoopList.Select(l => l.VertexIndices))
        {
          int n = ix.Count;
          for (int i = 0; i < n; i++)
          {
            int a = Across(d, f, ix[(i + n - 1) % n], ix[i]), b = Across(d, f, ix[i], ix[(i + 1) % n]);
            if (a != b || a < 0) set.Add(ix[i]);
          }
          if (!ix.Any(set.Contains)) quiet.Add(ix);
        }
      foreach (var ix in quiet) if (!ix.Any(set.Contains)) set.Add(ix[0]);
      return VertexList.Where(v => set.Contains(v.VertexIndex)).ToList();
    }

    public double GetVolume() => VolumeMassProperties.Compute(this).Volume;
    /// <summary>A one-face Brep: the face's loops laid on the surface.</summary>
    public static Brep CopyTrimCurves(BrepFace trimSource, Surface surfaceSource, double tolerance) =>
      CreateFromFaces(new[] { trimSource.LoopList.Select(l => l.Points.Select(p => surfaceSource is PlaneSurface s ? s.Plane.ClosestPoint(p) : p).ToList()).ToList() });
    public Brep DuplicateSubBrep(IEnumerable<int> faceIndices) { var f = FacePolygons(); return CreateFromFaces(faceIndices.Select(i => f[i])); }
    /// <summary>
    /// Does nothing in this stub. RhinoCommon standardizes the faces, edges and trims.
    /// </summary>
    public void Standardize() { }
    /// <summary>
    /// Always gives true without removing anything, whereas RhinoCommon drops unused parts of the
    /// Brep.
    /// </summary>
    public bool Compact() => true;
    public void SetVertices() { }
  }

  public partial class BrepFace
  {
    /// <summary>The plane of the face, sized to its outer loop.</summary>
    public Surface UnderlyingSurface()
    {
      TryGetPlane(out var plane);
      var b = new BoundingBox(OuterLoop.Points.Select(p => { plane.RemapToPlaneSpace(p, out var q); return q; }));
      return new PlaneSurface(plane, new Interval(b.Min.X, b.Max.X), new Interval(b.Min.Y, b.Max.Y));
    }
    public Interval Domain(int direction) { var s = (PlaneSurface)UnderlyingSurface(); return direction == 0 ? s.XExtents : s.YExtents; }
    /// <summary>
    /// Ignores u and v and gives one normal for the whole face. RhinoCommon evaluates the surface
    /// at (u, v).
    /// </summary>
    public Vector3d NormalAt(double u, double v) => Normal;
    /// <summary>The face swept along the path's chord, capped; a face swept along itself sweeps nothing (null).</summary>
    public Brep CreateExtrusion(Curve pathCurve, bool cap)
    {
      // Only the chord from the path's start to its end is used. RhinoCommon sweeps the face along
      // the curve itself.
      var v = pathCurve.PointAtEnd - pathCurve.PointAtStart;
      if (Math.Abs(Normal * v) < 1e-9 * v.Length) return null;
      return new Extrusion { Profiles = LoopList.Select(l => l.Points.ToList()).ToList(), Path = v, Capped = cap }.ToBrep();
    }
  }

  public partial class BrepLoop
  {
    /// <summary>One trim a polygon segment, on the edge that the segment lies on.</summary>
    public BrepTrim[] Trims
    {
      get
      {
        var d = Brep.SegmentFaces(); var ix = VertexIndices;
        return ix.Select((a, i) => new BrepTrim(new BrepEdge(d[Brep.Key(a, ix[(i + 1) % ix.Count])]))).ToArray();
      }
    }
  }
  public partial class BrepTrim
  {
    internal BrepTrim(BrepEdge edge) { Edge = edge; }
    public BrepEdge Edge { get; }
  }
  public partial class BrepEdge
  {
    readonly List<int> faces;
    internal BrepEdge(List<int> faces) { this.faces = faces; }
    public int[] AdjacentFaces() => faces.Distinct().ToArray();
  }

  public partial struct Cylinder
  {
    internal Circle BaseCircle; internal double Height;
    public Cylinder(Circle baseCircle, double height) { BaseCircle = baseCircle; Height = height; }
  }

  public partial class Extrusion
  {
    /// <summary>Inner profiles come in the XY coordinates of the profile plane (the outer profile's, as Curve.TryGetPlane gives it), as in Rhino.</summary>
    Transform ProfileToWorld { get { new PolylineCurve(Profiles[0]).TryGetPlane(out var p); return Geometry.Transform.PlaneToPlane(Plane.WorldXY, p); } }
    /// <summary>The box's base rectangle pushed along its Z side.</summary>
    public static Extrusion CreateBoxExtrusion(Box box, bool cap)
    {
      var c = box.GetCorners();
      return new Extrusion { Profiles = { new List<Point3d> { c[0], c[1], c[2], c[3] } }, Path = c[4] - c[0], Capped = cap };
    }
    /// <summary>The base circle (its polyline form) pushed along its normal by the height.</summary>
    public static Extrusion CreateCylinderExtrusion(Cylinder cylinder, bool capBottom, bool capTop) => new Extrusion
    {
      Profiles = { Loop(new ArcCurve(cylinder.BaseCircle)) }, Path = cylinder.BaseCircle.Plane.ZAxis * cylinder.Height, Capped = capBottom && capTop
    };
  }
}

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    /// <summary>The segments where the plane cuts each face (crossings along the cut paired in order); no points.</summary>
    public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
    {
      var segments = new List<Curve>();
      intersectionPoints = new Point3d[0];
      foreach (var f in brep.FaceList)
      {
        var along = Vector3d.CrossProduct(f.Normal, plane.ZAxis);
        if (along.IsTiny(1e-12)) continue;
        var hits = new List<Point3d>();
        foreach (var p in f.LoopList.Select(l => l.Points))
          for (int i = 0; i < p.Length; i++)
          {
            Point3d a = p[i], b = p[(i + 1) % p.Length];
            double da = plane.DistanceTo(a), db = plane.DistanceTo(b);
            if ((da >= 0) != (db >= 0)) hits.Add(a + (b - a) * (da / (da - db)));
          }
        hits = hits.OrderBy(h => new Vector3d(h) * along).ToList();
        for (int i = 0; i + 1 < hits.Count; i += 2)
          if (hits[i].DistanceTo(hits[i + 1]) > tolerance) segments.Add(new LineCurve(hits[i], hits[i + 1]));
      }
      intersectionCurves = segments.ToArray();
      return true;
    }
  }
}
