using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Corgi.Tests
{
  /// <summary>Runs commands the way the start does: the plug-in loaded, a document opened, typed lines fed.</summary>
  public sealed class Session
  {
    static Session() => CommandLine.LoadPlugIn(typeof(global::Corgi.Corgi).Assembly.Location);

    public RhinoDoc Doc { get; private set; }
    public string Output { get; private set; }
    public string Folder { get; }

    public Session(string document)
    {
      Folder = Path.Combine(Path.GetTempPath(), "corgi-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Folder);
      File.WriteAllText(Path.Combine(Folder, "model.3dm"), document);
      Doc = RhinoDoc.Open(Path.Combine(Folder, "model.3dm"), out _);
    }

    public static Session Run(string document, params string[] lines) => new Session(document).Then(lines);

    /// <summary>Feeds the lines to the command line and keeps what it printed.</summary>
    public Session Then(params string[] lines)
    {
      var old = Console.Out;
      var output = new StringWriter();
      Console.SetOut(output);
      try { CommandLine.Run(Doc, new StringReader(string.Join("\n", lines) + "\n")); }
      finally { Console.SetOut(old); }
      Output = output.ToString();
      return this;
    }

    public RhinoObject Named(string name) => Doc.Objects.Single(o => o.Attributes.Name == name);
    public RhinoObject[] Added => Doc.Objects.Where(o => o.Attributes.Name == "").ToArray();
    public string[] Selected => Doc.Objects.GetSelectedObjects(false, false).Select(o => o.Attributes.Name).OrderBy(n => n).ToArray();
  }
}
