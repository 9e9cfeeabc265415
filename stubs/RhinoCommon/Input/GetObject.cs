// Stand-in of RhinoCommon for Corgi: picking objects on the command line by id or name.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Input.Custom
{
  public partial class GetObject : GetBaseClass
  {
    readonly List<ObjRef> picked = new List<ObjRef>();
    bool preSelect = true;
    public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
    public bool GroupSelect { get; set; }
    public bool SubObjectSelect { get; set; } = true;
    public bool ReferenceObjectSelect { get; set; } = true;
    public bool DeselectAllBeforePostSelect { get; set; } = true;
    public bool OneByOnePostSelect { get; set; }
    public bool AlreadySelectedObjectSelect { get; set; }
    public bool BottomObjectPreference { get; set; }
    public bool ChooseOneQuestion { get; set; }
    public bool InactiveDetailPickEnabled { get; set; }
    public bool ObjectsWerePreselected { get; private set; }
    public int ObjectCount => picked.Count;
    public ObjRef Object(int index) => picked[index];
    public ObjRef[] Objects() => picked.ToArray();
    /// <summary>
    /// The second argument is ignored in this stub, so acceptability of preselected objects rests
    /// only on Accepts, unlike Rhino, which uses the flag when preselected objects do not pass the
    /// filter.
    /// </summary>
    public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects) { preSelect = enable; }
    /// <summary>
    /// Post-selection cannot be switched off in this stub, because GetMultiple still reads a line
    /// when nothing usable was preselected; in Rhino, disabling it leaves only preselected objects.
    /// </summary>
    public void EnablePostSelect(bool enable) { }
    public void EnableClearObjectsOnEntry(bool enable) { clearOnEntry = enable; }
    bool clearOnEntry = true;
    public void EnableUnselectObjectsOnExit(bool enable) { unselectOnExit = enable; }
    bool unselectOnExit = true;
    public void EnableHighlight(bool enable) { }
    public void EnableSelPrevious(bool enable) { }
    public void DisablePreSelect() { preSelect = false; }
    /// <summary>Objects may be filtered further by a subclass.</summary>
    public virtual bool CustomGeometryFilter(RhinoObject rhObject, Geometry.GeometryBase geometry, Geometry.ComponentIndex componentIndex) => true;

    bool Accepts(RhinoObject o) => o != null && o.IsSelectable() && (GeometryFilter & o.ObjectType) != 0
      && (ReferenceObjectSelect || !o.IsReference) && CustomGeometryFilter(o, o.DocGeometry, default(Geometry.ComponentIndex));

    public GetResult Get() => GetMultiple(1, 1);

    /// <summary>Takes the selected objects when pre-selection is on, else reads ids or names from a line.</summary>
    public GetResult GetMultiple(int minimumNumber, int maximumNumber)
    {
      if (clearOnEntry) picked.Clear();
      var doc = RhinoDoc.ActiveDoc;
      if (preSelect && picked.Count == 0)
      {
        var pre = doc.Objects.GetSelectedObjects(false, false).Where(Accepts).ToList();
        if (pre.Count > 0 && pre.Count >= minimumNumber)
        {
          ObjectsWerePreselected = true;
          picked.AddRange((maximumNumber > 0 ? pre.Take(maximumNumber) : pre).Select(o => new ObjRef(o)));
          return result = GetResult.Object;
        }
      }
      while (true)
      {
        var line = ReadAnswer();
        if (line == null) return result;
        if (line.Length == 0)
        {
          if (picked.Count > 0) return result = GetResult.Object;
          if (TakeCommon(line)) return result;
          return result = GetResult.Cancel;
        }
        var found = new List<RhinoObject>();
        bool bad = false;
        foreach (var word in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
          var hits = Guid.TryParse(word, out var id)
            ? new[] { doc.Objects.FindId(id) }.Where(o => o != null).ToArray()
            : doc.Objects.Where(o => string.Equals(o.DocAttributes.Name, word, StringComparison.OrdinalIgnoreCase)).ToArray();
          var ok = hits.Where(Accepts).ToArray();
          if (ok.Length == 0) { Console.WriteLine(hits.Length == 0 ? $"No object '{word}'." : $"'{word}' is not a selectable {GeometryFilter}."); bad = true; }
          found.AddRange(ok);
        }
        if (bad && found.Count == 0) { if (TakeCommon(line)) return result; continue; }
        if (GroupSelect)
          foreach (var o in found.ToList())
            foreach (var g in o.DocAttributes.Groups)
              found.AddRange(doc.Groups.GroupMembers(g).Where(Accepts));
        found = found.Distinct().ToList();
        if (maximumNumber > 0) found = found.Take(maximumNumber).ToList();
        if (found.Count < minimumNumber) { Console.WriteLine($"Pick at least {minimumNumber}."); continue; }
        if (DeselectAllBeforePostSelect) doc.Objects.UnselectAll();
        foreach (var o in found) { o.Selected = true; if (unselectOnExit) CommandLine.PostSelected.Add(o); picked.Add(new ObjRef(o)); }
        return result = GetResult.Object;
      }
    }
  }
}

namespace Rhino.Geometry
{
  public enum ComponentIndexType { InvalidType = 0, BrepVertex = 1, BrepEdge = 2, BrepFace = 3, BrepTrim = 4, BrepLoop = 5, MeshVertex = 11, MeshFace = 13, PointCloudPoint = 41, NoType = -1 }
  public partial struct ComponentIndex
  {
    public ComponentIndexType ComponentIndexType;
    public int Index;
    public ComponentIndex(ComponentIndexType type, int index) { ComponentIndexType = type; Index = index; }
  }
}
