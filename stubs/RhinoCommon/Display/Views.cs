// Stand-in of RhinoCommon for Corgi: views and their viewports (camera, construction plane).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
  public enum DefinedViewportProjection { None = 0, Top = 1, Bottom = 2, Left = 3, Right = 4, Front = 5, Back = 6, Perspective = 7, TwoPointPerspective = 8 }

  /// <summary>Draws extra things in the views; the stand-in draws nothing on screen.</summary>
  public abstract partial class DisplayConduit { }

  public partial class RhinoViewport
  {
    Plane cplane = Plane.WorldXY;
    internal RhinoViewport(RhinoView view, string name) { ParentView = view; Name = name; }
    public RhinoView ParentView { get; internal set; }
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public string Name { get; set; }
    public Plane ConstructionPlane() => cplane;
    public void SetConstructionPlane(Plane plane) { cplane = plane; }
    public override string ToString() => Name;
  }

  public partial class RhinoView
  {
    internal RhinoView(RhinoDoc doc, string name)
    {
      Document = doc;
      MainViewport = new RhinoViewport(this, name);
    }
    public RhinoDoc Document { get; }
    public RhinoViewport MainViewport { get; }
    public virtual RhinoViewport ActiveViewport => MainViewport;
    public Guid ActiveViewportID => ActiveViewport.Id;
    public bool Maximized { get; set; }
    public int RedrawCount { get; private set; }
    public void Redraw() { if (Document.Views.RedrawEnabled) RedrawCount++; }
    public override string ToString() => MainViewport.Name;
  }

  public partial class ViewTable : IEnumerable<RhinoView>
  {
    readonly RhinoDoc doc;
    internal readonly List<RhinoView> All = new List<RhinoView>();
    RhinoView active;
    internal ViewTable(RhinoDoc doc)
    {
      this.doc = doc;
      foreach (var n in new[] { "Top", "Front", "Right", "Perspective" }) All.Add(new RhinoView(doc, n));
      active = All[3];
    }
    public RhinoDoc Document => doc;
    public IEnumerator<RhinoView> GetEnumerator() => All.ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    public RhinoView ActiveView { get => active; set { if (value != null) active = value; } }
    public bool RedrawEnabled { get; set; } = true;
    /// <summary>How many times the views were redrawn (the stand-in draws nothing on screen).</summary>
    public int RedrawCount { get; private set; }
    public void Redraw() { if (RedrawEnabled) { RedrawCount++; foreach (var v in All) v.Redraw(); } }
    public RhinoView Find(string mainViewportName, bool compareCase) =>
      All.FirstOrDefault(v => string.Equals(v.MainViewport.Name, mainViewportName, compareCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
    public RhinoView Find(Guid mainViewportId) => All.FirstOrDefault(v => v.MainViewport.Id == mainViewportId);
  }
}

namespace Rhino
{
  internal static partial class TextForm
  {
    [TextFormWriter(40)]
    static IEnumerable<string> WriteViews(RhinoDoc doc)
    {
      foreach (var v in doc.Views.All.Where(v => v.GetType() == typeof(Display.RhinoView)))
        yield return "view " + TextLine.Quote(v.MainViewport.Name) + " cplane=" + v.MainViewport.ConstructionPlane() + v.MainViewport.Text() + (doc.Views.ActiveView == v ? " active=true" : "");
    }
    [TextForm("view")]
    static void ReadView(TextLine l)
    {
      var views = l.Doc.Views;
      var view = views.Find(l.Arg(0), false);
      if (view == null) { view = new Display.RhinoView(l.Doc, l.Arg(0)); views.All.Add(view); }
      if (l.Has("cplane") && !l.Importing && Plane.TryParse(l.Get("cplane"), out var plane)) view.MainViewport.SetConstructionPlane(plane);
      if (!l.Importing) view.MainViewport.Read(l);
      if (l.Bool("active", false) && !l.Importing) views.ActiveView = view;
    }
  }
}
