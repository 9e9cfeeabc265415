// Stand-in of RhinoCommon for Corgi: worksessions. A document attaches other .3dm files (text form
// `attach "path"`, or `-Worksession Attach path`); their layers and objects come in as reference
// ones, under a top layer named after the file, and are not written with the document.
// `-Worksession Refresh` reloads them. Headless documents keep the attach lines but load nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino.DocObjects
{
  public abstract partial class ModelComponent
  {
    internal ModelComponent() { }
    /// <summary>The worksession model an object or layer comes from; 0 for the document's own.</summary>
    public uint ReferenceModelSerialNumber { get; internal set; }
  }
  public partial class RhinoObject : ModelComponent { }
  public partial class Layer : ModelComponent { }

  public partial class Worksession
  {
    static uint serials;
    readonly RhinoDoc doc;
    internal readonly List<(uint Serial, string Path)> Models = new List<(uint, string)>();
    internal Worksession(RhinoDoc doc) { this.doc = doc; }
    public string[] ModelPaths => Models.Select(m => m.Path).ToArray();
    public int ModelCount => Models.Count;
    public string ModelPathFromSerialNumber(uint modelSerialNumber) => Models.FirstOrDefault(m => m.Serial == modelSerialNumber).Path;

    internal void Attach(string path)
    {
      path = System.IO.Path.GetFullPath(path);
      if (Models.Any(m => m.Path == path)) return;
      Models.Add((++serials, path));
      if (!doc.IsHeadless) Load(Models.Last());
    }
    internal void Refresh() { foreach (var m in Models) Load(m); }

    /// <summary>Replaces the model's reference objects with those of its file; its layers go under a layer named after the file.</summary>
    void Load((uint Serial, string Path) m)
    {
      foreach (var o in doc.Objects.All.Where(o => o.ReferenceModelSerialNumber == m.Serial).ToList()) doc.Objects.Purge(o);
      var src = RhinoDoc.OpenHeadless(m.Path);
      if (src == null) { RhinoApp.WriteLine("Worksession model not found: " + m.Path); return; }
      if (doc.Layers.Count == 0) doc.Layers.Add(new Layer { Name = "Default" });
      var top = System.IO.Path.GetFileName(m.Path);
      var layers = new Dictionary<int, int>();
      foreach (var l in src.Layers)
      {
        var path = top + "::" + l.FullPath;
        bool isNew = doc.Layers.FindByFullPath(path, -1) < 0;
        var layer = doc.Layers[layers[l.Index] = TextForm.AddLayerPath(doc, path)];
        if (isNew) { layer.Color = l.Color; layer.IsVisible = l.IsVisible; }
        for (; layer != null; layer = doc.Layers.FindId(layer.ParentLayerId)) { layer.IsReference = true; layer.ReferenceModelSerialNumber = m.Serial; }
      }
      foreach (var s in src.Objects)
      {
        var a = s.DocAttributes.Duplicate();
        a.LayerIndex = layers.TryGetValue(a.LayerIndex, out var li) ? li : layers.Values.First();
        var o = doc.Objects.AddObject(s.DocGeometry, a, true);
        o.Id = a.ObjectId = s.Id;
        o.ReferenceModelSerialNumber = m.Serial;
      }
    }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    /// <summary>Removes the document's own objects (not the worksession's reference ones).</summary>
    public void Clear() => All.RemoveAll(o => !o.IsReference);
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    Worksession worksession;
    public Worksession Worksession => worksession ?? (worksession = new Worksession(this));
  }

  internal static partial class TextForm
  {
    [TextFormWriter(40)]
    static IEnumerable<string> WriteWorksession(RhinoDoc doc) => doc.Worksession.Models.Select(m => "attach " + TextLine.Quote(m.Path));
    [TextForm("attach")]
    static void ReadAttach(TextLine l)
    {
      if (l.Importing) return;
      var dir = l.Doc.Path == null ? "" : System.IO.Path.GetDirectoryName(l.Doc.Path);
      l.Doc.Worksession.Attach(System.IO.Path.Combine(dir, l.Arg(0)));
    }
  }

  public static partial class CommandLine
  {
    /// <summary>-Worksession: Attach (a path) and Refresh, until Enter.</summary>
    [BuiltInCommand("Worksession")]
    static Result Worksession(RhinoDoc doc, RunMode mode)
    {
      while (true)
      {
        var option = ReadLine("Worksession option (Attach Refresh)")?.TrimStart('_');
        if (option == null) return Result.Cancel;
        if (option.Length == 0) return Result.Success;
        if ("Refresh".StartsWith(option, StringComparison.OrdinalIgnoreCase))
        {
          doc.Worksession.Refresh();
          Console.WriteLine($"{doc.Worksession.ModelCount} worksession models refreshed.");
        }
        else if ("Attach".StartsWith(option, StringComparison.OrdinalIgnoreCase))
        {
          var path = ReadLine("File to attach");
          if (path == null) return Result.Cancel;
          if (File.Exists(path)) doc.Worksession.Attach(path); else Console.WriteLine("No file " + path);
        }
        else Console.WriteLine("Unknown option: " + option);
      }
    }
  }
}
