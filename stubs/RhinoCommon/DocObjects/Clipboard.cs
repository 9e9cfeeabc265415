// Stand-in of RhinoCommon for Corgi: more of the object table (Breps, extrusions,
// surfaces, objects since a serial number), the objects' space, the last command's result, the
// plain _Copy, _Paste and _Move commands (the clipboard is a text-form file), plan views.
using System;
using System.IO;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Rhino.DocObjects
{
  public enum ActiveSpace { None = 0, ModelSpace = 1, PageSpace = 2 }
  public enum CoordinateSystem { World = 0, Camera = 1, Clip = 2, Screen = 3 }
  public partial class ObjectAttributes { public ActiveSpace Space { get; set; } = ActiveSpace.ModelSpace; }
  public partial class RhinoObject { public static uint NextRuntimeSerialNumber => serials + 1; }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    /// <summary>A surface of faces is held as a Brep, as Rhino holds surfaces.</summary>
    public Guid AddSurface(Surface surface, ObjectAttributes attributes = null) => Add(surface is FacetSurface f ? f.ToBrep() : surface, attributes);
    public bool Delete(ObjRef objref, bool quiet, bool ignoreModes) => Delete(objref.Object(), quiet, ignoreModes);
    public RhinoObject[] AllObjectsSince(uint runtimeSerialNumber) => this.Where(o => o.RuntimeSerialNumber >= runtimeSerialNumber).ToArray();
  }
}

namespace Rhino.Commands
{
  public abstract partial class Command { public static Result LastCommandResult { get; internal set; } }
}

namespace Rhino
{
  public static partial class CommandLine
  {
    static readonly string Clipboard = Path.Combine(Path.GetTempPath(), "rhino-stand-in-clipboard-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".3dm");

    [BuiltInCommand("Copy")]
    static Result Copy(RhinoDoc doc, RunMode mode)
    {
      var go = new GetObject();
      go.SetCommandPrompt("Select objects to copy to the clipboard");
      if (go.GetMultiple(1, 0) != GetResult.Object) return go.CommandResult();
      doc.ExportSelected(Clipboard);
      return Result.Success;
    }

    [BuiltInCommand("Paste")]
    static Result Paste(RhinoDoc doc, RunMode mode)
    {
      if (!File.Exists(Clipboard)) { Console.WriteLine("The clipboard is empty."); return Result.Nothing; }
      doc.Import(Clipboard);
      return Result.Success;
    }

    [BuiltInCommand("Move")]
    static Result Move(RhinoDoc doc, RunMode mode)
    {
      var go = new GetObject();
      go.SetCommandPrompt("Select objects to move");
      if (go.GetMultiple(1, 0) != GetResult.Object) return go.CommandResult();
      if (RhinoGet.GetPoint("Point to move from", false, out var from) != Result.Success || RhinoGet.GetPoint("Point to move to", false, out var to) != Result.Success) return Result.Cancel;
      foreach (var r in go.Objects()) doc.Objects.Transform(r, Transform.Translation(to - from), true);
      return Result.Success;
    }
  }
}

namespace Rhino.Geometry
{
  public partial struct Point2d
  {
    public double X, Y;
    public Point2d(double x, double y) { X = x; Y = y; }
  }
}

namespace Rhino.UI
{
  public static partial class MouseCursor
  {
    /// <summary>The stand-in has no pointer on a screen: it rests at the screen's origin.</summary>
    public static Point2d Location => new Point2d(0, 0);
  }
}

namespace Rhino.Display
{
  public partial class RhinoView
  {
    /// <summary>The stand-in's views have no window: their client area starts at the screen's origin.</summary>
    public Point2d ScreenToClient(Point2d screenPoint) => screenPoint;
  }

  public partial class RhinoViewport
  {
    /// <summary>The plane the view looks at, square on; its coordinates are the screen's (the stand-in has no camera).</summary>
    Plane viewPlane = Plane.WorldXY;
    public Transform GetTransform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem) =>
      (destinationSystem == CoordinateSystem.World ? Transform.Identity : Transform.ChangeBasis(Plane.WorldXY, viewPlane))
      * (sourceSystem == CoordinateSystem.World ? Transform.Identity : Transform.ChangeBasis(viewPlane, Plane.WorldXY));
  }
}
