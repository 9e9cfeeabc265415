// Stand-in of RhinoCommon for Corgi: the document's materials (a name and a diffuse bitmap
// texture file), picture frames (a rectangle with such a material), and render contents in plain
// form: a basic material whose diffuse child is a bitmap texture, evaluated by reading the image's
// pixel at (u, v) (v up).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public partial class RhinoObject
  {
    /// <summary>The object's own material, or its layer's; a default one when neither has one.</summary>
    public Material GetMaterial(bool frontMaterial)
    {
      int i = DocAttributes.MaterialSource == ObjectMaterialSource.MaterialFromObject ? DocAttributes.MaterialIndex : Document?.Layers[DocAttributes.LayerIndex]?.RenderMaterialIndex ?? -1;
      return Document?.Materials[i] ?? new Material();
    }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    /// <summary>A width by height rectangle on the plane (a Brep face, or a mesh) with a material showing the image.</summary>
    public Guid AddPictureFrame(Plane plane, string texturePath, bool asMesh, double width, double height, bool selfIllumination, bool embedBitmap)
    {
      var corners = new List<Point3d> { plane.PointAt(0, 0), plane.PointAt(width, 0), plane.PointAt(width, height), plane.PointAt(0, height) };
      var shape = asMesh ? (GeometryBase)Mesh.FromPolygons(new[] { corners }) : Brep.CreateFromFaces(new[] { new List<List<Point3d>> { corners } });
      int m = doc.Materials.Add(new Material { Name = System.IO.Path.GetFileNameWithoutExtension(texturePath), DiffuseTexture = texturePath });
      return Add(shape, new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex, MaterialIndex = m, MaterialSource = ObjectMaterialSource.MaterialFromObject });
    }
  }
}

namespace Rhino.Display
{
  public partial struct Color4f
  {
    public Color4f(Color color) { R = color.R / 255f; G = color.G / 255f; B = color.B / 255f; A = color.A / 255f; }
    public float R { get; }
    public float G { get; }
    public float B { get; }
    public float A { get; }
    public Color AsSystemColor() => Color.FromArgb((int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
  }
}

namespace Rhino.Render
{
  public partial class RenderContent
  {
    internal readonly Dictionary<string, RenderContent> Children = new Dictionary<string, RenderContent>();
    public RenderContent FindChild(string childSlotName) => Children.TryGetValue(childSlotName, out var c) ? c : null;
  }

  public partial class RenderMaterial : RenderContent
  {
    public enum StandardChildSlots { None = 0, Diffuse = 1, Transparency = 2, Bump = 3, Environment = 4 }
    public string TextureChildSlotName(StandardChildSlots slot) => slot == StandardChildSlots.Diffuse ? "bitmap-texture" : slot.ToString();
  }

  public partial class RenderTexture : RenderContent
  {
    [Flags] public enum TextureEvaluatorFlags { Normal = 0, DisableFiltering = 1, DisableLocalMapping = 2, DisableAdjustment = 4, DisableProjectionChange = 8 }
    internal string FileName;
    public TextureEvaluator CreateEvaluator(TextureEvaluatorFlags evaluatorFlags) => new TextureEvaluator(FileName);
  }

  /// <summary>Reads the texture image's pixels: u across from the left, v up from the bottom, both 0..1.</summary>
  public partial class TextureEvaluator : IDisposable
  {
    readonly string file;
    Bitmap image;
    internal TextureEvaluator(string file) { this.file = file; }
    public bool Initialize() { image = image ?? new Bitmap(file); return true; }
    public Display.Color4f GetColor(Point3d uvw, Vector3d duvwdx, Vector3d duvwdy)
    {
      Initialize();
      int x = (int)(RhinoMath.Clamp(uvw.X, 0, 1) * (image.Width - 1) + 0.5), y = (int)((1 - RhinoMath.Clamp(uvw.Y, 0, 1)) * (image.Height - 1) + 0.5);
      return new Display.Color4f(image.GetPixel(x, y));
    }
    public void Dispose() { image?.Dispose(); image = null; }
  }
}
