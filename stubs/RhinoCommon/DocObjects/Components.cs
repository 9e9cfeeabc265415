// Stand-in of RhinoCommon for Corgi: model components' names, named views, unit names.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino.DocObjects
{
  public abstract partial class ModelComponent
  {
    public virtual string Name { get; set; }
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
    NamedViewTable namedViews;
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
      // Only abbreviate is honoured in this stub: capitalize and singular are ignored, and an
      // unabbreviated name is the enum's name, such as Millimeters, whereas RhinoCommon follows
      // both flags.
      return abbreviate && abbreviations.TryGetValue(units, out var a) ? a : units.ToString();
    }
  }

  internal static partial class TextForm
  {
    [TextFormWriter(45)]
    static IEnumerable<string> WriteNamedViews(RhinoDoc doc) => doc.NamedViews.All.Select(v => "namedview " + TextLine.Quote(v.Name));
    [TextForm("namedview")]
    static void ReadNamedView(TextLine l) => l.Doc.NamedViews.All.Add(new ViewInfo { Name = l.Arg(0) });
  }
}
