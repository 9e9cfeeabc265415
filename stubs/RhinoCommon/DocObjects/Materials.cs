// Stand-in of RhinoCommon for Corgi: the document's materials and render materials (a name and
// a diffuse colour), Breps, meshes, hatches and extrusions added and picked, and the Escape key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects
{
  public partial class Material
  {
    internal int Index = -1;
    RenderMaterial render;
    public string Name { get; set; } = "";
    public Color DiffuseColor { get; set; } = Color.White;
    internal string DiffuseTexture;
    public RenderMaterial RenderMaterial => render ?? (render = new RenderMaterial { Material = this });
    internal Material Link(RenderMaterial r) { render = r; return this; }
  }

  public partial class ObjectAttributes
  {
    /// <summary>Setting it gives the object the render material's document material.</summary>
    public RenderMaterial RenderMaterial
    {
      get => RhinoDoc.ActiveDoc?.Materials.FindIndex(MaterialIndex)?.RenderMaterial;
      set => MaterialIndex = value?.Material.Index ?? -1;
    }
  }

  public partial class ObjRef
  {
    // copies, as RhinoCommon copies a document's geometry before changing it; an extrusion's is its Brep form
    public Brep Brep() => Geometry() is Extrusion e ? e.ToBrep() : (Geometry() as Brep)?.DuplicateBrep();
    public Mesh Mesh() => (Geometry() as Mesh)?.DuplicateMesh();
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class MaterialTable : IEnumerable<Material>
  {
    internal readonly List<Material> All = new List<Material>();
    public int Count => All.Count;
    public Material this[int index] => FindIndex(index);
    public Material FindIndex(int index) => index >= 0 && index < All.Count ? All[index] : null;
    public int Find(string materialName, bool ignoreDeletedMaterials) => All.FindIndex(m => m.Name == materialName);
    public int Add(Material material) { material.Index = All.Count; All.Add(material); return material.Index; }
    public IEnumerator<Material> GetEnumerator() => All.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public partial class ObjectTable
  {
    public Guid AddBrep(Brep brep, ObjectAttributes attributes = null) => Add(brep, attributes);
    public Guid AddHatch(Hatch hatch, ObjectAttributes attributes = null) => Add(hatch, attributes);
    public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes = null) => extrusion == null ? Guid.Empty : Add(extrusion, attributes);
    public Guid[] AddPoints(IEnumerable<Point3d> points) => points.Select(p => AddPoint(p)).ToArray();
    public bool Delete(RhinoObject obj) => Delete(obj, true);
  }
}

namespace Rhino.Render
{
  public partial class RenderMaterial
  {
    internal Material Material;
    /// <summary>A basic material of the document material: its bitmap texture becomes the diffuse child.</summary>
    public static RenderMaterial CreateBasicMaterial(Material material, RhinoDoc doc)
    {
      if (material == null) return null;
      var m = new RenderMaterial { Material = material };
      if (material.DiffuseTexture != null) m.Children["bitmap-texture"] = new RenderTexture { FileName = material.DiffuseTexture };
      return m;
    }
  }

  /// <summary>Adding a render material adds its material to the document's materials.</summary>
  public partial class RenderMaterialTable
  {
    readonly RhinoDoc doc;
    internal RenderMaterialTable(RhinoDoc doc) { this.doc = doc; }
    public bool Add(RenderMaterial c) { doc.Materials.Add(c.Material.Link(c)); return true; }
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    MaterialTable materials;
    RenderMaterialTable renderMaterials;
    public MaterialTable Materials => materials ?? (materials = new MaterialTable());
    public RenderMaterialTable RenderMaterials => renderMaterials ?? (renderMaterials = new RenderMaterialTable(this));
  }

  public static partial class RhinoApp
  {
    /// <summary>Never raised: the stand-in's command line has no Escape key.</summary>
    public static event EventHandler EscapeKeyPressed;
  }

  internal static partial class TextForm
  {
    [TextFormWriter(16)]
    static IEnumerable<string> WriteMaterials(RhinoDoc doc) => doc.Materials.Select(m => "material " + TextLine.Quote(m.Name) + (m.DiffuseTexture != null ? " texture=" + TextLine.Quote(m.DiffuseTexture) : "") + " color=" + TextLine.ColorText(m.DiffuseColor));
    [TextForm("material")]
    static void ReadMaterial(TextLine l) => l.Doc.Materials.Add(new Material { Name = l.Arg(0), DiffuseColor = l.Color("color", Color.White), DiffuseTexture = l.Get("texture") });
  }
}
