// Stand-in of RhinoCommon for Corgi: view capture by a plain renderer (the visible objects'
// wireframes from the viewport's camera, cut by its clipping planes, on a white bitmap; a layout
// is its page with each detail drawn at its scale) and FilePdf, a plain PDF of such pages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public partial class ViewCaptureSettings
  {
    public enum ColorMode { PrintColor = 0, DisplayColor = 1, BlackWhite = 2 }
    public ViewCaptureSettings(RhinoView sourceView, double dpi) { View = sourceView; Dpi = dpi; }
    internal RhinoView View;
    internal double Dpi;
    public ColorMode OutputColor { get; set; } = ColorMode.DisplayColor;
    /// <summary>
    /// DrawBackground, DrawBackgroundBitmap, DrawAxis and RasterMode are stored but not read by
    /// this stub's renderer, which always clears to white and draws no axes; Rhino's capture honors
    /// them.
    /// </summary>
    public bool DrawBackground { get; set; } = true;
    public bool DrawBackgroundBitmap { get; set; } = true;
    public bool DrawClippingPlanes { get; set; }
    public bool DrawAxis { get; set; }
    public bool RasterMode { get; set; } = true;
    public string FooterText { get; set; }
  }

  public partial class ViewCapture
  {
    public static Bitmap CaptureToBitmap(ViewCaptureSettings settings) => Renderer.Draw(settings);
  }

  public partial class RhinoView
  {
    /// <summary>
    /// Draws wireframes whatever the viewport's display mode, unlike Rhino, which captures the view
    /// as it is shown.
    /// </summary>
    public Bitmap CaptureToBitmap() => Renderer.Draw(new ViewCaptureSettings(this, 72));
  }

  internal static class Renderer
  {
    /// <summary>A layout's page at the settings' dpi, or a model view at its viewport's size.</summary>
    internal static Bitmap Draw(ViewCaptureSettings s)
    {
      var page = s.View as RhinoPageView;
      double px = page == null ? 0 : RhinoMath.UnitScale(s.View.Document.PageUnitSystem, UnitSystem.Inches) * s.Dpi;
      var size = page == null ? s.View.MainViewport.Bounds.Size : new Size(Math.Max(1, (int)Math.Round(page.PageWidth * px)), Math.Max(1, (int)Math.Round(page.PageHeight * px)));
      var bmp = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
      using (var g = Graphics.FromImage(bmp))
      {
        g.Clear(Color.White);
        float pen = (float)Math.Max(1, s.Dpi / 100);
        if (page == null) DrawModel(g, s.View.MainViewport, new RectangleF(0, 0, size.Width, size.Height), s, pen);
        else foreach (var d in page.Details)
          {
            var b = d.DetailGeometry.Box;
            DrawModel(g, d.Viewport, RectangleF.FromLTRB((float)(b.Min.X * px), (float)(size.Height - b.Max.Y * px), (float)(b.Max.X * px), (float)(size.Height - b.Min.Y * px)), s, pen);
          }
        if (!string.IsNullOrEmpty(s.FooterText))
          using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8, size.Height / 60f), GraphicsUnit.Pixel))
            g.DrawString(s.FooterText, font, Brushes.Black, 4, size.Height - font.Height - 4);
      }
      return bmp;
    }

    static void DrawModel(Graphics g, RhinoViewport vp, RectangleF rect, ViewCaptureSettings s, float penWidth)
    {
      var doc = s.View.Document;
      vp.Frame(out var loc, out var r, out var u, out var d);
      var cuts = doc.Objects.FindClippingPlanesForViewport(vp).Select(c => c.Surface.Plane).ToList();
      if (!vp.Parallel) cuts.Add(new Plane(loc + d * 1e-3, d));
      double k = vp.Parallel ? rect.Width / vp.Width : rect.Width / 2 * vp.Lens / 18;
      PointF Project(Point3d p)
      {
        var v = p - loc; double z = vp.Parallel ? 1 : v * d;
        return new PointF((float)(rect.X + rect.Width / 2 + k * (v * r) / z), (float)(rect.Y + rect.Height / 2 - k * (v * u) / z));
      }
      g.SetClip(rect);
      foreach (var o in doc.Objects.Where(o => o.IsVisible && !(doc.Layers[o.DocAttributes.LayerIndex]?.HiddenIn?.Contains(vp.Id) ?? false)
        && (s.DrawClippingPlanes || !(o is ClippingPlaneObject))))
        using (var pen = new Pen(ColorOf(doc, o, s.OutputColor), penWidth))
          foreach (var w in Wires(o.DocGeometry))
          {
            if (w.Length == 1 && cuts.All(c => c.DistanceTo(w[0]) >= 0)) { var q = Project(w[0]); g.FillRectangle(pen.Brush, q.X - penWidth, q.Y - penWidth, 2 * penWidth, 2 * penWidth); }
            for (int i = 1; i < w.Length; i++)
            {
              Point3d a = w[i - 1], b = w[i];
              if (cuts.All(c => Cut(c, ref a, ref b))) g.DrawLine(pen, Project(a), Project(b));
            }
          }
      g.ResetClip();
    }

    /// <summary>Keeps the part of the segment on the side the plane's normal points to.</summary>
    static bool Cut(Plane c, ref Point3d a, ref Point3d b)
    {
      double da = c.DistanceTo(a), db = c.DistanceTo(b);
      if (da < 0 && db < 0) return false;
      var x = a + (b - a) * (da / (da - db));
      if (da < 0) a = x; else if (db < 0) b = x;
      return true;
    }

    static Color ColorOf(RhinoDoc doc, RhinoObject o, ViewCaptureSettings.ColorMode mode)
    {
      var layer = doc.Layers[o.DocAttributes.LayerIndex];
      if (mode == ViewCaptureSettings.ColorMode.BlackWhite) return Color.Black;
      if (mode == ViewCaptureSettings.ColorMode.PrintColor && layer != null && !layer.PlotColor.IsEmpty) return layer.PlotColor;
      return o.DocAttributes.ColorSource == ObjectColorSource.ColorFromObject ? o.DocAttributes.ObjectColor : layer?.Color ?? Color.Black;
    }

    /// <summary>The geometry's wireframe: polylines (closed loops repeat their first point); one point is a dot.</summary>
    static IEnumerable<Point3d[]> Wires(GeometryBase g)
    {
      Point3d[] Loop(IEnumerable<Point3d> p) => p.Concat(p.Take(1)).ToArray();
      switch (g)
      {
        case Curve c: return new[] { c.PolylinePoints() };
        case Brep b: return b.FacePolygons().SelectMany(f => f.Select(Loop));
        case Extrusion e: return Wires(e.ToBrep(false));
        case Mesh m: return m.FacePolygons().Select(Loop);
        case Hatch h: return h.Loops.Select(Loop);
        case PlaneSurface p: return new[] { Loop(p.Corners()) };
        case Geometry.Point p: return new[] { new[] { p.Location } };
        case TextDot t: return new[] { new[] { t.Point } };
        case PointCloud pc: return pc.Points.Select(p => new[] { p });
        case InstanceReferenceGeometry i:
          return RhinoDoc.FindInstanceDefinition(i.ParentIdefId)?.GetObjects().SelectMany(o => { var x = o.DocGeometry.Duplicate(); x.Transform(i.Xform); return Wires(x); }) ?? new Point3d[0][];
        default:
          var k = g.GetBoundingBox(true).GetCorners();
          return new[] { Loop(k.Take(4)), Loop(k.Skip(4)), new[] { k[0], k[4] }, new[] { k[1], k[5] }, new[] { k[2], k[6] }, new[] { k[3], k[7] } };
      }
    }
  }
}

