// Stand-in of RhinoCommon for Corgi: the viewport's camera (parallel or perspective), display
// modes, page views (layouts) with their details, and their lines in the document's text form.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public partial class DisplayModeDescription
  {
    /// <summary>
    /// Only these eight modes exist, with ids built from their place in this list; Rhino's modes
    /// have their own fixed ids, and more modes can be added there.
    /// </summary>
    static readonly DisplayModeDescription[] all = new[] { "Wireframe", "Shaded", "Rendered", "Ghosted", "Technical", "Arctic", "Pen", "AmbientOcclusion" }
      .Select((n, i) => new DisplayModeDescription { EnglishName = n, Id = new Guid(i + 1, 7, 7, new byte[8]) }).ToArray();
    public string EnglishName { get; private set; }
    public Guid Id { get; private set; }
    public static Guid AmbientOcclusionId => all[7].Id;
    public static DisplayModeDescription GetDisplayMode(Guid id) => all.FirstOrDefault(m => m.Id == id);
    public static DisplayModeDescription FindByName(string englishName) => all.FirstOrDefault(m => m.EnglishName == englishName);
  }

  /// <summary>The camera: a location, a target, an up direction; a parallel view spans Width model units, a perspective one a 35 mm lens.</summary>
  public partial class RhinoViewport
  {
    Point3d? location;
    Point3d target;
    Vector3d up;
    DisplayModeDescription display;
    internal bool Parallel;
    internal double Width = 100, Lens = 50;
    public DisplayModeDescription DisplayMode { get => display ?? DisplayModeDescription.FindByName("Wireframe"); set => display = value; }
    public bool ConstructionGridVisible { get; set; } = true;
    public bool ConstructionAxesVisible { get; set; } = true;
    public bool WorldAxesVisible { get; set; } = true;
    /// <summary>
    /// Always 800 by 600 here, unlike Rhino, where Bounds is the viewport's real size on screen.
    /// </summary>
    public Rectangle Bounds => new Rectangle(0, 0, 800, 600);

    void Ensure() { if (location == null) SetProjection(Enum.TryParse(Name, out DefinedViewportProjection p) ? p : DefinedViewportProjection.Perspective); }
    internal void SetProjection(DefinedViewportProjection p)
    {
      var d = p == DefinedViewportProjection.Top ? -Vector3d.ZAxis : p == DefinedViewportProjection.Bottom ? Vector3d.ZAxis
        : p == DefinedViewportProjection.Front ? Vector3d.YAxis : p == DefinedViewportProjection.Back ? -Vector3d.YAxis
        : p == DefinedViewportProjection.Right ? -Vector3d.XAxis : p == DefinedViewportProjection.Left ? Vector3d.XAxis : new Vector3d(1, 1, -1);
      d.Unitize();
      Parallel = p != DefinedViewportProjection.Perspective && p != DefinedViewportProjection.TwoPointPerspective;
      up = Math.Abs(d.Z) > 0.99 ? Vector3d.YAxis : Vector3d.ZAxis;
      target = Point3d.Origin;
      location = target - d * 100;
    }
    /// <summary>The camera's frame: right, up and viewing direction, unit and square.</summary>
    internal void Frame(out Point3d loc, out Vector3d r, out Vector3d u, out Vector3d d)
    {
      Ensure();
      loc = location.Value; d = target - loc; d.Unitize();
      r = Vector3d.CrossProduct(d, up);
      if (r.IsTiny(1e-9)) { var p = Vector3d.Zero; p.PerpendicularTo(d); r = Vector3d.CrossProduct(d, p); }
      r.Unitize(); u = Vector3d.CrossProduct(r, d);
    }
    public bool SetCameraLocations(Point3d targetLocation, Point3d cameraLocation)
    {
      Ensure(); target = targetLocation; location = cameraLocation;
      return true;
    }
    public bool SetToPlanView(Point3d planeOrigin, Vector3d planeXaxis, Vector3d planeYaxis, bool setConstructionPlane)
    {
      var plane = viewPlane = new Plane(planeOrigin, planeXaxis, planeYaxis);
      Parallel = true; target = planeOrigin; location = planeOrigin + plane.ZAxis * 100; up = plane.YAxis;
      if (setConstructionPlane) SetConstructionPlane(plane);
      return true;
    }
    /// <summary>Frames the visible objects (a layout's page: the page and its details).</summary>
    public bool ZoomExtents()
    {
      var box = BoundingBox.Empty;
      if (ParentView is RhinoPageView page && page.MainViewport == this)
      {
        box = new BoundingBox(0, 0, 0, page.PageWidth, page.PageHeight, 0);
        foreach (var dv in page.Details) box.Union(dv.DocGeometry.GetBoundingBox(true));
      }
      else foreach (var o in ParentView.Document.Objects.Where(o => o.IsVisible)) box.Union(o.DocGeometry.GetBoundingBox(true));
      if (!box.IsValid) return false;
      Frame(out var loc, out var r, out var u, out var d);
      var c = box.GetCorners().Select(p => p - target).ToArray();
      double Ext(Vector3d a, out double mid) { double lo = c.Min(v => v * a), hi = c.Max(v => v * a); mid = (lo + hi) / 2; return hi - lo; }
      double w = Ext(r, out var mx), h = Ext(u, out var my), z = Ext(d, out var mz);
      target += r * mx + u * my + d * mz;
      w = Math.Max(Math.Max(w, h * Bounds.Width / Bounds.Height) * 1.1, 1e-6);
      if (Parallel) Width = w;
      location = target - d * (Parallel ? z + w : w / 2 * Lens / 18 + z / 2);
      return true;
    }

    internal string Text() { Ensure(); return " viewport=" + Id + " projection=" + (Parallel ? "Parallel" : "Perspective") + " target=" + target + " location=" + location
      + " up=" + up + (Parallel ? " width=" + GeometryBase.D(Width) : " lens=" + GeometryBase.D(Lens)) + " display=" + DisplayMode.EnglishName; }
    internal void Read(TextLine l)
    {
      Ensure();
      if (Guid.TryParse(l.Get("viewport"), out var id)) Id = id;
      if (l.Has("projection")) { if (Enum.TryParse(l.Get("projection"), true, out DefinedViewportProjection p)) SetProjection(p); else Parallel = true; }
      var d = target - location.Value;
      target = l.Point("target", target);
      location = l.Point("location", target - d);
      up = new Vector3d(l.Point("up", new Point3d(up)));
      Width = l.Double("width", Width); Lens = l.Double("lens", Lens);
      if (l.Has("display")) display = DisplayModeDescription.FindByName(l.Get("display"));
      if (l.Has("cplane") && Plane.TryParse(l.Get("cplane"), out var plane)) SetConstructionPlane(plane);
    }
  }

  /// <summary>A layout: a page (its size in the document's page units) and the details on it.</summary>
  public partial class RhinoPageView : RhinoView
  {
    internal readonly List<DetailViewObject> Details = new List<DetailViewObject>();
    DetailViewObject active;
    internal RhinoPageView(RhinoDoc doc, string name, double width, double height) : base(doc, name)
    {
      PageWidth = width; PageHeight = height;
      MainViewport.SetToPlanView(new Point3d(width / 2, height / 2, 0), Vector3d.XAxis, Vector3d.YAxis, false);
      MainViewport.Width = width;
    }
    public string PageName { get => MainViewport.Name; set => MainViewport.Name = value; }
    public double PageWidth { get; set; }
    public double PageHeight { get; set; }
    public override RhinoViewport ActiveViewport => active?.Viewport ?? MainViewport;
    public DetailViewObject[] GetDetailViews() => Details.ToArray();
    public DetailViewObject AddDetailView(string title, Point2d corner0, Point2d corner1, DefinedViewportProjection initialProjection)
    {
      var vp = new RhinoViewport(this, title);
      vp.SetProjection(initialProjection);
      var d = new DetailViewObject(Document, new DetailView { Corner0 = corner0, Corner1 = corner1 }, vp);
      vp.Width = d.DetailGeometry.Box.Diagonal.X;
      Details.Add(d);
      return d;
    }
    public bool SetActiveDetail(Guid detailId) { active = Details.FirstOrDefault(d => d.Id == detailId) ?? active; return active?.Id == detailId; }
    public void SetPageAsActive() => active = null;
  }

  public partial class ViewTable
  {
    public RhinoPageView[] GetPageViews() => All.OfType<RhinoPageView>().ToArray();
    public RhinoPageView AddPageView(string title, double pageWidth, double pageHeight)
    {
      var page = new RhinoPageView(doc, title, pageWidth, pageHeight);
      All.Add(page);
      return page;
    }
    public RhinoView[] GetViewList(bool includeStandardViews, bool includePageViews) => All.Where(v => v is RhinoPageView ? includePageViews : includeStandardViews).ToArray();
  }
}

