// Stand-in of RhinoCommon for Corgi: curve operations on the polyline form (lengths
// between parameters, divisions, frames, offsets, corner fillets, end points, joins) and NURBS
// Greville points, interpolation, degree elevation and end conditions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public enum CurveKnotStyle { Uniform = 0, Chord = 1, ChordSquareRoot = 2, UniformPeriodic = 3, ChordPeriodic = 4, ChordSquareRootPeriodic = 5 }
  public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }

  public partial struct Point3d { public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { } }

  public partial class Polyline
  {
    public Polyline(int initialCapacity) : base(initialCapacity) { }
    public Polyline Duplicate() => new Polyline(this);
  }

  public partial class ArcCurve { internal void SetArc(Arc arc) { Arc = arc; Domain = arc.AngleDomain; } }

  public abstract partial class Curve
  {
    /// <summary>The parameters of the polyline form's points.</summary>
    double[] PolylineParameters(int count) => this is NurbsCurve n && n.Degree == 1 ? n.Knots.Take(count).ToArray()
      : Enumerable.Range(0, count).Select(i => Domain.ParameterAt(count == 1 ? 0 : i / (double)(count - 1))).ToArray();
    /// <summary>Index i of the last a[i] &lt;= x, at most a.Length - 2 (a ascending).</summary>
    static int Seg(double[] a, double x) { int i = 0; while (i + 2 < a.Length && a[i + 1] <= x) i++; return i; }
    static double Lerp(double[] from, double[] to, double x)
    {
      int i = Seg(from, x); double d = from[i + 1] - from[i];
      return to[i] + (to[i + 1] - to[i]) * (d == 0 ? 0 : (x - from[i]) / d);
    }
    /// <summary>Parameters and lengths from the start of the polyline form's points.</summary>
    void Measure(out double[] t, out double[] s)
    {
      var p = PolylinePoints(); t = PolylineParameters(p.Length); s = new double[p.Length];
      for (int i = 1; i < p.Length; i++) s[i] = s[i - 1] + p[i - 1].DistanceTo(p[i]);
    }
    double LengthAt(double t) { Measure(out var ts, out var s); return Lerp(ts, s, t); }
    double ParameterAtLength(double length) { Measure(out var t, out var s); return Lerp(s, t, length); }

    /// <summary>
    /// Lengths are those of the polyline form, so on a curved curve they come out shorter than
    /// RhinoCommon's, which measures the curve itself.
    /// </summary>
    public double GetLength(Interval subdomain) => Math.Abs(LengthAt(subdomain.T1) - LengthAt(subdomain.T0));
    public Point3d PointAtNormalizedLength(double length) => PointAt(ParameterAtLength(length * GetLength()));
    /// <summary>Parameters (and points) every segmentLength along the curve, from its start when includeEnds; null when the curve is shorter than one segment.</summary>
    public double[] DivideByLength(double segmentLength, bool includeEnds, out Point3d[] points)
    {
      points = null;
      double total = GetLength();
      if (segmentLength <= 0 || segmentLength > total) return null;
      var t = new List<double>();
      for (int k = includeEnds ? 0 : 1; k * segmentLength <= total + 1e-9; k++) t.Add(ParameterAtLength(Math.Min(total, k * segmentLength)));
      points = t.Select(PointAt).ToArray();
      return t.ToArray();
    }

    /// <summary>Tangent, curvature direction (or a perpendicular where straight) and binormal.</summary>
    public bool FrameAt(double t, out Plane plane)
    {
      var x = TangentAt(t); double h = Domain.Length * 1e-4;
      var k = TangentAt(Math.Min(Domain.Max, t + h)) - TangentAt(Math.Max(Domain.Min, t - h));
      k -= x * (k * x);
      if (k.Length < 1e-9) k.PerpendicularTo(x);
      plane = new Plane(PointAt(t), x, k);
      return true;
    }
    public bool PerpendicularFrameAt(double t, out Plane plane) { plane = new Plane(PointAt(t), TangentAt(t)); return true; }

    /// <summary>Null for a curve of fewer than two points, as in Rhino.</summary>
    public NurbsCurve ToNurbsCurve()
    {
      if (this is NurbsCurve n) return (NurbsCurve)n.Duplicate();
      var points = PolylinePoints();
      return points.Length < 2 ? null : new NurbsCurve(1, points);
    }

    /// <summary>A curve through the points: a NURBS curve whose Greville points they are.</summary>
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => CreateInterpolatedCurve(points, degree, CurveKnotStyle.Uniform);
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
    {
      var p = points.ToList();
      if (p.Count < 2) return null;
      // The knot style is ignored. RhinoCommon uses it to space the parameters at the given
      // points.
      var c = new NurbsCurve(Math.Min(degree, p.Count - 1), p);
      return c.SetGrevillePoints(p) ? c : null;
    }

    public bool SetStartPoint(Point3d point) => SetEnd(false, point);
    public bool SetEndPoint(Point3d point) => SetEnd(true, point);
    bool SetEnd(bool end, Point3d q)
    {
      switch (this)
      {
        case LineCurve l: l.Line = end ? new Line(l.Line.From, q) : new Line(q, l.Line.To); return true;
        case PolylineCurve pl: pl.Points[end ? pl.Points.Count - 1 : 0] = q; return true;
        case NurbsCurve n: n.CvPoints[end ? n.CvPoints.Count - 1 : 0] = q; return true;
        case ArcCurve a when !a.IsCompleteCircle: a.SetArc(end ? new Arc(a.Arc.StartPoint, a.Arc.MidPoint, q) : new Arc(q, a.Arc.MidPoint, a.Arc.EndPoint)); return true;
        default: return false;
      }
    }

    /// <summary>Curves whose ends meet, chained into polylines; a curve that meets none comes back as it is.</summary>
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
    {
      Func<Point3d, Point3d, bool> same = (a, b) => a.DistanceTo(b) < 1e-9;
      var left = inputCurves.Where(c => c != null).ToList();
      var result = new List<Curve>();
      while (left.Count > 0)
      {
        var first = left[0]; left.RemoveAt(0);
        var pts = first.PolylinePoints().ToList();
        bool joined = false, grew = true;
        while (grew && !(pts.Count > 2 && same(pts[0], pts[pts.Count - 1])))
        {
          grew = false;
          foreach (var c in left)
          {
            var q = c.PolylinePoints();
            if (same(pts[pts.Count - 1], q[0])) pts.AddRange(q.Skip(1));
            else if (same(pts[pts.Count - 1], q[q.Length - 1])) pts.AddRange(q.Reverse().Skip(1));
            else if (same(pts[0], q[q.Length - 1])) pts.InsertRange(0, q.Take(q.Length - 1));
            else if (same(pts[0], q[0])) pts.InsertRange(0, q.Reverse().Take(q.Length - 1));
            else continue;
            left.Remove(c); grew = joined = true;
            break;
          }
        }
        result.Add(joined ? new PolylineCurve(pts) : first.Duplicate());
      }
      return result.ToArray();
    }

    public bool Reverse()
    {
      switch (this)
      {
        case LineCurve l: var line = l.Line; line.Flip(); l.Line = line; return true;
        case PolylineCurve pl: pl.Points.Reverse(); return true;
        case NurbsCurve n:
          n.CvPoints.Reverse(); n.Weights.Reverse();
          n.Knots = n.Knots.Select(k => -k).Reverse().ToList(); n.Domain = new Interval(-n.Domain.T1, -n.Domain.T0);
          return true;
        // Arcs and other curve types are left as they are and give false. RhinoCommon reverses any
        // curve.
        default: return false;
      }
    }


    /// <summary>The polyline form offset in the plane, to the right of its direction for a positive distance, with mitred (sharp) corners.</summary>
    public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
    {
      // The corner style and tolerance are ignored, so corners are always mitred. RhinoCommon
      // rounds, smooths or chamfers them as asked.
      var p = PolylinePoints().ToList();
      bool closed = IsClosed && p.Count > 3;
      if (closed) p.RemoveAt(p.Count - 1);
      int m = p.Count;
      var n = plane.ZAxis;
      Func<int, Vector3d> side = i => { var d = p[(i + 1) % m] - p[i]; d -= n * (d * n); var s = Vector3d.CrossProduct(d, n); s.Unitize(); return s; };
      var r = new List<Point3d>();
      for (int i = 0; i < m; i++)
      {
        var a = i == 0 && !closed ? side(0) : side((i - 1 + m) % m);
        var b = i == m - 1 && !closed ? side(m - 2) : side(i);
        r.Add(p[i] + (a + b) * (distance / (1 + a * b)));
      }
      if (closed) r.Add(r[0]);
      return new Curve[] { new PolylineCurve(r) };
    }

    /// <summary>The polyline form with each corner rounded by an arc of the radius, where the arc fits in half of both segments.</summary>
    public static Curve CreateFilletCornersCurve(Curve curve, double radius, double tolerance, double angleTolerance)
    {
      var p = curve.PolylinePoints();
      var r = new List<Point3d> { p[0] };
      for (int i = 1; i + 1 < p.Length; i++)
      {
        Vector3d a = p[i] - p[i - 1], b = p[i + 1] - p[i];
        double la = a.Length, lb = b.Length;
        a.Unitize(); b.Unitize();
        double turn = Vector3d.VectorAngle(a, b), d = radius * Math.Tan(turn / 2);
        if (radius <= 0 || turn <= angleTolerance || turn > Math.PI - 1e-9 || d > la / 2 || d > lb / 2) { r.Add(p[i]); continue; }
        var bisector = b - a; bisector.Unitize();
        var mid = p[i] + bisector * (radius / Math.Cos(turn / 2) - radius);
        r.AddRange(new ArcCurve(new Arc(p[i] - a * d, mid, p[i] + b * d)).PolylinePoints());
      }
      r.Add(p[p.Length - 1]);
      return new PolylineCurve(r);
    }
  }

  public partial class NurbsCurve
  {
    public enum NurbsCurveEndConditionType { None = 0, Position = 1, Tangency = 2, Curvature = 3 }
    public Collections.NurbsCurvePointList Points => new Collections.NurbsCurvePointList(this);
    /// <summary>The average of the degree knots from the index (Rhino's knot vector has no end knots).</summary>
    public double GrevilleParameter(int index) => Knots.Skip(index).Take(Degree).Average();
    public List<Point3d> GrevillePoints() => Enumerable.Range(0, CvPoints.Count).Select(i => PointAt(GrevilleParameter(i))).ToList();

    /// <summary>Moves the control points so that the curve passes through the points at its Greville parameters.</summary>
    public bool SetGrevillePoints(IEnumerable<Point3d> points)
    {
      var q = points.ToList();
      int n = CvPoints.Count;
      if (q.Count != n) return false;
      var old = CvPoints;
      var a = new double[n, n + 3];
      for (int j = 0; j < n; j++)
      {
        CvPoints = Enumerable.Range(0, n).Select(k => new Point3d(k == j ? 1 : 0, 0, 0)).ToList();
        for (int i = 0; i < n; i++) a[i, j] = PointAt(GrevilleParameter(i)).X;
      }
      for (int i = 0; i < n; i++) { a[i, n] = q[i].X; a[i, n + 1] = q[i].Y; a[i, n + 2] = q[i].Z; }
      for (int c = 0; c < n; c++)
      {
        int p = c;
        for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
        if (Math.Abs(a[p, c]) < 1e-12) { CvPoints = old; return false; }
        for (int k = 0; k < n + 3; k++) { var x = a[c, k]; a[c, k] = a[p, k]; a[p, k] = x; }
        for (int r = 0; r < n; r++)
          if (r != c) { double f = a[r, c] / a[c, c]; for (int k = c; k < n + 3; k++) a[r, k] -= f * a[c, k]; }
      }
      CvPoints = Enumerable.Range(0, n).Select(i => new Point3d(a[i, n], a[i, n + 1], a[i, n + 2]) / a[i, i]).ToList();
      return true;
    }

    /// <summary>Sets the end point; for tangency also the next control point, along the tangent at its old distance.</summary>
    public bool SetEndCondition(bool bSetEnd, NurbsCurveEndConditionType continuity, Point3d point, Vector3d tangent)
    {
      int n = CvPoints.Count, e = bSetEnd ? n - 1 : 0, s = bSetEnd ? n - 2 : 1;
      if (n < 2) return false;
      double d = CvPoints[s].DistanceTo(CvPoints[e]);
      CvPoints[e] = point;
      if (continuity >= NurbsCurveEndConditionType.Tangency && n > 2) { tangent.Unitize(); CvPoints[s] = point + tangent * (bSetEnd ? -d : d); }
      return true;
    }

    /// <summary>The same curve in the higher degree: every knot's multiplicity raised, control points fitted through its Greville points.</summary>
    public bool IncreaseDegree(int desiredDegree)
    {
      if (desiredDegree <= Degree) return desiredDegree == Degree;
      int up = desiredDegree - Degree;
      var knots = Knots.SelectMany((k, i) => i > 0 && Knots[i - 1] == k ? new[] { k } : Enumerable.Repeat(k, up + 1)).ToList();
      var c = new NurbsCurve(desiredDegree, Enumerable.Repeat(Point3d.Origin, knots.Count - desiredDegree + 1), null, knots);
      if (!c.SetGrevillePoints(Enumerable.Range(0, c.CvPoints.Count).Select(i => PointAt(c.GrevilleParameter(i))))) return false;
      Degree = desiredDegree; Knots = c.Knots; CvPoints = c.CvPoints; Weights = c.Weights;
      return true;
    }
  }
}

namespace Rhino.Geometry.Collections
{
  public partial class NurbsCurvePointList
  {
    readonly NurbsCurve curve;
    internal NurbsCurvePointList(NurbsCurve curve) { this.curve = curve; }
    public int Count => curve.CvPoints.Count;
  }
}
