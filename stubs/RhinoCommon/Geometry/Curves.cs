// Stand-in of RhinoCommon for Corgi: geometry base, points, text dots, block instances and curves.
// Curves are evaluated as what they are; lengths and other measures use their polyline form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public abstract partial class GeometryBase
  {
    public abstract ObjectType ObjectType { get; }
    public abstract bool Transform(Transform xform);
    public abstract BoundingBox GetBoundingBox(bool accurate);
    public BoundingBox GetBoundingBox(Transform xform)
    {
      var g = Duplicate(); g.Transform(xform); return g.GetBoundingBox(true);
    }
    public BoundingBox GetBoundingBox(Plane plane)
    {
      var b = GetBoundingBox(Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));
      return b;
    }
    public BoundingBox GetBoundingBox(Plane plane, out Box worldBox)
    {
      var b = GetBoundingBox(plane);
      worldBox = new Box(plane, b);
      return b;
    }
    public GeometryBase Duplicate() => DuplicateGeometry().WithUserStrings(this);
    protected virtual GeometryBase DuplicateGeometry() => (GeometryBase)MemberwiseClone();
    public bool Translate(Vector3d v) => Transform(Geometry.Transform.Translation(v));
    public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
    public bool Rotate(double angle, Vector3d axis, Point3d center) => Transform(Geometry.Transform.Rotation(angle, axis, center));
    public bool Scale(double s) => Transform(Geometry.Transform.Scale(Point3d.Origin, s));
    /// <summary>
    /// Always true in this stub, while RhinoCommon checks the geometry and gives false for invalid
    /// objects.
    /// </summary>
    public virtual bool IsValid => true;
    /// <summary>
    /// Always false in this stub, while in RhinoCommon geometry owned by a document object reports
    /// true.
    /// </summary>
    public bool IsDocumentControlled => false;
    /// <summary>The geometry in the stand-in document's text form: a keyword and its arguments.</summary>
    internal abstract string ToText();
    internal static string P(Point3d p) => p.ToString();
    internal static string D(double d) => d.ToString("R", CultureInfo.InvariantCulture);
    /// <summary>
    /// Empty in this stub, while in RhinoCommon it frees the native object behind the geometry.
    /// </summary>
    public void Dispose() { }
  }

  public partial class Point : GeometryBase
  {
    public Point(Point3d location) { Location = location; }
    public Point3d Location { get; set; }
    public override ObjectType ObjectType => ObjectType.Point;
    public override bool Transform(Transform xform) { Location = xform * Location; return true; }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
    internal override string ToText() => "point " + P(Location);
    [TextForm("point")] static GeometryBase Read(TextLine l) => new Point(l.Point(0));
  }

  public partial class TextDot : GeometryBase
  {
    public TextDot(string text, Point3d location) { Text = text; Point = location; }
    public string Text { get; set; }
    public Point3d Point { get; set; }
    public int FontHeight { get; set; } = 14;
    public string FontFace { get; set; } = "Arial";
    public override ObjectType ObjectType => ObjectType.TextDot;
    public override bool Transform(Transform xform) { Point = xform * Point; return true; }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
    internal override string ToText() => "dot " + TextLine.Quote(Text) + " " + P(Point) + " height=" + FontHeight;
    [TextForm("dot")] static GeometryBase Read(TextLine l) => new TextDot(l.Arg(0), l.Point(1)) { FontHeight = l.Int("height", 14) };
  }

  /// <summary>An annotation text: its words on a plane.</summary>
  public partial class TextEntity : GeometryBase
  {
    public string PlainText { get; set; } = "";
    public Plane Plane { get; set; } = Plane.WorldXY;
    public override ObjectType ObjectType => ObjectType.Annotation;
    public override bool Transform(Transform xform) { var p = Plane; p.Transform(xform); Plane = p; return true; }
    /// <summary>
    /// Only the plane origin in this stub, while RhinoCommon's box spans the extents of the text.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Plane.Origin, Plane.Origin);
    internal override string ToText() => "text " + TextLine.Quote(PlainText) + " " + P(Plane.Origin);
    [TextForm("text")] static GeometryBase Read(TextLine l) => new TextEntity { PlainText = l.Arg(0), Plane = new Plane(l.Point(1), Vector3d.ZAxis) };
  }

  public partial class InstanceReferenceGeometry : GeometryBase
  {
    public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform) { ParentIdefId = instanceDefinitionId; Xform = transform; }
    public Guid ParentIdefId { get; }
    public Transform Xform { get; private set; }
    public override ObjectType ObjectType => ObjectType.InstanceReference;
    public override bool Transform(Transform xform) { Xform = xform * Xform; return true; }
    public override BoundingBox GetBoundingBox(bool accurate)
    {
      var idef = RhinoDoc.FindInstanceDefinition(ParentIdefId);
      var b = BoundingBox.Empty;
      if (idef != null) foreach (var o in idef.GetObjects()) b.Union(o.DocGeometry.GetBoundingBox(Xform));
      return b;
    }
    internal override string ToText()
    {
      var idef = RhinoDoc.FindInstanceDefinition(ParentIdefId);
      return "instance " + TextLine.Quote(idef?.Name ?? ParentIdefId.ToString()) + " xform=" + Xform;
    }
  }

  /// <summary>A curve: evaluated by its own kind; measured on its polyline form.</summary>
  public abstract partial class Curve : GeometryBase
  {
    public override ObjectType ObjectType => ObjectType.Curve;
    public virtual Interval Domain { get; set; } = new Interval(0, 1);
    public abstract Point3d PointAt(double t);
    /// <summary>Points of the polyline form (exact for lines and polylines).</summary>
    internal abstract Point3d[] PolylinePoints();
    public Point3d PointAtStart => PointAt(Domain.T0);
    public Point3d PointAtEnd => PointAt(Domain.T1);
    public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) < 1e-9;
    /// <summary>
    /// Summed over the polyline form, so arcs and higher-degree NURBS curves come out slightly
    /// shorter than RhinoCommon's exact length.
    /// </summary>
    public double GetLength()
    {
      var p = PolylinePoints(); double l = 0;
      for (int i = 1; i < p.Length; i++) l += p[i - 1].DistanceTo(p[i]);
      return l;
    }
    public virtual bool IsArc() => false;
    /// <summary>
    /// The tolerance is ignored and only ArcCurve answers true in this stub, while RhinoCommon also
    /// recognizes other curves, such as NURBS curves, that match an arc within tolerance.
    /// </summary>
    public bool IsArc(double tolerance) => IsArc();
    public virtual bool IsLinear() => IsLinear(1e-9);
    public virtual bool IsLinear(double tolerance)
    {
      var p = PolylinePoints(); var l = new Line(p[0], p[p.Length - 1]);
      return l.Length > 0 && p.All(q => l.DistanceTo(q, false) <= tolerance);
    }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(PolylinePoints());
    /// <summary>
    /// A finite difference across a small step in this stub, where RhinoCommon gives the exact
    /// derivative direction.
    /// </summary>
    public virtual Vector3d TangentAt(double t)
    {
      double h = Domain.Length * 1e-6;
      double a = Math.Max(Domain.Min, t - h), b = Math.Min(Domain.Max, t + h);
      var v = PointAt(b) - PointAt(a); v.Unitize(); return v;
    }
    public Vector3d TangentAtStart => TangentAt(Domain.T0);
    public Vector3d TangentAtEnd => TangentAt(Domain.T1);
    public new Curve Duplicate() => (Curve)base.Duplicate();
    public Curve DuplicateCurve() => Duplicate();
  }

  public partial class LineCurve : Curve
  {
    public LineCurve(Line line) { Line = line; }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
    public Line Line { get; set; }
    public override Point3d PointAt(double t) => Line.PointAt(Domain.NormalizedParameterAt(t));
    internal override Point3d[] PolylinePoints() => new[] { Line.From, Line.To };
    public override bool Transform(Transform xform) { var l = Line; l.Transform(xform); Line = l; return true; }
    internal override string ToText() => "line " + P(Line.From) + " " + P(Line.To);
    [TextForm("line")] static GeometryBase Read(TextLine l) => new LineCurve(l.Point(0), l.Point(1));
  }

  public partial class Polyline : List<Point3d>
  {
    public Polyline() { }
    public Polyline(IEnumerable<Point3d> points) : base(points) { }
    public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) < 1e-9;
    public double Length { get { double l = 0; for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]); return l; } }
    public int SegmentCount => Math.Max(0, Count - 1);
    public Line SegmentAt(int i) => new Line(this[i], this[i + 1]);
    public Line[] GetSegments() => Enumerable.Range(0, SegmentCount).Select(SegmentAt).ToArray();
    public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    /// <summary>
    /// Returns a PolylineCurve in this stub, while RhinoCommon returns a NurbsCurve.
    /// </summary>
    public PolylineCurve ToNurbsCurve() => ToPolylineCurve();
    public Point3d PointAt(double t)
    {
      if (Count == 0) return Point3d.Unset;
      int i = (int)Math.Floor(t);
      if (i < 0) i = 0;
      if (i >= Count - 1) return this[Count - 1];
      return new Line(this[i], this[i + 1]).PointAt(t - i);
    }
    public void Transform(Transform x) { for (int i = 0; i < Count; i++) this[i] = x * this[i]; }
    public Point3d CenterPoint() => Count == 0 ? Point3d.Unset : new Point3d(this.Average(p => p.X), this.Average(p => p.Y), this.Average(p => p.Z));
  }

  public partial class PolylineCurve : Curve
  {
    public PolylineCurve(IEnumerable<Point3d> points)
    {
      Points = new Polyline(points);
      Domain = new Interval(0, Math.Max(1, Points.Count - 1));
    }
    internal Polyline Points { get; }
    public int PointCount => Points.Count;
    public Point3d Point(int i) => Points[i];
    public override Point3d PointAt(double t) => Points.PointAt((Points.Count - 1) * Domain.NormalizedParameterAt(t));
    internal override Point3d[] PolylinePoints() => Points.ToArray();
    public override bool Transform(Transform xform) { Points.Transform(xform); return true; }
    protected override GeometryBase DuplicateGeometry() => new PolylineCurve(Points) { Domain = Domain };
    public bool TryGetPolyline(out Polyline polyline) { polyline = new Polyline(Points); return true; }
    public Polyline ToPolyline() => new Polyline(Points);
    internal override string ToText() => "polyline " + string.Join(" ", Points.Select(P));
    [TextForm("polyline")] static GeometryBase Read(TextLine l) => new PolylineCurve(l.Points(0));
  }

  public partial struct Arc
  {
    public Plane Plane;
    public double Radius;
    public Interval AngleDomain;
    public Arc(Plane plane, double radius, double angleRadians) { Plane = plane; Radius = radius; AngleDomain = new Interval(0, angleRadians); }
    public Arc(Point3d start, Point3d mid, Point3d end)
    {
      // circle through three points
      var a = mid - start; var b = end - start;
      var n = Vector3d.CrossProduct(a, b);
      double d = 2 * (n * n);
      var c = start + (Vector3d.CrossProduct(n, a) * (b * b) + Vector3d.CrossProduct(b, n) * (a * a)) / d;
      Radius = c.DistanceTo(start);
      Plane = new Plane(c, start - c, mid - c);
      Plane.ClosestParameter(end, out double ex, out double ey);
      double ae = Math.Atan2(ey, ex); if (ae < 0) ae += 2 * Math.PI;
      AngleDomain = new Interval(0, ae);
    }
    public Point3d Center => Plane.Origin;
    public double Angle => AngleDomain.Length;
    public double Length => Radius * Math.Abs(Angle);
    public Point3d StartPoint => PointAt(AngleDomain.T0);
    public Point3d EndPoint => PointAt(AngleDomain.T1);
    public Point3d MidPoint => PointAt(AngleDomain.Mid);
    public bool IsCircle => Math.Abs(Math.Abs(Angle) - 2 * Math.PI) < 1e-9;
    public Point3d PointAt(double angle) => Plane.PointAt(Radius * Math.Cos(angle), Radius * Math.Sin(angle));
    public bool IsValid => Radius > 0 && Angle != 0;
    public NurbsCurve ToNurbsCurve() => NurbsCurve.CreateFromArc(this);
  }

  public partial class ArcCurve : Curve
  {
    public ArcCurve(Arc arc) { Arc = arc; Domain = arc.AngleDomain; }
    public ArcCurve(Circle circle) : this(new Arc(circle.Plane, circle.Radius, 2 * Math.PI)) { }
    public Arc Arc { get; private set; }
    public double Radius => Arc.Radius;
    public bool IsCompleteCircle => Arc.IsCircle;
    public override bool IsArc() => true;
    public override Point3d PointAt(double t) => Arc.PointAt(Arc.AngleDomain.ParameterAt(Domain.NormalizedParameterAt(t)));
    internal override Point3d[] PolylinePoints()
    {
      int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(Arc.Angle) / (Math.PI / 90)));
      return Enumerable.Range(0, n + 1).Select(i => PointAt(Domain.ParameterAt(i / (double)n))).ToArray();
    }
    public override bool Transform(Transform xform)
    {
      var a = Arc; var p = a.Plane; p.Transform(xform);
      var scaled = xform * (Arc.Plane.Origin + Arc.Plane.XAxis * Arc.Radius);
      a.Radius = p.Origin.DistanceTo(scaled); a.Plane = p; Arc = a;
      return true;
    }
    internal override string ToText() => "arc " + Arc.Plane + " " + D(Arc.Radius) + " " + D(Arc.AngleDomain.T0) + " " + D(Arc.AngleDomain.T1);
    [TextForm("arc")]
    static GeometryBase Read(TextLine l)
    {
      Plane.TryParse(l.Arg(0), out var plane);
      var arc = new Arc(plane, l.Double(1), 0) { AngleDomain = new Interval(l.Double(2), l.Double(3)) };
      return new ArcCurve(arc);
    }
  }

  public partial struct Circle
  {
    public Plane Plane;
    public double Radius;
    public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
    public Point3d Center => Plane.Origin;
    public NurbsCurve ToNurbsCurve() => NurbsCurve.CreateFromArc(new Arc(Plane, Radius, 2 * Math.PI));
  }

  /// <summary>A NURBS curve evaluated from its control points, weights and knots (de Boor).</summary>
  public partial class NurbsCurve : Curve
  {
    public NurbsCurve(int degree, IEnumerable<Point3d> controlPoints, IEnumerable<double> weights = null, IEnumerable<double> knots = null)
    {
      Degree = degree;
      CvPoints = controlPoints.ToList();
      Weights = (weights ?? CvPoints.Select(_ => 1.0)).ToList();
      int n = CvPoints.Count;
      Knots = knots != null ? knots.ToList()
        : Enumerable.Range(0, n + degree - 1).Select(i => (double)Math.Max(0, Math.Min(n - degree, i - degree + 1))).ToList();
      Domain = new Interval(Knots[degree - 1], Knots[n - 1]);
    }
    internal List<Point3d> CvPoints;
    internal List<double> Weights;
    internal List<double> Knots;
    public int Degree { get; private set; }
    public int Order => Degree + 1;
    /// <summary>
    /// The periodic argument is ignored in this stub, while in RhinoCommon true builds a closed
    /// periodic curve.
    /// </summary>
    public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points) => new NurbsCurve(degree, points);
    /// <summary>
    /// A degree-1 curve through the arc's polyline points in this stub, where RhinoCommon builds an
    /// exact rational curve of degree 2, so circles and arcs converted here are only approximate.
    /// </summary>
    internal static NurbsCurve CreateFromArc(Arc arc)
    {
      var c = new ArcCurve(arc);
      return new NurbsCurve(1, c.PolylinePoints());
    }
    public override Point3d PointAt(double t)
    {
      // de Boor with Rhino's knot vector convention (no end knots): full vector = k0, knots, kn.
      var U = new List<double> { Knots[0] }; U.AddRange(Knots); U.Add(Knots[Knots.Count - 1]);
      int p = Degree, n = CvPoints.Count;
      t = Math.Max(Domain.Min, Math.Min(Domain.Max, t));
      int k = p;
      while (k < n - 1 && t >= U[k + 1]) k++;
      var d = new double[p + 1, 4];
      for (int j = 0; j <= p; j++)
      {
        var cv = CvPoints[j + k - p]; double w = Weights[j + k - p];
        d[j, 0] = cv.X * w; d[j, 1] = cv.Y * w; d[j, 2] = cv.Z * w; d[j, 3] = w;
      }
      for (int r = 1; r <= p; r++)
        for (int j = p; j >= r; j--)
        {
          double den = U[j + 1 + k - r] - U[j + k - p];
          double a = den == 0 ? 0 : (t - U[j + k - p]) / den;
          for (int c = 0; c < 4; c++) d[j, c] = (1 - a) * d[j - 1, c] + a * d[j, c];
        }
      return new Point3d(d[p, 0] / d[p, 3], d[p, 1] / d[p, 3], d[p, 2] / d[p, 3]);
    }
    internal override Point3d[] PolylinePoints()
    {
      if (Degree == 1) return CvPoints.ToArray();
      int n = Math.Max(16, CvPoints.Count * 8);
      return Enumerable.Range(0, n + 1).Select(i => PointAt(Domain.ParameterAt(i / (double)n))).ToArray();
    }
    public override bool Transform(Transform xform) { for (int i = 0; i < CvPoints.Count; i++) CvPoints[i] = xform * CvPoints[i]; return true; }
    protected override GeometryBase DuplicateGeometry() => new NurbsCurve(Degree, CvPoints, Weights, Knots) { Domain = Domain };
    internal override string ToText() => "nurbs " + Degree + " " + string.Join(" ", CvPoints.Select(P)) + " knots=" + string.Join(",", Knots.Select(D)) + " weights=" + string.Join(",", Weights.Select(D));
    [TextForm("nurbs")]
    static GeometryBase Read(TextLine l)
    {
      var pts = l.Points(1);
      var knots = l.Has("knots") ? l.Get("knots").Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)) : null;
      var weights = l.Has("weights") ? l.Get("weights").Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)) : null;
      return new NurbsCurve(l.Int(0), pts, weights, knots);
    }
  }
}
