// Stand-in of RhinoCommon for Corgi: the document's hatch patterns (names only).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino.DocObjects
{
  public partial class HatchPattern
  {
    public string Name { get; set; }
    public int Index { get; internal set; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class HatchPatternTable : IEnumerable<HatchPattern>
  {
    internal readonly List<HatchPattern> All = new List<HatchPattern>();
    public int Count => All.Count;
    public HatchPattern this[int index] => index >= 0 && index < All.Count ? All[index] : null;
    public HatchPattern FindName(string name) => All.FirstOrDefault(p => p.Name == name);
    public int Add(HatchPattern pattern) { pattern.Index = All.Count; All.Add(pattern); return pattern.Index; }
    public IEnumerator<HatchPattern> GetEnumerator() => All.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    HatchPatternTable hatchPatterns;
    public HatchPatternTable HatchPatterns => hatchPatterns ?? (hatchPatterns = new HatchPatternTable());
  }

  internal static partial class TextForm
  {
    [TextFormWriter(15)]
    static IEnumerable<string> WriteHatchPatterns(RhinoDoc doc) => doc.HatchPatterns.Select(p => "hatchpattern " + TextLine.Quote(p.Name));
    [TextForm("hatchpattern")]
    static void ReadHatchPattern(TextLine l) { if (l.Doc.HatchPatterns.FindName(l.Arg(0)) == null) l.Doc.HatchPatterns.Add(new HatchPattern { Name = l.Arg(0) }); }
  }
}
