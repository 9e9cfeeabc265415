// Stand-in of RhinoCommon for Corgi: points, vectors, planes, transforms, lines, boxes.
// Plain vector math, written from Corgi's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
  public partial struct Point3d : IEquatable<Point3d>
  {
    public double X, Y, Z;
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Point3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    public double DistanceTo(Point3d o) => (this - o).Length;
    public double DistanceToSquared(Point3d o) { var v = this - o; return v.X * v.X + v.Y * v.Y + v.Z * v.Z; }
    public void Transform(Transform x) { this = x * this; }
    public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3d operator *(Point3d a, double s) => new Point3d(a.X * s, a.Y * s, a.Z * s);
    public static Point3d operator *(double s, Point3d a) => a * s;
    public static Point3d operator /(Point3d a, double s) => new Point3d(a.X / s, a.Y / s, a.Z / s);
    public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);
    public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    public bool Equals(Point3d o) => this == o;
    public override bool Equals(object o) => o is Point3d p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    public static bool TryParse(string s, out Point3d p)
    {
      p = Unset;
      var parts = (s ?? "").Split(',');
      if (parts.Length < 2 || parts.Length > 3) return false;
      var v = new double[3];
      for (int i = 0; i < parts.Length; i++)
        if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
      p = new Point3d(v[0], v[1], v[2]);
      return true;
    }
  }

  public partial struct Point3f
  {
    public float X, Y, Z;
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
  }

  public partial struct Vector3d : IEquatable<Vector3d>
  {
    public double X, Y, Z;
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Point3d p) : this(p.X, p.Y, p.Z) { }
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    public bool IsZero => X == 0 && Y == 0 && Z == 0;
    public bool IsValid => new Point3d(X, Y, Z).IsValid;
    public bool IsTiny(double tol = 1e-12) => Math.Abs(X) <= tol && Math.Abs(Y) <= tol && Math.Abs(Z) <= tol;
    public bool Unitize()
    {
      double l = Length;
      if (l == 0 || !IsValid) return false;
      X /= l; Y /= l; Z /= l;
      return true;
    }
    public bool Reverse() { X = -X; Y = -Y; Z = -Z; return true; }
    public void Transform(Transform x) { this = x * this; }
    public bool Rotate(double angle, Vector3d axis) { Transform(Geometry.Transform.Rotation(angle, axis, Point3d.Origin)); return true; }
    public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    public static double Multiply(Vector3d a, Vector3d b) => a * b;
    public static double VectorAngle(Vector3d a, Vector3d b)
    {
      double d = a.Length * b.Length;
      return d == 0 ? RhinoMath.UnsetValue : Math.Acos(Math.Max(-1, Math.Min(1, a * b / d)));
    }
    /// <summary>
    /// If either vector is zero, VectorAngle gives RhinoMath.UnsetValue, a large negative number,
    /// which passes the first test, so this stub returns 1 (parallel). RhinoCommon returns 0 when
    /// either vector is zero.
    /// </summary>
    public int IsParallelTo(Vector3d o, double angleTolerance = Math.PI / 180)
    {
      double a = VectorAngle(this, o);
      if (a <= angleTolerance) return 1;
      if (Math.PI - a <= angleTolerance) return -1;
      return 0;
    }
    public bool PerpendicularTo(Vector3d v)
    {
      var p = Math.Abs(v.Z) < 0.9 ? CrossProduct(ZAxis, v) : CrossProduct(XAxis, v);
      if (p.IsZero) return false;
      this = p;
      return true;
    }
    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
    public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
    public static Vector3d operator *(double s, Vector3d a) => a * s;
    public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
    public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
    public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    public bool Equals(Vector3d o) => this == o;
    public override bool Equals(object o) => o is Vector3d v && this == v;
    public override int GetHashCode() => new Point3d(X, Y, Z).GetHashCode();
    public override string ToString() => new Point3d(X, Y, Z).ToString();
  }

  public partial struct Vector3f
  {
    public float X, Y, Z;
    public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
  }

  public partial struct Interval
  {
    public double T0, T1;
    public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
    public double Min => Math.Min(T0, T1);
    public double Max => Math.Max(T0, T1);
    public double Length => T1 - T0;
    public double Mid => (T0 + T1) / 2;
    public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
    public double NormalizedParameterAt(double t) => T1 == T0 ? 0 : (t - T0) / (T1 - T0);
    public bool IncludesParameter(double t) => t >= Min && t <= Max;
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
  }

  public partial struct Plane
  {
    public Point3d Origin;
    public Vector3d XAxis, YAxis, ZAxis;
    public Plane(Point3d origin, Vector3d normal)
    {
      Origin = origin;
      ZAxis = normal; ZAxis.Unitize();
      XAxis = Vector3d.Zero; XAxis.PerpendicularTo(ZAxis); XAxis.Unitize();
      YAxis = Vector3d.CrossProduct(ZAxis, XAxis); YAxis.Unitize();
    }
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
    {
      Origin = origin;
      XAxis = xDirection; XAxis.Unitize();
      ZAxis = Vector3d.CrossProduct(xDirection, yDirection); ZAxis.Unitize();
      YAxis = Vector3d.CrossProduct(ZAxis, XAxis); YAxis.Unitize();
    }
    public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }
    public Plane(Plane other) { this = other; }
    public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
    public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
    public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);
    public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };
    public Vector3d Normal => ZAxis;
    /// <summary>
    /// Checks only the origin and that ZAxis is a valid nonzero vector. RhinoCommon's plane
    /// validity also requires unit, mutually perpendicular axes, so this stub accepts frames that
    /// RhinoCommon rejects.
    /// </summary>
    public bool IsValid => Origin.IsValid && ZAxis.IsValid && !ZAxis.IsZero;
    public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
    public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;
    public double DistanceTo(Point3d p) => (p - Origin) * ZAxis;
    public Point3d ClosestPoint(Point3d p) => p - ZAxis * DistanceTo(p);
    public bool ClosestParameter(Point3d p, out double s, out double t)
    {
      var d = p - Origin;
      s = d * XAxis; t = d * YAxis;
      return true;
    }
    public bool RemapToPlaneSpace(Point3d p, out Point3d local)
    {
      var d = p - Origin;
      local = new Point3d(d * XAxis, d * YAxis, d * ZAxis);
      return true;
    }
    public double[] GetPlaneEquation() => new[] { ZAxis.X, ZAxis.Y, ZAxis.Z, -(ZAxis * new Vector3d(Origin)) };
    public bool Transform(Transform x)
    {
      var o = x * Origin;
      var px = x * (Origin + XAxis);
      var py = x * (Origin + YAxis);
      this = new Plane(o, px - o, py - o);
      return true;
    }
    public bool Rotate(double angle, Vector3d axis) => Transform(Geometry.Transform.Rotation(angle, axis, Origin));
    public bool Flip() { var x = XAxis; XAxis = YAxis; YAxis = x; ZAxis = -ZAxis; return true; }
    public override string ToString() => Origin + ";" + XAxis + ";" + YAxis;
    public static bool TryParse(string s, out Plane plane)
    {
      plane = WorldXY;
      var parts = (s ?? "").Split(';');
      if (parts.Length != 3 || !Point3d.TryParse(parts[0], out var o) || !Point3d.TryParse(parts[1], out var x) || !Point3d.TryParse(parts[2], out var y)) return false;
      plane = new Plane(o, new Vector3d(x), new Vector3d(y));
      return true;
    }
  }

  public partial struct Transform
  {
    public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
    public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };
    public static Transform ZeroTransformation => new Transform();
    public Transform(double diagonal) { this = new Transform { M00 = diagonal, M11 = diagonal, M22 = diagonal, M33 = diagonal }; }
    public bool IsIdentity => this == Identity;
    /// <summary>
    /// Always true in this stub, with no check of the sixteen entries, unlike RhinoCommon, which
    /// reports a matrix holding NaN or unset values as invalid.
    /// </summary>
    public bool IsValid => true;
    public double this[int row, int column]
    {
      get { return GetArray()[row * 4 + column]; }
      set { var a = GetArray(); a[row * 4 + column] = value; this = FromArray(a); }
    }
    double[] GetArray() => new[] { M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33 };
    static Transform FromArray(double[] a) => new Transform
    {
      M00 = a[0], M01 = a[1], M02 = a[2], M03 = a[3], M10 = a[4], M11 = a[5], M12 = a[6], M13 = a[7],
      M20 = a[8], M21 = a[9], M22 = a[10], M23 = a[11], M30 = a[12], M31 = a[13], M32 = a[14], M33 = a[15]
    };
    public static Transform Translation(Vector3d v) { var t = Identity; t.M03 = v.X; t.M13 = v.Y; t.M23 = v.Z; return t; }
    public static Transform Translation(double x, double y, double z) => Translation(new Vector3d(x, y, z));
    public static Transform Scale(Point3d anchor, double s) => Scale(new Plane(anchor, Vector3d.ZAxis), s, s, s);
    public static Transform Scale(Plane plane, double x, double y, double z)
    {
      var t = Identity; t.M00 = x; t.M11 = y; t.M22 = z;
      return PlaneToPlane(Plane.WorldXY, plane) * t * PlaneToPlane(plane, Plane.WorldXY);
    }
    public static Transform Rotation(double angle, Point3d center) => Rotation(angle, Vector3d.ZAxis, center);
    public static Transform Rotation(double angle, Vector3d axis, Point3d center)
    {
      axis.Unitize();
      double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c, x = axis.X, y = axis.Y, z = axis.Z;
      var r = Identity;
      r.M00 = t * x * x + c; r.M01 = t * x * y - s * z; r.M02 = t * x * z + s * y;
      r.M10 = t * x * y + s * z; r.M11 = t * y * y + c; r.M12 = t * y * z - s * x;
      r.M20 = t * x * z - s * y; r.M21 = t * y * z + s * x; r.M22 = t * z * z + c;
      var c0 = new Vector3d(center);
      return Translation(c0) * r * Translation(-c0);
    }
    public static Transform Rotation(Vector3d start, Vector3d end, Point3d center)
    {
      var axis = Vector3d.CrossProduct(start, end);
      double angle = Vector3d.VectorAngle(start, end);
      if (axis.IsTiny()) { if (angle < 1) return Identity; axis = Vector3d.Zero; axis.PerpendicularTo(start); }
      return Rotation(angle, axis, center);
    }
    /// <summary>Maps plane 'from' onto plane 'to'.</summary>
    public static Transform PlaneToPlane(Plane from, Plane to)
    {
      var a = Identity; // world -> from-local
      a.M00 = from.XAxis.X; a.M01 = from.XAxis.Y; a.M02 = from.XAxis.Z;
      a.M10 = from.YAxis.X; a.M11 = from.YAxis.Y; a.M12 = from.YAxis.Z;
      a.M20 = from.ZAxis.X; a.M21 = from.ZAxis.Y; a.M22 = from.ZAxis.Z;
      a = a * Translation(-new Vector3d(from.Origin));
      var b = Identity; // to-local -> world
      b.M00 = to.XAxis.X; b.M10 = to.XAxis.Y; b.M20 = to.XAxis.Z;
      b.M01 = to.YAxis.X; b.M11 = to.YAxis.Y; b.M21 = to.YAxis.Z;
      b.M02 = to.ZAxis.X; b.M12 = to.ZAxis.Y; b.M22 = to.ZAxis.Z;
      b.M03 = to.Origin.X; b.M13 = to.Origin.Y; b.M23 = to.Origin.Z;
      return b * a;
    }
    public static Transform ChangeBasis(Plane from, Plane to) => PlaneToPlane(to, Plane.WorldXY) * PlaneToPlane(Plane.WorldXY, from);
    public static Transform PlanarProjection(Plane plane)
    {
      var n = plane.ZAxis;
      var t = Identity;
      t.M00 -= n.X * n.X; t.M01 -= n.X * n.Y; t.M02 -= n.X * n.Z;
      t.M10 -= n.Y * n.X; t.M11 -= n.Y * n.Y; t.M12 -= n.Y * n.Z;
      t.M20 -= n.Z * n.X; t.M21 -= n.Z * n.Y; t.M22 -= n.Z * n.Z;
      var d = (new Vector3d(plane.Origin) * n) * n;
      t.M03 = d.X; t.M13 = d.Y; t.M23 = d.Z;
      return t;
    }
    public static Transform Multiply(Transform a, Transform b) => a * b;
    public static Transform operator *(Transform a, Transform b)
    {
      var x = a.GetArray(); var y = b.GetArray(); var r = new double[16];
      for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
          for (int k = 0; k < 4; k++) r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
      return FromArray(r);
    }
    public static Point3d operator *(Transform t, Point3d p)
    {
      double w = t.M30 * p.X + t.M31 * p.Y + t.M32 * p.Z + t.M33;
      if (w == 0) w = 1;
      return new Point3d((t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03) / w,
        (t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13) / w, (t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23) / w);
    }
    public static Vector3d operator *(Transform t, Vector3d v) =>
      new Vector3d(t.M00 * v.X + t.M01 * v.Y + t.M02 * v.Z, t.M10 * v.X + t.M11 * v.Y + t.M12 * v.Z, t.M20 * v.X + t.M21 * v.Y + t.M22 * v.Z);
    public static bool operator ==(Transform a, Transform b) => a.GetArray().SequenceEqual(b.GetArray());
    public static bool operator !=(Transform a, Transform b) => !(a == b);
    public override bool Equals(object o) => o is Transform t && t == this;
    public override int GetHashCode() => M03.GetHashCode() ^ M13.GetHashCode();
    public bool TryGetInverse(out Transform inverse)
    {
      // Gauss-Jordan on the 4x4 matrix.
      var a = GetArray(); var inv = Identity.GetArray();
      for (int c = 0; c < 4; c++)
      {
        int p = c;
        for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
        if (Math.Abs(a[p * 4 + c]) < 1e-15) { inverse = Identity; return false; }
        for (int k = 0; k < 4; k++)
        {
          (a[c * 4 + k], a[p * 4 + k]) = (a[p * 4 + k], a[c * 4 + k]);
          (inv[c * 4 + k], inv[p * 4 + k]) = (inv[p * 4 + k], inv[c * 4 + k]);
        }
        double d = a[c * 4 + c];
        for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
        for (int r = 0; r < 4; r++)
        {
          if (r == c) continue;
          double f = a[r * 4 + c];
          for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
        }
      }
      inverse = FromArray(inv);
      return true;
    }
    public override string ToString() => string.Join(",", GetArray().Select(d => d.ToString(CultureInfo.InvariantCulture)));
    internal static bool TryParse(string s, out Transform t)
    {
      t = Identity;
      var parts = (s ?? "").Split(',');
      if (parts.Length != 16) return false;
      t = FromArray(parts.Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray());
      return true;
    }
  }

  public partial struct Line
  {
    public Point3d From, To;
    public Line(Point3d from, Point3d to) { From = from; To = to; }
    public Line(Point3d from, Vector3d span) { From = from; To = from + span; }
    public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
    public Vector3d Direction => To - From;
    public Vector3d UnitTangent { get { var d = Direction; d.Unitize(); return d; } }
    public double Length => From.DistanceTo(To);
    public bool IsValid => From.IsValid && To.IsValid && From != To;
    public Point3d PointAt(double t) => From + (To - From) * t;
    public double ClosestParameter(Point3d p)
    {
      var d = Direction; double l = d * d;
      return l == 0 ? 0 : ((p - From) * d) / l;
    }
    public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
    {
      double t = ClosestParameter(p);
      if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
      return PointAt(t);
    }
    public double DistanceTo(Point3d p, bool limitToFiniteSegment) => p.DistanceTo(ClosestPoint(p, limitToFiniteSegment));
    public bool Transform(Transform x) { From = x * From; To = x * To; return true; }
    public void Flip() { var f = From; From = To; To = f; }
    /// <summary>
    /// Returns a LineCurve here, unlike RhinoCommon, where this method returns a NurbsCurve.
    /// </summary>
    public LineCurve ToNurbsCurve() => new LineCurve(this);
    public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
  }

  public partial struct BoundingBox
  {
    public Point3d Min, Max;
    public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
    public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ) : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }
    public BoundingBox(IEnumerable<Point3d> points)
    {
      this = Empty;
      foreach (var p in points) Union(p);
    }
    public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
    public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
    public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z && Min.IsValid && Max.IsValid;
    public Point3d Center => (Min + Max) / 2;
    public Vector3d Diagonal => Max - Min;
    public double Volume => IsValid ? Diagonal.X * Diagonal.Y * Diagonal.Z : 0;
    public void Union(Point3d p)
    {
      if (!IsValid) { Min = Max = p; return; }
      Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
      Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
    }
    public void Union(BoundingBox b) { if (b.IsValid) { Union(b.Min); Union(b.Max); } }
    public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }
    public Point3d[] GetCorners()
    {
      var c = new Point3d[8];
      c[0] = new Point3d(Min.X, Min.Y, Min.Z); c[1] = new Point3d(Max.X, Min.Y, Min.Z); c[2] = new Point3d(Max.X, Max.Y, Min.Z); c[3] = new Point3d(Min.X, Max.Y, Min.Z);
      c[4] = new Point3d(Min.X, Min.Y, Max.Z); c[5] = new Point3d(Max.X, Min.Y, Max.Z); c[6] = new Point3d(Max.X, Max.Y, Max.Z); c[7] = new Point3d(Min.X, Max.Y, Max.Z);
      return c;
    }
    public Point3d Corner(bool minX, bool minY, bool minZ) => new Point3d(minX ? Min.X : Max.X, minY ? Min.Y : Max.Y, minZ ? Min.Z : Max.Z);
    public bool Contains(Point3d p) => Contains(p, false);
    public bool Contains(Point3d p, bool strict) => strict
      ? p.X > Min.X && p.X < Max.X && p.Y > Min.Y && p.Y < Max.Y && p.Z > Min.Z && p.Z < Max.Z
      : p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
    public bool Transform(Transform x) { this = new BoundingBox(GetCorners().Select(c => x * c)); return true; }
    public Point3d ClosestPoint(Point3d p) => new Point3d(Math.Max(Min.X, Math.Min(Max.X, p.X)), Math.Max(Min.Y, Math.Min(Max.Y, p.Y)), Math.Max(Min.Z, Math.Min(Max.Z, p.Z)));
    public void Inflate(double amount) { var v = new Vector3d(amount, amount, amount); Min -= v; Max += v; }
  }
}

