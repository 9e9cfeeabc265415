// Stand-in of RhinoCommon for Corgi: the document's tables (objects, layers, groups, blocks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point;

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable : IEnumerable<RhinoObject>
  {
    internal readonly List<RhinoObject> All = new List<RhinoObject>();
    readonly RhinoDoc doc;
    internal ObjectTable(RhinoDoc doc) { this.doc = doc; }
    public RhinoDoc Document => doc;
    IEnumerable<RhinoObject> Live => All.Where(o => !o.IsDeleted);
    public IEnumerator<RhinoObject> GetEnumerator() => Live.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public int Count => Live.Count();

    /// <summary>Adds geometry with attributes; the object id comes back.</summary>
    public Guid Add(GeometryBase geometry, ObjectAttributes attributes = null) => AddObject(geometry, attributes).Id;
    internal RhinoObject AddObject(GeometryBase geometry, ObjectAttributes attributes, bool reference = false)
    {
      if (geometry == null) return null;
      var a = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex };
      var o = RhinoObject.Create(doc, geometry.Duplicate(), a);
      o.IsReference = reference;
      if (a.ObjectId != Guid.Empty && FindId(a.ObjectId) == null) o.Id = a.ObjectId; // an id that is set and free is kept
      a.ObjectId = o.Id;
      All.Add(o);
      doc.AddUndo(() => o.IsDeleted = true);
      return o;
    }
    public Guid AddPoint(Point3d p, ObjectAttributes a = null) => Add(new Point(p), a);
    public Guid AddPoint(double x, double y, double z) => AddPoint(new Point3d(x, y, z));
    public Guid AddLine(Line line, ObjectAttributes a = null) => Add(new LineCurve(line), a);
    public Guid AddLine(Point3d from, Point3d to, ObjectAttributes a = null) => AddLine(new Line(from, to), a);
    public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes a = null) => Add(new PolylineCurve(points), a);
    public Guid AddCurve(Curve curve, ObjectAttributes a = null) => Add(curve, a);
    public Guid AddArc(Arc arc, ObjectAttributes a = null) => Add(new ArcCurve(arc), a);
    public Guid AddCircle(Circle circle, ObjectAttributes a = null) => Add(new ArcCurve(circle), a);
    public Guid AddTextDot(TextDot dot, ObjectAttributes a = null) => Add(dot, a);
    public Guid AddTextDot(string text, Point3d location, ObjectAttributes a = null) => Add(new TextDot(text, location), a);
    public Guid AddInstanceObject(int idefIndex, Transform xform, ObjectAttributes a = null) =>
      Add(new InstanceReferenceGeometry(doc.InstanceDefinitions[idefIndex].Id, xform), a);

    public RhinoObject FindId(Guid id) => Live.FirstOrDefault(o => o.Id == id);
    public RhinoObject Find(Guid id) => FindId(id);
    public RhinoObject Find(uint runtimeSerialNumber) => Live.FirstOrDefault(o => o.RuntimeSerialNumber == runtimeSerialNumber);
    public RhinoObject MostRecentObject() => Live.LastOrDefault();
    public GeometryBase FindGeometry(Guid id) => FindId(id)?.Geometry;
    public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter) => All.Where(filter.Accepts).ToArray();
    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings filter) => FindByFilter(filter);
    public IEnumerable<RhinoObject> GetObjectList(ObjectType type) => Live.Where(o => (o.ObjectType & type) != 0).ToList();
    public IEnumerable<RhinoObject> GetObjectList(Type type) => Live.Where(type.IsInstanceOfType).ToList();
    public RhinoObject[] FindByObjectType(ObjectType type) => GetObjectList(type).ToArray();
    public RhinoObject[] FindByLayer(Layer layer) => layer == null ? null : Live.Where(o => o.DocAttributes.LayerIndex == layer.Index).ToArray();
    public RhinoObject[] FindByLayer(string layerName) => FindByLayer(doc.Layers.FindName(layerName));
    public RhinoObject[] FindByGroup(int groupIndex) => Live.Where(o => o.DocAttributes.Groups.Contains(groupIndex)).ToArray();
    public RhinoObject[] FindByUserString(string key, string value, bool caseSensitive) =>
      FindByUserString(key, value, caseSensitive, false, false, ObjectType.AnyObject);
    public RhinoObject[] FindByUserString(string key, string value, bool caseSensitive, bool searchGeometry, bool searchAttributes, ObjectType filter)
    {
      var cmp = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
      // searchGeometry and searchAttributes are ignored in this stub, so only attribute user
      // strings are searched; RhinoCommon searches geometry and attribute user strings as those
      // flags ask.
      return Live.Where(o => (o.ObjectType & filter) != 0 && o.DocAttributes.UserStrings.AllKeys.Any(k => string.Equals(k, key, cmp)
        && string.Equals(o.DocAttributes.UserStrings[k], value, cmp))).ToArray();
    }
    /// <summary>
    /// Both flags are ignored in this stub, which has no lights or grips to include.
    /// </summary>
    public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => Live.Where(o => o.Selected).ToList();

    public bool Select(Guid id) => Select(id, true);
    public bool Select(Guid id, bool select) { var o = FindId(id); return o != null && o.Select(select) >= 0 && o.Selected == select; }
    public bool Select(ObjRef objref) => Select(objref.ObjectId, true);
    public int Select(IEnumerable<Guid> ids) => Select(ids, true);
    public int Select(IEnumerable<Guid> ids, bool select) => ids.Count(id => Select(id, select));
    public int Select(IEnumerable<ObjRef> refs) => refs.Count(r => Select(r.ObjectId, true));
    public int UnselectAll() => UnselectAll(false);
    /// <summary>
    /// ignorePersistentSelections is ignored, so every selected live object is unselected.
    /// </summary>
    public int UnselectAll(bool ignorePersistentSelections) { int n = 0; foreach (var o in Live.Where(o => o.Selected)) { o.Selected = false; n++; } return n; }

    public bool Delete(Guid id, bool quiet) => Delete(FindId(id), quiet);
    public bool Delete(ObjRef objref, bool quiet) => Delete(objref.Object(), quiet);
    public bool Delete(RhinoObject obj, bool quiet) => Delete(obj, quiet, false);
    /// <summary>
    /// Neither quiet nor ignoreModes is used, so locked and hidden objects are deleted too, unlike
    /// RhinoCommon, which leaves them unless ignoreModes is true.
    /// </summary>
    public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes)
    {
      if (obj == null || obj.IsDeleted) return false;
      obj.IsDeleted = true; obj.Selected = false;
      doc.AddUndo(() => obj.IsDeleted = false);
      return true;
    }
    public int Delete(IEnumerable<Guid> ids, bool quiet) => ids.ToList().Count(id => Delete(id, quiet));
    public bool Purge(RhinoObject obj) { bool r = obj != null && All.Remove(obj); return r; }

    public bool Replace(Guid id, GeometryBase geometry) => Replace(FindId(id), geometry);
    public bool Replace(ObjRef objref, GeometryBase geometry) => Replace(objref.Object(), geometry);
    internal bool Replace(RhinoObject o, GeometryBase geometry)
    {
      if (o == null || geometry == null) return false;
      var old = o.DocGeometry;
      o.DocGeometry = geometry.Duplicate();
      doc.AddUndo(() => o.DocGeometry = old);
      return true;
    }
    public bool Replace(Guid id, Point3d point) => Replace(id, new Point(point));
    public bool Replace(Guid id, Line line) => Replace(id, new LineCurve(line));
    public bool Replace(Guid id, Curve curve) => Replace(id, (GeometryBase)curve);
    public bool Replace(ObjRef objref, Curve curve) => Replace(objref, (GeometryBase)curve);

    public Guid Transform(Guid id, Transform xform, bool deleteOriginal) => Transform(FindId(id), xform, deleteOriginal);
    public Guid Transform(ObjRef objref, Transform xform, bool deleteOriginal) => Transform(objref.Object(), xform, deleteOriginal);
    public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
    {
      if (obj == null) return Guid.Empty;
      var g = obj.DocGeometry.Duplicate();
      g.Transform(xform);
      if (deleteOriginal)
      {
        Replace(obj, g);
        return obj.Id;
      }
      return Add(g, obj.DocAttributes);
    }
    public Guid Duplicate(Guid id) { var o = FindId(id); return o == null ? Guid.Empty : Add(o.DocGeometry, o.DocAttributes); }

    public bool ModifyAttributes(Guid id, ObjectAttributes attributes, bool quiet) => ModifyAttributes(FindId(id), attributes, quiet);
    public bool ModifyAttributes(ObjRef objref, ObjectAttributes attributes, bool quiet) => ModifyAttributes(objref.Object(), attributes, quiet);
    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes attributes, bool quiet)
    {
      if (obj == null || attributes == null) return false;
      var a = attributes.Duplicate(); a.ObjectId = obj.Id;
      obj.DocAttributes = a;
      return true;
    }
    /// <summary>
    /// ignoreLayerMode is ignored by Hide, Show and Lock in this stub.
    /// </summary>
    public bool Hide(Guid id, bool ignoreLayerMode) { var o = FindId(id); if (o == null) return false; o.DocAttributes.Mode = ObjectMode.Hidden; return true; }
    public bool Show(Guid id, bool ignoreLayerMode) { var o = FindId(id); if (o == null) return false; o.DocAttributes.Mode = ObjectMode.Normal; return true; }
    public bool Lock(Guid id, bool ignoreLayerMode) { var o = FindId(id); if (o == null) return false; o.DocAttributes.Mode = ObjectMode.Locked; return true; }
  }

  public partial class LayerTable : IEnumerable<Layer>
  {
    internal readonly List<Layer> All = new List<Layer>();
    readonly RhinoDoc doc;
    int current;
    internal LayerTable(RhinoDoc doc) { this.doc = doc; }
    public RhinoDoc Document => doc;
    public IEnumerator<Layer> GetEnumerator() => All.Where(l => !l.IsDeleted).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public int Count => All.Count;
    public int ActiveCount => All.Count(l => !l.IsDeleted);
    public Layer this[int index] => index >= 0 && index < All.Count ? All[index] : null;
    public Layer FindIndex(int index) => this[index];
    public Layer FindId(Guid id) => All.FirstOrDefault(l => l.Id == id && !l.IsDeleted);
    public Layer FindName(string name) => All.FirstOrDefault(l => !l.IsDeleted && l.Name == name);
    /// <summary>
    /// startIndex is ignored, so the search always starts from the first layer, whereas RhinoCommon
    /// starts at startIndex.
    /// </summary>
    public Layer FindName(string name, int startIndex) => FindName(name);
    /// <summary>
    /// ignoreDeleted is ignored by both Find overloads, so deleted layers are never found.
    /// </summary>
    public int Find(string name, bool ignoreDeleted) => FindName(name)?.Index ?? -1;
    public int Find(Guid id, bool ignoreDeleted) => FindId(id)?.Index ?? -1;
    public int FindByFullPath(string fullPath, int notFoundReturnValue) =>
      All.FirstOrDefault(l => !l.IsDeleted && string.Equals(l.FullPath, fullPath, StringComparison.OrdinalIgnoreCase))?.Index ?? notFoundReturnValue;
    public int Add(Layer layer)
    {
      if (layer == null || string.IsNullOrEmpty(layer.Name)) return -1;
      if (All.Any(l => !l.IsDeleted && l.Name == layer.Name && l.ParentLayerId == layer.ParentLayerId)) return -1;
      var copy = (Layer)layer.MemberwiseCopy();
      copy.Index = All.Count; copy.Document = doc;
      if (All.Any(l => l.Id == copy.Id)) copy.Id = Guid.NewGuid();
      All.Add(copy);
      return copy.Index;
    }
    public int Add(string name, Color color) => Add(new Layer { Name = name, Color = color });
    public int Add() => Add(new Layer { Name = "Layer " + (All.Count + 1).ToString("00") });
    public int CurrentLayerIndex => current;
    public Layer CurrentLayer => this[current];
    public bool SetCurrentLayerIndex(int index, bool quiet) { if (this[index] == null) return false; current = index; return true; }
    public bool Modify(Layer layer, int index, bool quiet)
    {
      var target = this[index];
      if (target == null || layer == null) return false;
      // Only these six settings are copied, and the current layer is then kept visible.
      // RhinoCommon's Modify takes every layer setting, so other settings such as plot colour stay
      // as they were in this stub.
      target.Name = layer.Name; target.Color = layer.Color; target.IsVisible = layer.IsVisible; target.IsLocked = layer.IsLocked;
      target.ParentLayerId = layer.ParentLayerId; target.RenderMaterialIndex = layer.RenderMaterialIndex;
      if (index == current) target.IsVisible = true;
      return true;
    }
    public bool Modify(Layer layer, Guid id, bool quiet) => Modify(layer, FindId(id)?.Index ?? -1, quiet);
    /// <summary>Turns on the layer and all its parents.</summary>
    public bool ForceLayerVisible(Guid layerId)
    {
      var l = FindId(layerId);
      if (l == null) return false;
      for (; l != null; l = l.ParentLayerId == Guid.Empty ? null : FindId(l.ParentLayerId)) l.IsVisible = true;
      return true;
    }
    public bool ForceLayerVisible(int layerIndex) => this[layerIndex] != null && ForceLayerVisible(this[layerIndex].Id);
    public bool Delete(int index, bool quiet)
    {
      var l = this[index];
      if (l == null || index == current || doc.Objects.Any(o => o.DocAttributes.LayerIndex == index)) return false;
      l.IsDeleted = true;
      return true;
    }
    /// <summary>A layer shows when it and all its parents are on (and, asked so, none of them is locked).</summary>
    internal bool LayerVisible(int index, bool andUnlocked = false)
    {
      for (var l = this[index]; l != null; l = l.ParentLayerId == Guid.Empty ? null : FindId(l.ParentLayerId))
        if (!l.IsVisible || andUnlocked && l.IsLocked) return false;
      return true;
    }
  }

  public partial class GroupTable : IEnumerable<Group>
  {
    internal readonly List<Group> All = new List<Group>();
    readonly RhinoDoc doc;
    internal GroupTable(RhinoDoc doc) { this.doc = doc; }
    public IEnumerator<Group> GetEnumerator() => All.Where(g => !g.IsDeleted).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public int Count => All.Count;
    public Group this[int index] => index >= 0 && index < All.Count ? All[index] : null;
    public Group FindIndex(int index) => this[index];
    public Group FindName(string name) => All.FirstOrDefault(g => g.Name == name && !g.IsDeleted);
    public int Find(string name) => FindName(name)?.Index ?? -1;
    public int Add() => Add((string)null);
    public int Add(string name)
    {
      var g = new Group { Name = name ?? "Group" + (All.Count + 1).ToString("00"), Index = All.Count };
      All.Add(g);
      return g.Index;
    }
    public int Add(IEnumerable<Guid> objectIds) => Add(null, objectIds);
    public int Add(string name, IEnumerable<Guid> objectIds)
    {
      int index = Add(name);
      foreach (var id in objectIds) doc.Objects.FindId(id)?.DocAttributes.AddToGroup(index);
      return index;
    }
    public bool AddToGroup(int groupIndex, Guid objectId)
    {
      var o = doc.Objects.FindId(objectId);
      o?.DocAttributes.AddToGroup(groupIndex);
      return o != null;
    }
    public bool AddToGroup(int groupIndex, IEnumerable<Guid> objectIds) => objectIds.All(id => AddToGroup(groupIndex, id));
    public RhinoObject[] GroupMembers(int groupIndex) => doc.Objects.FindByGroup(groupIndex);
    public string GroupName(int groupIndex) => this[groupIndex]?.Name;
  }

  public partial class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
  {
    internal readonly List<InstanceDefinition> All = new List<InstanceDefinition>();
    readonly RhinoDoc doc;
    internal InstanceDefinitionTable(RhinoDoc doc) { this.doc = doc; }
    public IEnumerator<InstanceDefinition> GetEnumerator() => All.Where(d => !d.IsDeleted).ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public int Count => All.Count;
    public int ActiveCount => All.Count(d => !d.IsDeleted);
    public InstanceDefinition this[int index] => index >= 0 && index < All.Count ? All[index] : null;
    public InstanceDefinition FindId(Guid id) => All.FirstOrDefault(d => d.Id == id && !d.IsDeleted);
    public InstanceDefinition Find(string name) => All.FirstOrDefault(d => d.Name == name && !d.IsDeleted);
    /// <summary>
    /// ignoreDeleted is ignored here and in GetList, so deleted definitions are always left out.
    /// </summary>
    public InstanceDefinition Find(string name, bool ignoreDeleted) => Find(name);
    public InstanceDefinition[] GetList(bool ignoreDeleted) => this.ToArray();
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes = null)
    {
      if (Find(name) != null) return -1;
      var idef = new InstanceDefinition { Name = name, Description = description ?? "", Index = All.Count, Document = doc };
      SetGeometry(idef, basePoint, geometry, attributes);
      All.Add(idef);
      return idef.Index;
    }
    public int Add(string name, string description, Point3d basePoint, GeometryBase geometry, ObjectAttributes attributes) =>
      Add(name, description, basePoint, new[] { geometry }, new[] { attributes });
    void SetGeometry(InstanceDefinition idef, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      var attrs = attributes?.ToList() ?? new List<ObjectAttributes>();
      var shift = Transform.Translation(Point3d.Origin - basePoint);
      idef.Objects.Clear();
      int i = 0;
      foreach (var g in geometry)
      {
        var copy = g.Duplicate(); copy.Transform(shift);
        var a = (i < attrs.Count ? attrs[i] : null)?.Duplicate() ?? new ObjectAttributes();
        var o = RhinoObject.Create(doc, copy, a);
        a.ObjectId = o.Id;
        o.IsInstanceDefinitionGeometry = true;
        idef.Objects.Add(o);
        i++;
      }
    }
    public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
    {
      var idef = this[idefIndex];
      if (idef == null) return false;
      SetGeometry(idef, Point3d.Origin, newGeometry, newAttributes);
      return true;
    }
    public bool Modify(int idefIndex, string newName, string newDescription, bool quiet)
    {
      var idef = this[idefIndex];
      if (idef == null) return false;
      idef.Name = newName; idef.Description = newDescription;
      return true;
    }
    public bool Delete(int idefIndex, bool deleteReferences, bool quiet)
    {
      var idef = this[idefIndex];
      if (idef == null) return false;
      if (idef.InUse(1) && !deleteReferences) return false;
      foreach (var r in idef.GetReferences(0)) doc.Objects.Delete(r, true);
      idef.IsDeleted = true;
      return true;
    }
  }
}

namespace Rhino.DocObjects
{
  public partial class Layer
  {
    internal object MemberwiseCopy()
    {
      var l = (Layer)MemberwiseClone();
      l.UserStrings = new System.Collections.Specialized.NameValueCollection(UserStrings);
      return l;
    }
  }
}
