// Stand-in of RhinoCommon for Corgi: the least of view capture that ZBuffer calls (the viewport's
// size and a plain capture of the view). Issue 7 writes the camera and the plain renderer in full.
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
  public partial class RhinoViewport
  {
    public Rectangle Bounds => new Rectangle(0, 0, 800, 600);
  }

  public partial class RhinoView
  {
    /// <summary>The visible objects' bounding boxes seen from the top, in their display colours on white.</summary>
    public Bitmap CaptureToBitmap()
    {
      var size = ActiveViewport.Bounds.Size;
      var bitmap = new Bitmap(size.Width, size.Height);
      var objects = Document.Objects.Where(o => o.IsVisible).ToList();
      var all = BoundingBox.Empty;
      foreach (var o in objects) all.Union(o.Geometry.GetBoundingBox(true));
      double scale = 0.9 * System.Math.Min(size.Width / System.Math.Max(all.Diagonal.X, 1e-9), size.Height / System.Math.Max(all.Diagonal.Y, 1e-9));
      PointF At(Point3d p) => new PointF((float)(size.Width / 2 + (p.X - all.Center.X) * scale), (float)(size.Height / 2 - (p.Y - all.Center.Y) * scale));
      using (var g = Graphics.FromImage(bitmap))
      {
        g.Clear(Color.White);
        foreach (var o in objects)
        {
          var box = o.Geometry.GetBoundingBox(true);
          var color = o.Attributes.ColorSource == ObjectColorSource.ColorFromObject ? o.Attributes.ObjectColor : Document.Layers[o.Attributes.LayerIndex].Color;
          PointF a = At(box.Min), b = At(box.Max);
          using (var pen = new Pen(color)) g.DrawRectangle(pen, a.X, b.Y, b.X - a.X, a.Y - b.Y);
        }
      }
      return bitmap;
    }
  }

  public partial class ViewCapture { }
}