namespace Rhino.Geometry
{
  public partial struct Box
  {
    public Plane Plane;
    public Interval X, Y, Z;
    public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }
    public Box(Plane basePlane, BoundingBox box) : this(basePlane, new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y), new Interval(box.Min.Z, box.Max.Z)) { }
    public Box(BoundingBox box) : this(Plane.WorldXY, box) { }
    public Point3d Center => Plane.PointAt(X.Mid, Y.Mid, Z.Mid);
    public double Volume => Math.Abs(X.Length * Y.Length * Z.Length);
    public bool IsValid => Plane.IsValid && X.Length != 0 && Y.Length != 0 && Z.Length != 0;
    public Point3d[] GetCorners() => new[]
    {
      Plane.PointAt(X.T0, Y.T0, Z.T0), Plane.PointAt(X.T1, Y.T0, Z.T0), Plane.PointAt(X.T1, Y.T1, Z.T0), Plane.PointAt(X.T0, Y.T1, Z.T0),
      Plane.PointAt(X.T0, Y.T0, Z.T1), Plane.PointAt(X.T1, Y.T0, Z.T1), Plane.PointAt(X.T1, Y.T1, Z.T1), Plane.PointAt(X.T0, Y.T1, Z.T1)
    };
    public BoundingBox BoundingBox => new BoundingBox(GetCorners());
  }
}

namespace Rhino.Geometry.Intersect
{
  public static partial class Intersection
  {
    public static bool LinePlane(Line line, Plane plane, out double lineParameter)
    {
      double d = line.Direction * plane.ZAxis;
      lineParameter = RhinoMath.UnsetValue;
      if (Math.Abs(d) < 1e-15) return false;
      lineParameter = ((plane.Origin - line.From) * plane.ZAxis) / d;
      return true;
    }
  }
}