namespace Rhino.Geometry
{
  /// <summary>A detail's rectangle on its page, and the scale of its view.</summary>
  public partial class DetailView : GeometryBase
  {
    internal Point2d Corner0, Corner1;
    internal DetailViewObject Owner;
    internal double Ratio = 1;
    internal NameValueCollection UserStrings = new NameValueCollection();
    internal BoundingBox Box => new BoundingBox(new[] { new Point3d(Corner0.X, Corner0.Y, 0), new Point3d(Corner1.X, Corner1.Y, 0) });
    public bool IsProjectionLocked { get; set; }
    public override ObjectType ObjectType => ObjectType.Detail;
    public override bool Transform(Transform xform) => false;
    public override BoundingBox GetBoundingBox(bool accurate) => Box;
    public bool SetUserString(string key, string value) { UserStrings[key] = value; return true; }
    /// <summary>pageLength (pageUnits) on the page shows modelLength (modelUnits) of the model.</summary>
    public bool SetScale(double modelLength, UnitSystem modelUnits, double pageLength, UnitSystem pageUnits)
    {
      var doc = Owner.Document;
      Ratio = pageLength * RhinoMath.UnitScale(pageUnits, doc.PageUnitSystem) / (modelLength * RhinoMath.UnitScale(modelUnits, doc.ModelUnitSystem));
      Owner.Viewport.Width = Box.Diagonal.X / Ratio;
      return true;
    }
    internal override string ToText()
    {
      var vp = Owner.Viewport;
      return "detail " + TextLine.Quote(vp.Name) + " " + P(Box.Min) + " " + P(Box.Max) + " layout=" + TextLine.Quote(((Display.RhinoPageView)vp.ParentView).PageName)
        + " id=" + Owner.Id + vp.Text() + " cplane=" + vp.ConstructionPlane() + " scale=" + D(Ratio) + (IsProjectionLocked ? " locked=true" : "")
        + string.Concat(UserStrings.AllKeys.Select(k => " user." + k.Replace(" ", "_") + "=" + TextLine.Quote(UserStrings[k])))
        + (vp.ParentView.ActiveViewport == vp ? " active=true" : "");
    }
  }
}

