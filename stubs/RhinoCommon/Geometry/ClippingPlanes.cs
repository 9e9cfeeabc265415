// Stand-in of RhinoCommon for Corgi: clipping planes. A clipping plane is a plane surface with the
// ids of the viewports it clips; in those it hides what lies behind it (against its normal).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Geometry
{
  public partial class ClippingPlaneSurface : PlaneSurface
  {
    internal List<Guid> ViewportIds = new List<Guid>();
    internal ClippingPlaneSurface(Plane plane, Interval xExtents, Interval yExtents) : base(plane, xExtents, yExtents) { }
    public override ObjectType ObjectType => ObjectType.ClipPlane;
    public bool RemoveClipViewportId(Guid viewportId) => ViewportIds.Remove(viewportId);
    protected override GeometryBase DuplicateGeometry()
    {
      var c = (ClippingPlaneSurface)base.DuplicateGeometry();
      c.ViewportIds = new List<Guid>(ViewportIds);
      return c;
    }
    internal override string ToText() => "clippingplane " + Plane + " " + XExtents + " " + YExtents + (ViewportIds.Count > 0 ? " viewports=" + string.Join(",", ViewportIds) : "");
    /// <summary>viewports= takes ids, or names of details and views read before.</summary>
    [TextForm("clippingplane")]
    static GeometryBase Read(TextLine l)
    {
      Plane.TryParse(l.Arg(0), out var plane);
      var c = new ClippingPlaneSurface(plane, ReadInterval(l.Arg(1)), ReadInterval(l.Arg(2)));
      var vps = l.Doc.Views.GetPageViews().SelectMany(p => p.Details.Select(d => d.Viewport)).Concat(l.Doc.Views.Select(v => v.MainViewport)).ToList();
      foreach (var v in (l.Get("viewports") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        c.ViewportIds.Add(Guid.TryParse(v, out var id) ? id : vps.FirstOrDefault(p => p.Name == v)?.Id ?? throw new FormatException("no viewport " + v));
      return c;
    }
  }
}

namespace Rhino.DocObjects
{
  [RhinoObjectFor(typeof(ClippingPlaneSurface))]
  public partial class ClippingPlaneObject : RhinoObject
  {
    internal ClippingPlaneObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    internal ClippingPlaneSurface Surface => (ClippingPlaneSurface)DocGeometry;
    /// <summary>
    /// The commit argument is ignored in this stub, unlike RhinoCommon, where true commits the
    /// change to the document object.
    /// </summary>
    public bool AddClipViewport(RhinoViewport viewport, bool commit)
    {
      if (!Surface.ViewportIds.Contains(viewport.Id)) Surface.ViewportIds.Add(viewport.Id);
      return true;
    }
    /// <summary>
    /// The commit argument is ignored here too, so the change is never committed to the document as
    /// RhinoCommon does when it is true.
    /// </summary>
    public bool RemoveClipViewport(RhinoViewport viewport, bool commit) => Surface.RemoveClipViewportId(viewport.Id);
  }

  public partial class ObjRef
  {
    public ClippingPlaneSurface ClippingPlaneSurface() => Geometry() as ClippingPlaneSurface;
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    public Guid AddClippingPlane(Plane plane, double uMagnitude, double vMagnitude, IEnumerable<Guid> clippedViewportIds, ObjectAttributes attributes) =>
      Add(new ClippingPlaneSurface(plane, new Interval(-uMagnitude, uMagnitude), new Interval(-vMagnitude, vMagnitude)) { ViewportIds = clippedViewportIds.ToList() }, attributes);
    public ClippingPlaneObject[] FindClippingPlanesForViewport(RhinoViewport viewport) => this.OfType<ClippingPlaneObject>().Where(c => c.Surface.ViewportIds.Contains(viewport.Id)).ToArray();
  }
}
