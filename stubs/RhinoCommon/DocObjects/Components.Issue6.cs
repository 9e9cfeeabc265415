// Stand-in of RhinoCommon for Corgi: model components (layers and objects by their common base),
// the space an object sits in, the worksession's reference models, named views, unit names.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino.DocObjects
{
  public enum ActiveSpace { None = 0, ModelSpace = 1, PageSpace = 2 }

  public partial class ObjectAttributes
  {
    public ActiveSpace Space { get; set; } = ActiveSpace.ModelSpace;
  }

  public abstract partial class ModelComponent
  {
    public virtual string Name { get; set; }
    internal abstract Layer ReferenceLayer { get; }
    /// <summary>The worksession model that a reference component comes from: the one named by its top layer; 0 for the document's own.</summary>
    public uint ReferenceModelSerialNumber
    {
      get
      {
        var layer = ReferenceLayer;
        var doc = layer?.Document;
        if (doc == null) return 0;
        while (doc.Layers.FindId(layer.ParentLayerId) is Layer parent) layer = parent;
        return doc.Worksession.SerialNumberOf(layer.Name);
      }
    }
  }

  public partial class Layer : ModelComponent
  {
    internal override Layer ReferenceLayer => IsReference ? this : null;
  }

  public partial class RhinoObject : ModelComponent
  {
    internal override Layer ReferenceLayer => IsReference ? Document?.Layers[Attributes.LayerIndex] : null;
  }

  /// <summary>The models attached to the document as references, numbered from 1.</summary>
  public partial class Worksession
  {
    internal readonly List<string> Models = new List<string>();
    public string ModelPathFromSerialNumber(uint modelSerialNumber) => modelSerialNumber >= 1 && modelSerialNumber <= Models.Count ? Models[(int)modelSerialNumber - 1] : null;
    internal uint SerialNumberOf(string name) =>
      (uint)(Models.FindIndex(m => string.Equals(m, name, StringComparison.OrdinalIgnoreCase) || string.Equals(System.IO.Path.GetFileName(m), name, StringComparison.OrdinalIgnoreCase)) + 1);
  }

  public partial class ViewInfo
  {
    public string Name { get; set; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class NamedViewTable
  {
    internal readonly List<ViewInfo> All = new List<ViewInfo>();
    public int Count => All.Count;
    public ViewInfo this[int index] => All[index];
  }
}

namespace Rhino
{
  public partial class RhinoDoc : IDisposable
  {
    Worksession worksession;
    NamedViewTable namedViews;
    public Worksession Worksession => worksession ?? (worksession = new Worksession());
    public NamedViewTable NamedViews => namedViews ?? (namedViews = new NamedViewTable());

    static readonly Dictionary<UnitSystem, string> abbreviations = new Dictionary<UnitSystem, string>
    {
      { UnitSystem.Millimeters, "mm" }, { UnitSystem.Centimeters, "cm" }, { UnitSystem.Meters, "m" }, { UnitSystem.Kilometers, "km" },
      { UnitSystem.Inches, "in" }, { UnitSystem.Feet, "ft" }, { UnitSystem.Yards, "yd" }, { UnitSystem.Miles, "mi" }
    };
    /// <summary>The model's (or page's) unit system: its abbreviation, or its plural name.</summary>
    public string GetUnitSystemName(bool modelUnits, bool capitalize, bool singular, bool abbreviate)
    {
      var units = modelUnits ? ModelUnitSystem : PageUnitSystem;
      return abbreviate && abbreviations.TryGetValue(units, out var a) ? a : units.ToString();
    }
  }

  internal static partial class TextForm
  {
    [TextFormWriter(5)]
    static IEnumerable<string> WriteWorksession(RhinoDoc doc) => doc.Worksession.Models.Select(m => "worksession " + TextLine.Quote(m));
    [TextForm("worksession")]
    static void ReadWorksession(TextLine l) { if (!l.Importing) l.Doc.Worksession.Models.Add(l.Arg(0)); }

    [TextFormWriter(45)]
    static IEnumerable<string> WriteNamedViews(RhinoDoc doc) => doc.NamedViews.All.Select(v => "namedview " + TextLine.Quote(v.Name));
    [TextForm("namedview")]
    static void ReadNamedView(TextLine l) => l.Doc.NamedViews.All.Add(new ViewInfo { Name = l.Arg(0) });
  }
}
