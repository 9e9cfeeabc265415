// Stand-in of RhinoCommon for Corgi: the stand-in's own plain text form of a .3dm document
// (not Rhino's binary format). One item a line: a keyword, its arguments, then key=value pairs.
// Geometry kinds and document parts register their keyword with [TextForm]; writers of document
// parts with [TextFormWriter]. See the README for an example.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
  /// <summary>On a static method: reads the lines that start with the keyword.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  internal sealed class TextFormAttribute : Attribute
  {
    public TextFormAttribute(string keyword) { Keyword = keyword; }
    public string Keyword { get; }
  }

  /// <summary>On a static method IEnumerable&lt;string&gt; (RhinoDoc): writes a part of the document.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  internal sealed class TextFormWriterAttribute : Attribute
  {
    public TextFormWriterAttribute(int order) { Order = order; }
    public int Order { get; }
  }

  /// <summary>One line of the text form, split into arguments and key=value pairs.</summary>
  internal sealed class TextLine
  {
    public readonly string Keyword;
    public readonly List<string> Args = new List<string>();
    public readonly Dictionary<string, string> Named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public readonly List<string> Flags = new List<string>();
    public RhinoDoc Doc;
    public bool Importing;

    public TextLine(string line)
    {
      var tokens = Tokenize(line);
      Keyword = tokens.Count > 0 ? tokens[0].Item1.ToLowerInvariant() : "";
      foreach (var (text, quoted) in tokens.Skip(1))
      {
        int eq = quoted ? -1 : text.IndexOf('=');
        if (eq > 0 && !char.IsDigit(text[0]) && text[0] != '-') Named[text.Substring(0, eq).Replace("\"", "")] = Unquote(text.Substring(eq + 1));
        else Args.Add(text);
      }
    }
    static List<(string, bool)> Tokenize(string line)
    {
      var r = new List<(string, bool)>();
      var sb = new StringBuilder();
      bool inQuote = false, quoted = false;
      foreach (char c in line)
      {
        if (c == '"') { inQuote = !inQuote; quoted |= sb.Length == 0; sb.Append(c); continue; }
        if (char.IsWhiteSpace(c) && !inQuote)
        {
          if (sb.Length > 0) r.Add((quoted ? Unquote(sb.ToString()) : sb.ToString(), quoted));
          sb.Clear(); quoted = false;
          continue;
        }
        sb.Append(c);
      }
      if (sb.Length > 0) r.Add((quoted ? Unquote(sb.ToString()) : sb.ToString(), quoted));
      return r;
    }
    static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2).Replace("\\n", "\n") : s;
    public static string Quote(string s) => "\"" + (s ?? "").Replace("\"", "'").Replace("\n", "\\n") + "\"";

    public string Arg(int i) => i < Args.Count ? Args[i] : null;
    public double Double(int i) => double.Parse(Args[i], CultureInfo.InvariantCulture);
    public int Int(int i) => int.Parse(Args[i], CultureInfo.InvariantCulture);
    public Point3d Point(int i)
    {
      if (!Point3d.TryParse(Arg(i), out var p)) throw new FormatException("not a point: " + Arg(i));
      return p;
    }
    public List<Point3d> Points(int from) => Args.Skip(from).Select(a => Point3d.TryParse(a, out var p) ? p : throw new FormatException("not a point: " + a)).ToList();
    public bool Has(string key) => Named.ContainsKey(key);
    public string Get(string key, string fallback = null) => Named.TryGetValue(key, out var v) ? v : fallback;
    public int Int(string key, int fallback) => Has(key) ? int.Parse(Get(key), CultureInfo.InvariantCulture) : fallback;
    public double Double(string key, double fallback) => Has(key) ? double.Parse(Get(key), CultureInfo.InvariantCulture) : fallback;
    public bool Bool(string key, bool fallback) => Has(key) ? Get(key).Equals("true", StringComparison.OrdinalIgnoreCase) || Get(key) == "1" : fallback;
    public Point3d Point(string key, Point3d fallback) => Has(key) && Point3d.TryParse(Get(key), out var p) ? p : fallback;
    public Color Color(string key, Color fallback)
    {
      if (!Has(key)) return fallback;
      var c = Get(key).Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
      return c.Length == 4 ? System.Drawing.Color.FromArgb(c[3], c[0], c[1], c[2]) : System.Drawing.Color.FromArgb(c[0], c[1], c[2]);
    }
    public static string ColorText(Color c) => c.A == 255 ? $"{c.R},{c.G},{c.B}" : $"{c.R},{c.G},{c.B},{c.A}";
  }

  internal static partial class TextForm
  {
    static Dictionary<string, MethodInfo> readers;
    static List<MethodInfo> writers;
    static void Discover()
    {
      if (readers != null) return;
      readers = new Dictionary<string, MethodInfo>();
      writers = new List<MethodInfo>();
      foreach (var t in typeof(TextForm).Assembly.GetTypes())
        foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
          var a = m.GetCustomAttribute<TextFormAttribute>();
          if (a != null) readers[a.Keyword] = m;
          if (m.GetCustomAttribute<TextFormWriterAttribute>() != null) writers.Add(m);
        }
      writers.Sort((x, y) => x.GetCustomAttribute<TextFormWriterAttribute>().Order.CompareTo(y.GetCustomAttribute<TextFormWriterAttribute>().Order));
    }

    /// <summary>Reads lines into the document; importing merges layers and gives new ids where taken.</summary>
    public static void Read(RhinoDoc doc, IEnumerable<string> lines, bool importing = false)
    {
      Discover();
      int n = 0;
      foreach (var raw in lines)
      {
        n++;
        var text = raw.Trim();
        if (text.Length == 0 || text.StartsWith("#")) continue;
        var line = new TextLine(text) { Doc = doc, Importing = importing };
        if (!readers.TryGetValue(line.Keyword, out var m)) throw new FormatException($"line {n}: unknown keyword '{line.Keyword}'");
        try
        {
          var result = m.Invoke(null, new object[] { line });
          if (result is GeometryBase g) AddObject(doc, line, g);
        }
        catch (TargetInvocationException e) { throw new FormatException($"line {n}: {e.InnerException.Message}", e.InnerException); }
      }
      if (doc.Layers.Count == 0) doc.Layers.Add(new Layer { Name = "Default" });
    }

    public static IEnumerable<string> Write(RhinoDoc doc, bool selectedOnly)
    {
      Discover();
      yield return "# Rhino stand-in document (text form)";
      selectedOnlyWrite = selectedOnly;
      foreach (var w in writers)
        foreach (var l in (IEnumerable<string>)w.Invoke(null, new object[] { doc })) yield return l;
      selectedOnlyWrite = false;
    }
    [ThreadStatic] static bool selectedOnlyWrite;

    static void AddObject(RhinoDoc doc, TextLine l, GeometryBase g)
    {
      var a = new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex };
      if (l.Has("layer"))
      {
        int li = doc.Layers.FindByFullPath(l.Get("layer"), -1);
        if (li < 0) li = doc.Layers.FindName(l.Get("layer"))?.Index ?? AddLayerPath(doc, l.Get("layer"));
        a.LayerIndex = li;
      }
      a.Name = l.Get("name", "");
      if (l.Has("color")) { a.ObjectColor = l.Color("color", Color.Black); a.ColorSource = ObjectColorSource.ColorFromObject; }
      if (l.Has("colorsource")) a.ColorSource = (ObjectColorSource)Enum.Parse(typeof(ObjectColorSource), l.Get("colorsource"), true);
      a.WireDensity = l.Int("wire", 1);
      a.MaterialIndex = l.Int("material", -1);
      if (l.Has("materialsource")) a.MaterialSource = (ObjectMaterialSource)Enum.Parse(typeof(ObjectMaterialSource), l.Get("materialsource"), true);
      if (l.Has("mode")) a.Mode = (ObjectMode)Enum.Parse(typeof(ObjectMode), l.Get("mode"), true);
      if (l.Has("group"))
        foreach (var gname in l.Get("group").Split(','))
          a.AddToGroup(doc.Groups.Find(gname) is int gi && gi >= 0 ? gi : doc.Groups.Add(gname));
      foreach (var kv in l.Named.Where(kv => kv.Key.StartsWith("user.", StringComparison.OrdinalIgnoreCase)))
        a.SetUserString(kv.Key.Substring(5), kv.Value);
      foreach (var kv in l.Named.Where(kv => kv.Key.StartsWith("geo.", StringComparison.OrdinalIgnoreCase))) g.SetUserString(kv.Key.Substring(4), kv.Value);
      if (l.Has("block"))
      {
        var idef = doc.InstanceDefinitions.Find(l.Get("block")) ?? throw new FormatException("no block " + l.Get("block"));
        var o = RhinoObject.Create(doc, g, a);
        o.IsInstanceDefinitionGeometry = true;
        if (Guid.TryParse(l.Get("id"), out var bid)) o.Id = bid;
        a.ObjectId = o.Id;
        idef.Objects.Add(o);
        return;
      }
      var obj = doc.Objects.AddObject(g, a, l.Bool("reference", false));
      if (Guid.TryParse(l.Get("id"), out var id) && (!l.Importing || doc.Objects.FindId(id) == null)) { obj.Id = id; obj.DocAttributes.ObjectId = id; }
      if (l.Bool("selected", false)) obj.Selected = true;
    }

    /// <summary>Finds or adds the layers of a path "Parent::Child".</summary>
    internal static int AddLayerPath(RhinoDoc doc, string path)
    {
      int index = doc.Layers.FindByFullPath(path, -1);
      if (index >= 0) return index;
      var parts = path.Split(new[] { "::" }, StringSplitOptions.None);
      Guid parent = Guid.Empty;
      if (parts.Length > 1) parent = doc.Layers[AddLayerPath(doc, string.Join("::", parts.Take(parts.Length - 1)))].Id;
      return doc.Layers.Add(new Layer { Name = parts.Last(), ParentLayerId = parent });
    }

    static string Attributes(RhinoDoc doc, RhinoObject o)
    {
      var a = o.DocAttributes;
      var sb = new StringBuilder();
      sb.Append(" id=").Append(o.Id);
      if (!string.IsNullOrEmpty(a.Name)) sb.Append(" name=").Append(TextLine.Quote(a.Name));
      var layer = doc.Layers[a.LayerIndex];
      if (layer != null) sb.Append(" layer=").Append(TextLine.Quote(layer.FullPath));
      if (a.ColorSource == ObjectColorSource.ColorFromObject) sb.Append(" color=").Append(TextLine.ColorText(a.ObjectColor));
      else if (a.ColorSource != ObjectColorSource.ColorFromLayer) sb.Append(" colorsource=").Append(a.ColorSource);
      if (a.WireDensity != 1) sb.Append(" wire=").Append(a.WireDensity);
      if (a.MaterialIndex >= 0) sb.Append(" material=").Append(a.MaterialIndex);
      if (a.MaterialSource != ObjectMaterialSource.MaterialFromLayer) sb.Append(" materialsource=").Append(a.MaterialSource);
      if (a.Mode != ObjectMode.Normal) sb.Append(" mode=").Append(a.Mode);
      if (a.Groups.Count > 0) sb.Append(" group=").Append(TextLine.Quote(string.Join(",", a.Groups.Select(i => doc.Groups[i]?.Name))));
      foreach (string k in a.UserStrings.AllKeys) sb.Append(" user.").Append(k.Contains(" ") ? TextLine.Quote(k) : k).Append('=').Append(TextLine.Quote(a.UserStrings[k]));
      foreach (string k in o.DocGeometry.UserStrings.AllKeys) sb.Append(" geo.").Append(k).Append('=').Append(TextLine.Quote(o.DocGeometry.UserStrings[k]));
      if (o.IsReference) sb.Append(" reference=true");
      return sb.ToString();
    }

    [TextFormWriter(0)]
    static IEnumerable<string> WriteHeader(RhinoDoc doc)
    {
      yield return "units " + doc.ModelUnitSystem;
      yield return "tolerance " + doc.ModelAbsoluteTolerance.ToString("R", CultureInfo.InvariantCulture);
      if (!string.IsNullOrEmpty(doc.Notes)) yield return "notes " + TextLine.Quote(doc.Notes);
      foreach (string k in doc.Strings.Values.AllKeys) yield return "string " + TextLine.Quote(k) + " " + TextLine.Quote(doc.Strings.Values[k]);
    }
    [TextForm("units")] static void ReadUnits(TextLine l) => l.Doc.ModelUnitSystem = (UnitSystem)Enum.Parse(typeof(UnitSystem), l.Arg(0), true);
    [TextForm("tolerance")] static void ReadTolerance(TextLine l) => l.Doc.ModelAbsoluteTolerance = l.Double(0);
    [TextForm("notes")] static void ReadNotes(TextLine l) => l.Doc.Notes = l.Arg(0);
    [TextForm("string")] static void ReadString(TextLine l) { if (!l.Importing) l.Doc.Strings.SetString(l.Arg(0), l.Arg(1)); }

    [TextFormWriter(10)]
    static IEnumerable<string> WriteLayers(RhinoDoc doc)
    {
      foreach (var layer in doc.Layers.Where(l => l.ReferenceModelSerialNumber == 0))
      {
        var parent = layer.ParentLayerId == Guid.Empty ? null : doc.Layers.FindId(layer.ParentLayerId);
        yield return "layer " + TextLine.Quote(layer.Name) + (parent != null ? " parent=" + TextLine.Quote(parent.FullPath) : "")
          + " id=" + layer.Id + " color=" + TextLine.ColorText(layer.Color) + (layer.IsVisible ? "" : " visible=false")
          + (layer.IsLocked ? " locked=true" : "") + (layer.Index == doc.Layers.CurrentLayerIndex ? " current=true" : "")
          + (layer.IsReference ? " reference=true" : "")
          + string.Concat(layer.UserStrings.AllKeys.Select(k => " user." + k + "=" + TextLine.Quote(layer.UserStrings[k])));
      }
    }
    [TextForm("layer")]
    static void ReadLayer(TextLine l)
    {
      var doc = l.Doc;
      string path = l.Has("parent") ? l.Get("parent") + "::" + l.Arg(0) : l.Arg(0);
      int index = doc.Layers.FindByFullPath(path, -1);
      if (index < 0)
      {
        var parent = l.Has("parent") ? doc.Layers[AddLayerPath(doc, l.Get("parent"))].Id : Guid.Empty;
        var layer = new Layer { Name = l.Arg(0), ParentLayerId = parent };
        if (Guid.TryParse(l.Get("id"), out var id) && doc.Layers.FindId(id) == null) layer.Id = id;
        index = doc.Layers.Add(layer);
      }
      else if (l.Importing) return;
      var lay = doc.Layers[index];
      lay.Color = l.Color("color", lay.Color);
      lay.IsVisible = l.Bool("visible", true);
      lay.IsLocked = l.Bool("locked", false);
      lay.IsReference = l.Bool("reference", false);
      foreach (var kv in l.Named.Where(kv => kv.Key.StartsWith("user.", StringComparison.OrdinalIgnoreCase))) lay.SetUserString(kv.Key.Substring(5), kv.Value);
      if (l.Bool("current", false) && !l.Importing) doc.Layers.SetCurrentLayerIndex(index, true);
    }

    [TextFormWriter(20)]
    static IEnumerable<string> WriteGroupsAndBlocks(RhinoDoc doc)
    {
      foreach (var g in doc.Groups) yield return "group " + TextLine.Quote(g.Name);
      foreach (var idef in doc.InstanceDefinitions)
      {
        yield return "block " + TextLine.Quote(idef.Name) + " id=" + idef.Id + (idef.Description != "" ? " description=" + TextLine.Quote(idef.Description) : "");
        foreach (var o in idef.Objects) yield return o.DocGeometry.ToText() + Attributes(doc, o) + " block=" + TextLine.Quote(idef.Name);
      }
    }
    [TextForm("group")] static void ReadGroup(TextLine l) { if (l.Doc.Groups.Find(l.Arg(0)) < 0) l.Doc.Groups.Add(l.Arg(0)); }
    [TextForm("block")]
    static void ReadBlock(TextLine l)
    {
      if (l.Doc.InstanceDefinitions.Find(l.Arg(0)) != null) return;
      int i = l.Doc.InstanceDefinitions.Add(l.Arg(0), l.Get("description", ""), Point3d.Origin, new GeometryBase[0]);
      if (Guid.TryParse(l.Get("id"), out var id) && RhinoDoc.FindInstanceDefinition(id) == null) l.Doc.InstanceDefinitions[i].Id = id;
    }
    [TextForm("instance")]
    static GeometryBase ReadInstance(TextLine l)
    {
      var idef = l.Doc.InstanceDefinitions.Find(l.Arg(0)) ?? throw new FormatException("no block " + l.Arg(0));
      var x = Transform.Identity;
      if (l.Has("xform")) Transform.TryParse(l.Get("xform"), out x);
      if (l.Has("at")) x = Transform.Translation(new Vector3d(l.Point("at", Point3d.Origin)));
      return new InstanceReferenceGeometry(idef.Id, x);
    }

    [TextFormWriter(30)]
    static IEnumerable<string> WriteObjects(RhinoDoc doc)
    {
      foreach (var o in doc.Objects.All.Where(o => !o.IsDeleted && o.ReferenceModelSerialNumber == 0 && (!selectedOnlyWrite || o.Selected)))
        yield return o.DocGeometry.ToText() + Attributes(doc, o);
    }
  }
}
