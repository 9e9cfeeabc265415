using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using System.Windows.Forms;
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

    /// <summary>
    /// A person answers the next Windows Forms file dialog whose title starts so: writes the text into its
    /// name box and clicks its accept button.
    /// </summary>
    public static void AnswerDialog(string title, string text)
    {
      EventHandler idle = null;
      idle = (o, e) =>
      {
        var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text.StartsWith(title));
        var box = form == null ? null : Controls(form).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle != ComboBoxStyle.DropDownList);
        if (box == null || !(form.AcceptButton is IButtonControl accept)) return;
        Application.Idle -= idle;
        box.Focus();
        box.Text = text;
        accept.PerformClick();
      };
      Application.Idle += idle;
    }

    static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));

    public RhinoObject Named(string name) => Doc.Objects.Single(o => o.Attributes.Name == name);
    public RhinoObject[] Added => Doc.Objects.Where(o => o.Attributes.Name == "").ToArray();
    public string[] Selected => Doc.Objects.GetSelectedObjects(false, false).Select(o => o.Attributes.Name).OrderBy(n => n).ToArray();
  }
}
