/*
 * Drives the plug-in's area commands against scenes built from text, then checks TSV files, grid
 * rows, clipboard text, a saved PNG and command output. Write and InUnsaved supply extra model
 * files and a never-saved document. All, Window, Find and Rows search the open forms. Xdotool
 * pumps the message loop while external input arrives. When hooks Application.Idle so that a modal
 * window can be answered from inside its own loop, which is why it is set up before the command
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using swf = System.Windows.Forms;

namespace Corgi.Tests
{
  /// <summary>Area exports, the Area Schedule and Area Compare panels, ZBuffer and ImportNamedViewSelected.</summary>
  public class AreaTests
  {
    // Meters; a worksession model "annex.3dm" attached: its layers come in under a reference layer of that name.
    static readonly string Annex = Write("annex.3dm", "layer \"Offices\"\nhatch 0,0,6 2,0,6 2,2,6 0,2,6 name=h3 layer=Offices user.Building=A id=6d1f3c52-4b8e-4f7a-9a55-0c2f1f6a0b31\n");
    /// <summary>
    /// Worked areas: h1 is 10×5 = 50 at elevation 0; h2 is 4×4 less a 1×1 hole, 16 − 1 = 15, at 3;
    /// the annex hatch is 2×2 = 4 at 6. b1 has a 3×2 floor and a 2×2 wall, so 6 + 4 = 10. Layer
    /// totals are Rooms 50 + 15 = 65 and all 65 + 4 = 69.
    /// </summary>
    static readonly string Plan = @"units Meters
layer ""Plan""
layer ""Rooms"" parent=""Plan"" color=128,128,128
hatch 0,0,0 10,0,0 10,5,0 0,5,0 name=h1 layer=""Plan::Rooms"" user.""Program Category""=Office user.""Room Name""=R101 user.Building=A user.Phase=1
hatch 0,0,3 4,0,3 4,4,3 0,4,3 | 1,1,3 2,1,3 2,2,3 1,2,3 name=h2 layer=""Plan::Rooms"" user.Building=B user.Phase=2
attach """ + Annex + @"""
brep 0,0,0 3,0,0 3,2,0 0,2,0 / 0,0,0 0,2,0 0,2,2 0,0,2 name=b1 layer=Plan user.""Room Name""=Lobby
";
    static string Write(string name, string text)
    {
      // A GUID-named folder for each call keeps same-named files from different tests apart.
      var dir = Path.Combine(Path.GetTempPath(), "corgi-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, name), text);
      return Path.Combine(dir, name);
    }
    static readonly string Today = DateTime.Now.ToString("yyyyMMdd");

    /// <summary>Runs the lines in a document never saved that holds the session's objects.</summary>
    static void InUnsaved(Session s, string lines)
    {
      // The document has no path, so commands take their unsaved-document route. Its objects come
      // from importing the session's file, and any selection the import leaves is cleared so that
      // only the scripted names pick.
      var unsaved = Rhino.RhinoDoc.Create(null);
      unsaved.Import(s.Doc.Path);
      unsaved.Objects.UnselectAll();
      Rhino.CommandLine.Run(unsaved, new StringReader(lines));
      unsaved.Dispose();
    }

    /// <summary>
    /// Depth-first, with each control yielded before its descendants.
    /// </summary>
    static IEnumerable<swf.Control> All(swf.Control c) => c.Controls.Cast<swf.Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    static swf.Form Window(string title) => swf.Application.OpenForms.Cast<swf.Form>().Single(f => f.Text == title);
    static T Find<T>(swf.Form f, string text = null) where T : swf.Control => All(f).OfType<T>().First(c => text == null || c.Text == text);
    /// <summary>
    /// Cells are joined by '|'; string.Join writes null as nothing, so empty cells show as "||".
    /// </summary>
    static string[] Rows(swf.Form f) => Find<swf.DataGridView>(f).Rows.Cast<swf.DataGridViewRow>()
      .Select(r => string.Join("|", r.Cells.Cast<swf.DataGridViewCell>().Select(c => c.Value))).ToArray();

    /// <summary>Runs the window loop while a person's xdotool keys or clicks reach the windows, then a little longer.</summary>
    static void Xdotool(string args)
    {
      var p = Process.Start("xdotool", args);
      // i advances only after xdotool has exited, so events are pumped while it runs and for 30
      // more passes of about 10 ms each.
      for (int i = 0; !p.HasExited || i < 30; i += p.HasExited ? 1 : 0) { swf.Application.DoEvents(); Thread.Sleep(10); }
    }

    /// <summary>Acts on the window with this title once it shows (a modal dialog runs its own loop).</summary>
    static void When(string title, Action<swf.Form> act)
    {
      EventHandler idle = null;
      // Removes itself before calling act, so act runs once; the Visible test skips a form not yet
      // shown.
      idle = (o, e) =>
      {
        var f = swf.Application.OpenForms.Cast<swf.Form>().FirstOrDefault(x => x.Text == title && x.Visible);
        if (f == null) return;
        swf.Application.Idle -= idle;
        act(f);
      };
      swf.Application.Idle += idle;
    }

    [Fact]
    public void ExportAreasWritesThePickedBrepsToTheFileChosen()
    {
      var s = new Session(Plan);
      var file = Path.Combine(s.Folder, "areas");
      s.Then("ExportAreas", "b1", file);
      Assert.Contains("file saved at " + file + ".tsv", s.Output);
      Assert.Equal(new[] { "Program Category\tRoom Name\tArea (m)\tElevation\tBuilding\tPhase\tFilename\tLayer\tDate Updated", "\tLobby\t10\t0\t\t\tmodel\tPlan\t" + Today },
        File.ReadAllText(file + ".tsv").Split(new[] { "\r\n" }, StringSplitOptions.None));
      // a document never saved has no folder or name to offer: the file goes where the person chooses
      InUnsaved(s, "ExportAreas\nb1\n" + file + "2\n");
      Assert.Contains("\tLobby\t10\t0\t", File.ReadAllText(file + "2.tsv"));
    }

    [Fact]
    public void ExportHatchesScriptedWritesEveryHatchToTheTsvFolderNamingReferenceModels()
    {
      var s = Session.Run(Plan, "-ExportHatches");
      var lines = File.ReadAllText(Path.Combine(s.Folder, "tsv", "model.tsv")).Split(new[] { "\r\n" }, StringSplitOptions.None);
      // Only hatches are written, not b1. The annex hatch is named by its reference model "annex"
      // and its own layer Offices, not the full reference path.
      Assert.Equal(new[] { "Office\tR101\t50\t0\tA\t1\tmodel\tRooms\t" + Today, "\t\t15\t3\tB\t2\tmodel\tRooms\t" + Today, "\t\t4\t6\tA\t\tannex\tOffices\t" + Today }, lines.Skip(1));
      // a document never saved: the picked hatch goes to the file the person chooses
      InUnsaved(s, "ExportHatches\nh1\n" + Path.Combine(s.Folder, "unsaved") + "\n");
      Assert.Contains("Office\tR101\t50\t0\tA\t1\t", File.ReadAllText(Path.Combine(s.Folder, "unsaved.tsv")));
    }

    [Fact]
    public void ExportAreaScheduleFromFilesJoinsTheChosenFilesInTheDocumentsUnits()
    {
      var s = new Session(Plan);
      var other = Path.Combine(s.Folder, "b.3dm");
      // The model is in millimetres: its 1000×2000 hatch at z = 1000 must come out as area 2 and
      // elevation 1 in metres.
      File.WriteAllText(other, "units Millimeters\nlayer \"Unit\" parent=\"Site::Zone::Block\"\nhatch 0,0,1000 1000,0,1000 1000,2000,1000 0,2000,1000 layer=\"Site::Zone::Block::Unit\"\n");
      // a person types both names into the Windows Forms file dialog and presses Enter
      Session.AnswerDialog("Select Files", $"\"{s.Doc.Path}\" \"{other}\"");
      s.Then("ExportAreaScheduleFromFiles");
      var lines = File.ReadAllText(Path.Combine(s.Folder, "model.tsv")).Split(new[] { "\r\n" }, StringSplitOptions.None);
      Assert.Equal(12, lines[0].Split('\t').Length);
      Assert.Equal(4, lines.Length);
      // Nine columns plus three parent layers, listed nearest first: Block, Zone, Site.
      Assert.Equal("\t\t2\t1\t\t\tb\tUnit\t" + Today + "\tBlock\tZone\tSite", lines[3]);
    }

    [Fact]
    public void AreaScheduleRegroupsByTheClickedHeaderUpdatesAndCopies()
    {
      var s = Session.Run(Plan, "AreaSchedule");
      var form = Window("Area Schedule");
      try
      {
        Xdotool("sleep 0.3"); // the window shows and lays out
        Assert.Equal(new[] { "65|Rooms|Plan||||||", "4|Offices|annex.3dm||||||", "69|Grand Total|||||||" }, Rows(form));
        Action<string> click = column => // the panel builds a new grid at each regrouping
        {
          // Looked up on each click, not captured once. Row index −1 gives the header cell, its
          // centre becomes a screen point, and --sync waits for the pointer to arrive.
          var grid = Find<swf.DataGridView>(form);
          var header = grid.GetCellDisplayRectangle(grid.Columns[column].Index, -1, false);
          var at = grid.PointToScreen(new Point(header.X + header.Width / 2, header.Y + header.Height / 2));
          Xdotool($"mousemove --sync {at.X} {at.Y} click 1");
        };
        click("building");
        // By building: A = 50 + 4 = 54, B = 15.
        Assert.Equal(new[] { "54||||||A||", "15||||||B||", "69|Grand Total|||||||" }, Rows(form));
        click("elevation");
        s.Doc.Objects.Delete(s.Named("h2"), true);
        Find<swf.Button>(form, "Update").PerformClick();
        // By elevation, after Update rereads the document without h2: 50 at 0, 4 at 6, total 54.
        Assert.Equal(new[] { "50||||||||0", "4||||||||6", "54|Grand Total|||||||" }, Rows(form));
        Find<swf.Button>(form, "Copy").PerformClick();
        Assert.Equal("Area (m)\tLayer Name\tLayer Parent 1\tLayer Parent 2\tLayer Parent 3\tRoom Name\tBuilding\tPhase\tElevation\t" + Environment.NewLine
          + "50\t\t\t\t\t\t\t\t0\t" + Environment.NewLine + "4\t\t\t\t\t\t\t\t6\t" + Environment.NewLine + "54\tGrand Total\t\t\t\t\t\t\t\t" + Environment.NewLine, swf.Clipboard.GetText());
      }
      finally { form.Close(); }
    }

    [Fact]
    public void AreaCompareOpensItsOwnPanelOfLayerTotalsWithElevations()
    {
      var s = Session.Run(Plan, "AreaCompare");
      var form = Window("Area Compare");
      try
      {
        // Per layer: Rooms 65, the annex layer Offices 4 at elevation 6, total 69.
        Assert.Equal(new[] { "65|Rooms|R101|A||0", "4|Offices||A||6", "69|Grand Total||||0" }, Rows(form));
        s.Doc.Objects.Delete(s.Named("h3"), true);
        Find<swf.Button>(form, "Refresh").PerformClick();
        Assert.Equal(new[] { "65|Rooms|R101|A||0", "65|Grand Total||||0" }, Rows(form));
      }
      finally { form.Close(); }
    }

    [Fact]
    public void ZBufferThresholdsAndInvertsTheViewAndSavesIt()
    {
      var s = new Session(Plan);
      var png = Path.Combine(s.Folder, "z.png");
      // Set up before the command starts, as the window must be answered while the command waits
      // on it.
      When("ZBuffer", form =>
      {
        All(form).OfType<swf.TrackBar>().First().Value = 60;
        Find<swf.CheckBox>(form, "Invert").Checked = true;
        Find<swf.Button>(form, "Save").PerformClick();
        form.Close();
      });
      s.Then("ZBuffer", png);
      // what the view showed: below 0.6 brightness turns black, then every pixel is inverted
      using (var view = s.Doc.Views.ActiveView.CaptureToBitmap())
      using (var saved = new Bitmap(png))
        for (int x = 0; x < view.Width; x += 2)
          for (int y = 0; y < view.Height; y += 2)
          {
            var c = view.GetPixel(x, y);
            // Every second pixel in each direction is checked. Example: (100, 120, 140) peaks at
            // 140 < 153, so it turns black and must be saved white; (200, 100, 50) stays and must
            // be saved as (55, 155, 205).
            if (Math.Max(c.R, Math.Max(c.G, c.B)) < 0.6 * 255) c = Color.Black;
            Assert.Equal(Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B).ToArgb(), saved.GetPixel(x, y).ToArgb());
          }
    }

    [Fact]
    public void ImportNamedViewSelectedListsTheNamedViewsOfTheChosenFile()
    {
      var s = new Session("");
      var other = Path.Combine(s.Folder, "views.3dm");
      File.WriteAllText(other, "namedview \"North\"\nnamedview \"Plan 1\"\n");
      string[] labels = null;
      int checkBoxes = 0;
      When("My Dialog", form =>
      {
        // Read before OK, since the dialog is gone once the command returns.
        labels = All(form).OfType<swf.Label>().Select(l => l.Text).ToArray();
        checkBoxes = All(form).OfType<swf.CheckBox>().Count();
        Find<swf.Button>(form, "OK").PerformClick();
      });
      s.Then("ImportNamedViewSelected", other);
      Assert.Equal(new[] { "North", "Plan 1" }, labels);
      Assert.Equal(2, checkBoxes); // one for each named view
      Assert.Contains("named views imported", s.Output);
      s.Then("ImportNamedViewSelected", Path.Combine(s.Folder, "missing.3dm")); // a file that can't be opened
      Assert.Contains("ImportNamedViewSelected failed.", s.Output);
    }
  }
}