namespace Rhino.DocObjects
{
  /// <summary>A detail: kept by its layout, not among the model's objects.</summary>
  public partial class DetailViewObject : RhinoObject
  {
    internal DetailViewObject(RhinoDoc doc, DetailView detail, Display.RhinoViewport viewport) : base(doc, detail, new ObjectAttributes())
    {
      Viewport = viewport; detail.Owner = this;
    }
    public Display.RhinoViewport Viewport { get; }
    public DetailView DetailGeometry => (DetailView)Geometry;
    /// <summary>
    /// Does nothing and returns true; in Rhino this call copies viewport edits into the detail.
    /// Here the detail already uses the same viewport object.
    /// </summary>
    public bool CommitViewportChanges() => true;
  }
}

namespace Rhino
{
  internal static partial class TextForm
  {
    [TextFormWriter(41)]
    static IEnumerable<string> WriteLayouts(RhinoDoc doc)
    {
      foreach (var page in doc.Views.GetPageViews())
      {
        yield return "layout " + TextLine.Quote(page.PageName) + " " + GeometryBase.D(page.PageWidth) + " " + GeometryBase.D(page.PageHeight)
          + page.MainViewport.Text() + (doc.Views.ActiveView == page ? " active=true" : "");
        foreach (var d in page.Details) yield return d.DocGeometry.ToText();
      }
    }
    [TextForm("layout")]
    static void ReadLayout(TextLine l)
    {
      if (l.Importing) return;
      var page = l.Doc.Views.AddPageView(l.Arg(0), l.Double(1), l.Double(2));
      page.MainViewport.Read(l);
      if (l.Bool("active", false)) l.Doc.Views.ActiveView = page;
    }
    [TextForm("detail")]
    static void ReadDetail(TextLine l)
    {
      if (l.Importing) return;
      var page = l.Doc.Views.GetPageViews().LastOrDefault(p => p.PageName == l.Get("layout")) ?? throw new FormatException("no layout " + l.Get("layout"));
      Point2d Corner(int i) { var p = l.Point(i); return new Point2d(p.X, p.Y); }
      var d = page.AddDetailView(l.Arg(0), Corner(1), Corner(2), Display.DefinedViewportProjection.Top);
      if (Guid.TryParse(l.Get("id"), out var id)) d.Id = id;
      d.Viewport.Read(l);
      d.DetailGeometry.Ratio = l.Double("scale", 1);
      if (!l.Has("width")) d.Viewport.Width /= d.DetailGeometry.Ratio;
      d.DetailGeometry.IsProjectionLocked = l.Bool("locked", false);
      foreach (var kv in l.Named.Where(kv => kv.Key.StartsWith("user.", StringComparison.OrdinalIgnoreCase))) d.DetailGeometry.SetUserString(kv.Key.Substring(5).Replace("_", " "), kv.Value);
      if (l.Bool("active", false)) page.SetActiveDetail(d.Id);
      d.CommitChanges();
    }
  }
}