namespace Rhino.FileIO
{
  /// <summary>A plain PDF: each page is the captured bitmap, embedded as a JPEG image.</summary>
  public partial class FilePdf
  {
    readonly List<(double w, double h, int pw, int ph, byte[] jpeg)> pages = new List<(double, double, int, int, byte[])>();
    public static FilePdf Create() => new FilePdf();
    /// <summary>
    /// Each page is kept as a JPEG bitmap, even when RasterMode is false; Rhino's FilePdf can write
    /// vector pages.
    /// </summary>
    public int AddPage(Display.ViewCaptureSettings settings)
    {
      using (var bmp = Display.ViewCapture.CaptureToBitmap(settings))
      using (var ms = new MemoryStream())
      {
        bmp.Save(ms, ImageFormat.Jpeg);
        double dpi = settings.View is Display.RhinoPageView ? settings.Dpi : 72;
        pages.Add((bmp.Width * 72 / dpi, bmp.Height * 72 / dpi, bmp.Width, bmp.Height, ms.ToArray()));
      }
      return pages.Count;
    }
    public void Write(string filename)
    {
      var f = new MemoryStream();
      var offsets = new List<long>();
      void W(string s) { var b = Encoding.ASCII.GetBytes(s); f.Write(b, 0, b.Length); }
      void Obj(string dict, byte[] stream = null)
      {
        offsets.Add(f.Length);
        W(offsets.Count + " 0 obj\n" + dict + "\n");
        if (stream != null) { W("stream\n"); f.Write(stream, 0, stream.Length); W("\nendstream\n"); }
        W("endobj\n");
      }
      string N(double d) => d.ToString("0.##", CultureInfo.InvariantCulture);
      W("%PDF-1.4\n");
      Obj("<< /Type /Catalog /Pages 2 0 R >>");
      Obj("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (3 + 3 * i) + " 0 R")) + "] /Count " + pages.Count + " >>");
      for (int i = 0; i < pages.Count; i++)
      {
        var p = pages[i];
        var content = Encoding.ASCII.GetBytes("q " + N(p.w) + " 0 0 " + N(p.h) + " 0 0 cm /Im Do Q");
        Obj("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(p.w) + " " + N(p.h) + "] /Resources << /XObject << /Im " + (5 + 3 * i) + " 0 R >> >> /Contents " + (4 + 3 * i) + " 0 R >>");
        Obj("<< /Length " + content.Length + " >>", content);
        Obj("<< /Type /XObject /Subtype /Image /Width " + p.pw + " /Height " + p.ph + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + p.jpeg.Length + " >>", p.jpeg);
      }
      long xref = f.Length;
      W("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n")));
      W("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
      File.WriteAllBytes(filename, f.ToArray());
    }
  }
}
