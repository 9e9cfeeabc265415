// Stand-in of RhinoCommon for Corgi: named construction planes, named layer states (which layers
// are on and off), and layers' print settings and per-viewport visibility.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public partial class ConstructionPlane
  {
    public string Name { get; set; }
    public Plane Plane { get; set; }
  }

  public partial class Layer
  {
    internal HashSet<Guid> HiddenIn;
    public Color PlotColor { get; set; } = Color.Empty;
    public void SetPerViewportVisible(Guid viewportId, bool visible)
    {
      if (visible) HiddenIn?.Remove(viewportId);
      else (HiddenIn = HiddenIn ?? new HashSet<Guid>()).Add(viewportId);
    }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class NamedConstructionPlaneTable
  {
    internal readonly List<ConstructionPlane> All = new List<ConstructionPlane>();
    public int Count => All.Count;
    public ConstructionPlane this[int index] => All[index];
  }

  /// <summary>
  /// Only None and All exist in this stub, while RhinoCommon's enum also has one flag for each
  /// layer property.
  /// </summary>
  public enum RestoreLayerProperties { None = 0, All = -1 }

  public partial class NamedLayerStateTable
  {
    internal readonly List<(string Name, string[] On, string[] Off)> All = new List<(string, string[], string[])>();
    readonly RhinoDoc doc;
    internal NamedLayerStateTable(RhinoDoc doc) { this.doc = doc; }
    public int Count => All.Count;
    public string[] Names => All.Select(s => s.Name).ToArray();
    /// <summary>Turns the state's layers on and off.</summary>
    public bool Restore(string name, RestoreLayerProperties properties)
    {
      var state = All.FirstOrDefault(s => s.Name == name);
      if (state.Name == null) return false;
      // Only visibility changes and the properties argument is ignored, whereas RhinoCommon
      // restores just the layer properties that its flags select.
      foreach (var layer in doc.Layers)
        if (state.On.Contains(layer.FullPath)) layer.IsVisible = true;
        else if (state.Off.Contains(layer.FullPath)) layer.IsVisible = false;
      return true;
    }
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    NamedConstructionPlaneTable namedCPlanes;
    NamedLayerStateTable namedLayerStates;
    public NamedConstructionPlaneTable NamedConstructionPlanes => namedCPlanes ?? (namedCPlanes = new NamedConstructionPlaneTable());
    public NamedLayerStateTable NamedLayerStates => namedLayerStates ?? (namedLayerStates = new NamedLayerStateTable(this));
  }

  internal static partial class TextForm
  {
    [TextFormWriter(16)]
    static IEnumerable<string> WriteNamed(RhinoDoc doc) =>
      doc.NamedConstructionPlanes.All.Select(c => "namedcplane " + TextLine.Quote(c.Name) + " " + c.Plane).Concat(doc.NamedLayerStates.All.Select(s =>
        "layerstate " + TextLine.Quote(s.Name) + " on=" + TextLine.Quote(string.Join(";", s.On)) + " off=" + TextLine.Quote(string.Join(";", s.Off))));
    [TextForm("namedcplane")]
    static void ReadNamedCPlane(TextLine l)
    {
      Plane.TryParse(l.Arg(1), out var plane);
      if (!l.Doc.NamedConstructionPlanes.All.Any(c => c.Name == l.Arg(0))) l.Doc.NamedConstructionPlanes.All.Add(new ConstructionPlane { Name = l.Arg(0), Plane = plane });
    }
    [TextForm("layerstate")]
    static void ReadLayerState(TextLine l)
    {
      string[] Paths(string key) => l.Get(key, "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
      if (!l.Doc.NamedLayerStates.Names.Contains(l.Arg(0))) l.Doc.NamedLayerStates.All.Add((l.Arg(0), Paths("on"), Paths("off")));
    }
  }
}
