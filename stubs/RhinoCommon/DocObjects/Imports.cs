// Stand-in of RhinoCommon for Corgi: what the import commands add besides geometry kinds: point
// clouds, layers' plot weights, objects' display order, and a rectangle picked by two corners.
using System;
using Rhino.Commands;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public partial class Layer
  {
    public double PlotWeight { get; set; }
  }

  public partial class ObjectAttributes
  {
    public int DisplayOrder { get; set; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    public Guid AddPointCloud(PointCloud cloud) => Add(cloud);
    public Guid AddPointCloud(PointCloud cloud, ObjectAttributes attributes) => Add(cloud, attributes);
  }
}

namespace Rhino.Input
{
  public static partial class RhinoGet
  {
    /// <summary>Two opposite corners; the four corners come back counter-clockwise from the lowest X and Y, at the first corner's height.</summary>
    public static Result GetRectangle(out Point3d[] corners)
    {
      corners = null;
      var r = GetPoint("First corner of rectangle", false, out Point3d a);
      if (r != Result.Success) return r;
      r = GetPoint("Other corner", false, out Point3d b);
      if (r != Result.Success) return r;
      // Rhino uses the active construction plane, but this stub always uses world X and Y.
      double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X), y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
      corners = new[] { new Point3d(x0, y0, a.Z), new Point3d(x1, y0, a.Z), new Point3d(x1, y1, a.Z), new Point3d(x0, y1, a.Z) };
      return Result.Success;
    }
  }
}
