// Stand-in of RhinoCommon for Corgi: File3dm, a .3dm file read without a document (the stand-in's
// text form, read into a headless document), and the comparison of geometry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
  public partial class File3dm
  {
    File3dm(RhinoDoc doc) { Objects = new File3dmObjectTable(doc); }
    public static File3dm Read(string path)
    {
      var doc = RhinoDoc.OpenHeadless(path);
      return doc == null ? null : new File3dm(doc);
    }
    public File3dmObjectTable Objects { get; }
  }

  public partial class File3dmObjectTable : IEnumerable<File3dmObject>
  {
    readonly RhinoDoc doc;
    internal File3dmObjectTable(RhinoDoc doc) { this.doc = doc; }
    public File3dmObject FindId(Guid id) => doc.Objects.FindId(id) is RhinoObject o ? new File3dmObject(o) : null;
    public IEnumerator<File3dmObject> GetEnumerator() => doc.Objects.Select(o => new File3dmObject(o)).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class File3dmObject
  {
    readonly RhinoObject obj;
    internal File3dmObject(RhinoObject obj) { this.obj = obj; }
    public Guid Id => obj.Id;
    public GeometryBase Geometry => obj.DocGeometry;
    public ObjectAttributes Attributes => obj.DocAttributes;
  }
}

namespace Rhino.Geometry
{
  public abstract partial class GeometryBase
  {
    /// <summary>True when both are the same geometry: the same kind at the same coordinates.</summary>
    public static bool GeometryEquals(GeometryBase first, GeometryBase second) => first == second || first != null && second != null && first.ToText() == second.ToText();
  }
}
