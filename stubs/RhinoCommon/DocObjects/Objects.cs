// Stand-in of RhinoCommon for Corgi: document objects, their attributes, references, layers,
// groups and block definitions. What a command gets of an object's geometry and attributes is its own
// copy until it commits it, as in RhinoCommon; copies not committed are dropped when the command ends.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point;

namespace Rhino.DocObjects
{
  [Flags]
  public enum ObjectType : uint
  {
    None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, Light = 0x100,
    Annotation = 0x200, InstanceDefinition = 0x800, InstanceReference = 0x1000, TextDot = 0x2000, Grip = 0x4000,
    Detail = 0x8000, Hatch = 0x10000, MorphControl = 0x20000, SubD = 0x40000, BrepLoop = 0x80000, PolysrfFilter = 0x200000,
    EdgeFilter = 0x400000, PolyedgeFilter = 0x800000, MeshVertex = 0x01000000, MeshEdge = 0x02000000, MeshFace = 0x04000000,
    Cage = 0x08000000, Phantom = 0x10000000, ClipPlane = 0x20000000, Extrusion = 0x40000000, AnyObject = 0xFFFFFFFF
  }

  public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
  public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1, MaterialFromParent = 3 }
  public enum ObjectMode { Normal = 0, Hidden = 1, Locked = 2, InstanceDefinitionObject = 3 }

  public partial class ObjectAttributes
  {
    internal NameValueCollection UserStrings = new NameValueCollection();
    internal List<int> Groups = new List<int>();
    public Guid ObjectId { get; set; }
    public string Name { get; set; } = "";
    public int LayerIndex { get; set; }
    public Color ObjectColor { get; set; } = Color.Black;
    public ObjectColorSource ColorSource { get; set; }
    public int MaterialIndex { get; set; } = -1;
    public ObjectMaterialSource MaterialSource { get; set; }
    public int WireDensity { get; set; } = 1;
    public ObjectMode Mode { get; set; }
    public bool Visible { get => Mode != ObjectMode.Hidden; set => Mode = value ? ObjectMode.Normal : ObjectMode.Hidden; }
    public int GroupCount => Groups.Count;
    public void AddToGroup(int groupIndex) { if (!Groups.Contains(groupIndex)) Groups.Add(groupIndex); }
    public void RemoveFromGroup(int groupIndex) => Groups.Remove(groupIndex);
    public void RemoveFromAllGroups() => Groups.Clear();
    public int[] GetGroupList() => Groups.Count == 0 ? null : Groups.ToArray();
    public string GetUserString(string key) => UserStrings[key];
    public bool SetUserString(string key, string value)
    {
      if (value == null) UserStrings.Remove(key); else UserStrings[key] = value;
      return true;
    }
    public NameValueCollection GetUserStrings() => new NameValueCollection(UserStrings);
    public int UserStringCount => UserStrings.Count;
    public void DeleteAllUserStrings() => UserStrings.Clear();
    public ObjectAttributes Duplicate()
    {
      var a = (ObjectAttributes)MemberwiseClone();
      a.UserStrings = new NameValueCollection(UserStrings);
      a.Groups = new List<int>(Groups);
      return a;
    }
  }

  /// <summary>On a RhinoObject subclass with a (RhinoDoc, GeometryBase, ObjectAttributes) constructor: the object kind for that geometry.</summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  internal sealed class RhinoObjectForAttribute : Attribute
  {
    public RhinoObjectForAttribute(Type geometryType) { GeometryType = geometryType; }
    public Type GeometryType { get; }
  }

  public partial class RhinoObject
  {
    GeometryBase geometry, editedGeometry;
    ObjectAttributes attributes, editedAttributes;
    internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
    {
      Document = doc;
      this.geometry = geometry;
      DocAttributes = attributes ?? new ObjectAttributes();
      Id = Guid.NewGuid();
    }
    /// <summary>The object of the kind that [RhinoObjectFor] names for the geometry's type (or a base of it).</summary>
    internal static RhinoObject Create(RhinoDoc doc, GeometryBase g, ObjectAttributes a)
    {
      if (kinds == null)
      {
        kinds = new Dictionary<Type, System.Reflection.ConstructorInfo>();
        foreach (var t in typeof(RhinoObject).Assembly.GetTypes())
          foreach (RhinoObjectForAttribute k in t.GetCustomAttributes(typeof(RhinoObjectForAttribute), false))
            kinds[k.GeometryType] = t.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public,
              null, new[] { typeof(RhinoDoc), typeof(GeometryBase), typeof(ObjectAttributes) }, null);
      }
      for (var t = g.GetType(); t != typeof(object); t = t.BaseType)
        if (kinds.TryGetValue(t, out var ctor)) return (RhinoObject)ctor.Invoke(new object[] { doc, g, a });
      return new RhinoObject(doc, g, a);
    }
    static Dictionary<Type, System.Reflection.ConstructorInfo> kinds;

    public RhinoDoc Document { get; internal set; }
    public Guid Id { get; internal set; }
    /// <summary>The document's geometry and attributes, as last committed.</summary>
    internal GeometryBase DocGeometry { get => geometry; set { geometry = value; editedGeometry = null; } }
    internal ObjectAttributes DocAttributes { get => attributes; set { attributes = value; editedAttributes = null; } }
    /// <summary>The command's copy of the geometry: it reaches the document through CommitChanges.</summary>
    public GeometryBase Geometry => editedGeometry ?? (editedGeometry = Edited(geometry.Duplicate()));
    public GeometryBase DuplicateGeometry() => geometry.Duplicate();
    public ObjectAttributes Attributes { get => editedAttributes ?? (editedAttributes = Edited(DocAttributes.Duplicate())); set => editedAttributes = Edited(value); }
    T Edited<T>(T copy) { edited.Add(this); return copy; }
    static readonly HashSet<RhinoObject> edited = new HashSet<RhinoObject>();
    /// <summary>At the end of a command: the copies it did not commit are dropped.</summary>
    internal static void DropEdits()
    {
      foreach (var o in edited) { o.editedGeometry = null; o.editedAttributes = null; }
      edited.Clear();
    }
    public ObjectType ObjectType => geometry.ObjectType;
    public override string Name => DocAttributes.Name;
    public bool IsDeleted { get; internal set; }
    public bool IsReference { get; internal set; }
    public bool IsHidden => DocAttributes.Mode == ObjectMode.Hidden;
    public bool IsLocked => DocAttributes.Mode == ObjectMode.Locked;
    public bool IsNormal => DocAttributes.Mode == ObjectMode.Normal;
    public bool IsInstanceDefinitionGeometry { get; internal set; }
    public uint RuntimeSerialNumber { get; } = ++serials;
    static uint serials;
    internal bool Selected;
    /// <summary>
    /// Returns 2 for any selection and 0 otherwise, and ignores checkSubObjects. RhinoCommon also
    /// returns 1 for a plain selection and 3 when only sub-objects are selected, so a caller here
    /// can only test for nonzero.
    /// </summary>
    public int IsSelected(bool checkSubObjects) => Selected ? 2 : 0;
    /// <summary>As in Rhino: not hidden or locked, nor on a layer that is off or locked (reference objects too are selectable).</summary>
    public bool IsSelectable() => !IsDeleted && IsNormal && (Document?.Layers.LayerVisible(DocAttributes.LayerIndex, true) ?? true);
    /// <summary>
    /// Returns only 0 or 1, where RhinoCommon also returns 2 for a persistent selection. Asking to
    /// select an object that is not selectable changes nothing and returns 0.
    /// </summary>
    public int Select(bool on) { if (on && !IsSelectable()) return 0; Selected = on; CommandLine.PostSelected.Remove(this); return Selected ? 1 : 0; }
    public int Select(bool on, bool syncHighlight) => Select(on);
    public bool CommitChanges()
    {
      if (IsDeleted) return false;
      if (editedGeometry != null) Document.Objects.Replace(this, editedGeometry);
      if (editedAttributes != null) Document.Objects.ModifyAttributes(this, editedAttributes, true);
      return true;
    }
    /// <summary>
    /// Does nothing here and reports success, while RhinoCommon turns the object's highlight on or
    /// off.
    /// </summary>
    public bool Highlight(bool enable) => true;
    public bool IsVisible => !IsDeleted && !IsHidden && (Document?.Layers.LayerVisible(DocAttributes.LayerIndex) ?? true);
    public override string ToString() => ObjectType + " " + Id;
  }

  [RhinoObjectFor(typeof(Point))]
  public partial class PointObject : RhinoObject
  {
    internal PointObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    public Point PointGeometry => (Point)Geometry;
  }
  [RhinoObjectFor(typeof(Curve))]
  public partial class CurveObject : RhinoObject
  {
    internal CurveObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    public Curve CurveGeometry => (Curve)Geometry;
  }
  [RhinoObjectFor(typeof(TextDot))]
  public partial class TextDotObject : RhinoObject
  {
    internal TextDotObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
  }
  [RhinoObjectFor(typeof(InstanceReferenceGeometry))]
  public partial class InstanceObject : RhinoObject
  {
    internal InstanceObject(RhinoDoc d, GeometryBase g, ObjectAttributes a) : base(d, g, a) { }
    InstanceReferenceGeometry Ref => (InstanceReferenceGeometry)DocGeometry;
    public InstanceDefinition InstanceDefinition => RhinoDoc.FindInstanceDefinition(Ref.ParentIdefId);
    public Transform InstanceXform => Ref.Xform;
    public Point3d InsertionPoint => Ref.Xform * Point3d.Origin;
  }

  /// <summary>A reference to a document object (or to bare geometry).</summary>
  public partial class ObjRef
  {
    readonly RhinoObject obj;
    GeometryBase geometry, copied;
    public ObjRef(RhinoObject rhinoObject) { obj = rhinoObject; }
    public ObjRef(Guid id) : this(RhinoDoc.ActiveDoc?.Objects.FindId(id)) { }
    public ObjRef(RhinoDoc doc, Guid id) : this(doc.Objects.FindId(id)) { }
    internal ObjRef(GeometryBase g) { geometry = g; }
    public RhinoObject Object() => obj;
    public Guid ObjectId => obj?.Id ?? Guid.Empty;
    /// <summary>The command's own copy of the object's geometry.</summary>
    public GeometryBase Geometry()
    {
      if (obj == null) return geometry;
      if (copied != obj.DocGeometry) { copied = obj.DocGeometry; geometry = copied?.Duplicate(); }
      return geometry;
    }
    public Point Point() => Geometry() as Point;
    public Curve Curve() => Geometry() as Curve;
    public TextDot TextDot() => Geometry() as TextDot;
    public InstanceObject InstanceObject() => obj as InstanceObject;
    public RhinoDoc Document => obj?.Document;
    public ObjectType ObjectType => Geometry()?.ObjectType ?? ObjectType.None;
    /// <summary>
    /// Empty here; in RhinoCommon it releases the reference's native data.
    /// </summary>
    public void Dispose() { }
  }

  public partial class ObjectEnumeratorSettings
  {
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    public bool NormalObjects { get; set; } = true;
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public bool DeletedObjects { get; set; }
    public bool ReferenceObjects { get; set; } = true;
    /// <summary>
    /// Accepts below never reads IncludeLights, IncludeGrips or IncludePhantoms. So lights, grips
    /// and phantoms, if the table holds any, pass whenever the type filter allows them, whereas
    /// RhinoCommon leaves them out unless these are set.
    /// </summary>
    public bool IncludeLights { get; set; }
    public bool IncludeGrips { get; set; }
    public bool IncludePhantoms { get; set; }
    public bool SelectedObjectsFilter { get; set; }
    public bool VisibleFilter { get; set; }
    public bool ActiveObjects { get; set; } = true;
    public int LayerIndexFilter { get; set; } = -1;
    public string NameFilter { get; set; }
    internal bool Accepts(RhinoObject o)
    {
      if (o.IsDeleted && !DeletedObjects) return false;
      if ((ObjectTypeFilter & o.ObjectType) == 0) return false;
      if (o.IsHidden && !HiddenObjects) return false;
      if (o.IsLocked && !LockedObjects) return false;
      if (o.IsNormal && !NormalObjects) return false;
      if (o.IsReference && !ReferenceObjects) return false;
      if (!o.IsReference && !ActiveObjects) return false;
      if (SelectedObjectsFilter && !o.Selected) return false;
      if (VisibleFilter && !o.IsVisible) return false;
      if (LayerIndexFilter >= 0 && o.DocAttributes.LayerIndex != LayerIndexFilter) return false;
      if (NameFilter != null && o.DocAttributes.Name != NameFilter) return false;
      return true;
    }
  }

  public partial class Layer
  {
    public Layer() { }
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public int Index { get; internal set; } = -1;
    public override string Name { get; set; } = "";
    public Guid ParentLayerId { get; set; }
    public Color Color { get; set; } = Color.Black;
    public bool IsVisible { get; set; } = true;
    public bool IsLocked { get; set; }
    public bool IsDeleted { get; internal set; }
    public bool IsReference { get; internal set; }
    public int RenderMaterialIndex { get; set; } = -1;
    public bool IsExpanded { get; set; } = true;
    internal RhinoDoc Document;
    internal NameValueCollection UserStrings = new NameValueCollection();
    public string GetUserString(string key) => UserStrings[key];
    /// <summary>
    /// A null value stays stored under its key in the NameValueCollection.
    /// ObjectAttributes.SetUserString above and RhinoCommon remove the key instead.
    /// </summary>
    public bool SetUserString(string key, string value) { UserStrings[key] = value; return true; }
    public string FullPath
    {
      get
      {
        var parent = ParentLayerId == Guid.Empty ? null : Document?.Layers.FindId(ParentLayerId);
        return parent == null ? Name : parent.FullPath + "::" + Name;
      }
    }
    /// <summary>
    /// Persistent visibility is the same flag as IsVisible here. RhinoCommon keeps it apart, as the
    /// state a layer returns to when a hidden parent is turned back on.
    /// </summary>
    public bool GetPersistentVisibility() => IsVisible;
    public void SetPersistentVisibility(bool v) => IsVisible = v;
    public static Layer GetDefaultLayerProperties() => new Layer();
    public Layer[] GetChildren() => Document?.Layers.Where(l => l.ParentLayerId == Id).ToArray() ?? new Layer[0];
    public bool CommitChanges() => true;
    public override string ToString() => FullPath;
  }

  public partial class Group
  {
    public string Name { get; set; }
    public int Index { get; internal set; }
    public Guid Id { get; } = Guid.NewGuid();
    public bool IsDeleted { get; internal set; }
  }

  public partial class InstanceDefinition
  {
    internal readonly List<RhinoObject> Objects = new List<RhinoObject>();
    internal RhinoDoc Document;
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public int Index { get; internal set; }
    public string Name { get; set; }
    public string Description { get; set; } = "";
    public bool IsDeleted { get; internal set; }
    public bool IsReference { get; internal set; }
    public int ObjectCount => Objects.Count;
    public RhinoObject Object(int index) => Objects[index];
    public RhinoObject[] GetObjects() => Objects.ToArray();
    public InstanceObject[] GetReferences(int wheretoLook)
    {
      if (Document == null) return new InstanceObject[0];
      var direct = Document.Objects.OfType<InstanceObject>().Where(o => o.InstanceDefinition == this);
      if (wheretoLook == 0) return direct.ToArray();
      // 1 and 2: also instances that sit inside other block definitions
      var nested = Document.InstanceDefinitions.SelectMany(d => d.Objects).OfType<InstanceObject>().Where(o => o.InstanceDefinition == this);
      return direct.Concat(nested).ToArray();
    }
    public bool InUse(int wheretoLook) => GetReferences(wheretoLook).Length > 0;
    public override string ToString() => Name;
  }
}
