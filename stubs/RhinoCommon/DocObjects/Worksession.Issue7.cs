// Stand-in of RhinoCommon for Corgi: a worksession's reference models. Their objects come into
// the document as reference objects, with their own ids and the model's serial number;
// `-Worksession Refresh` reads the models again.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino.DocObjects
{
  public abstract partial class ModelComponent
  {
    public uint ReferenceModelSerialNumber { get; internal set; }
  }

  public partial class RhinoObject : ModelComponent { }

  public partial class Worksession
  {
    static uint serials = 100;
    internal readonly Dictionary<uint, string> Models = new Dictionary<uint, string>();
    public string[] ModelPaths => Models.Values.ToArray();
    public string ModelPathFromSerialNumber(uint modelSerialNumber) => Models.TryGetValue(modelSerialNumber, out var p) ? p : null;

    internal void Attach(RhinoDoc doc, string path)
    {
      uint serial = Models.FirstOrDefault(m => m.Value == path).Key;
      if (serial == 0) Models[serial = ++serials] = path;
      Load(doc, serial, path);
    }
    /// <summary>Replaces the model's reference objects (and any with the same ids) by those in its file.</summary>
    internal void Load(RhinoDoc doc, uint serial, string path)
    {
      var model = RhinoDoc.OpenHeadless(path);
      if (model == null) return;
      foreach (var o in doc.Objects.All.Where(o => o.ReferenceModelSerialNumber == serial || o.IsReference && model.Objects.FindId(o.Id) != null).ToList()) doc.Objects.Purge(o);
      foreach (var o in model.Objects)
      {
        var a = o.Attributes.Duplicate();
        a.LayerIndex = TextForm.AddLayerPath(doc, model.Layers[o.Attributes.LayerIndex]?.FullPath ?? "Default");
        var r = doc.Objects.AddObject(o.Geometry, a, true);
        r.Id = r.Attributes.ObjectId = o.Id;
        r.ReferenceModelSerialNumber = serial;
      }
    }
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    Worksession worksession;
    public Worksession Worksession => worksession ?? (worksession = new Worksession());
  }

  internal static partial class TextForm
  {
    [TextFormWriter(35)]
    static IEnumerable<string> WriteWorksession(RhinoDoc doc) => doc.Worksession.ModelPaths.Select(p => "worksession " + TextLine.Quote(p));
    /// <summary>A reference model; a relative path is taken from the document's folder.</summary>
    [TextForm("worksession")]
    static void ReadWorksession(TextLine l)
    {
      if (!l.Importing) l.Doc.Worksession.Attach(l.Doc, System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(l.Doc.Path ?? "./"), l.Arg(0))));
    }
  }

  public static partial class CommandLine
  {
    [BuiltInCommand("Worksession")]
    static Result Worksession(RhinoDoc doc, RunMode mode)
    {
      var option = ReadLine("Worksession option (Refresh)");
      if (option == null || !"Refresh".StartsWith(option.TrimStart('_'), StringComparison.OrdinalIgnoreCase) || option.TrimStart('_').Length == 0) return Result.Cancel;
      foreach (var m in doc.Worksession.Models.ToList()) doc.Worksession.Load(doc, m.Key, m.Value);
      Console.WriteLine("Worksession refreshed: " + doc.Worksession.Models.Count + " model(s).");
      return Result.Success;
    }
  }
}
