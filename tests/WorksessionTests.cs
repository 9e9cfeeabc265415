/*
 * Tests that drive worksession commands through a scripted session and check the results by
 * reopening model files headless and comparing sorted object names. Each test writes its model
 * text into the session's folder and then feeds command-line answers in order, where an empty
 * string ends a prompt or a selection. While commands run, the folder is the current directory, so
 * relative names and the C:\temp\ paths the commands use resolve inside it. Every change to the
 * current directory is undone in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Corgi.Tests
{
  /// <summary>Worksessions and central files: reference models, check-out, merge and sync.</summary>
  public class WorksessionTests
  {
    /// <summary>
    /// w1 sits on the nested layer Walls::Inner, so check-out can be shown to keep the full layer
    /// path, while w2 on the top layer stays behind in the central file.
    /// </summary>
    const string Central = "layer \"Default\" current=true\nlayer \"Walls\"\nlayer \"Inner\" parent=\"Walls\"\n"
      + "line 0,0,0 1,0,0 name=w1 layer=\"Walls::Inner\" id=11111111-0000-0000-0000-000000000000\n"
      + "line 0,0,0 0,1,0 name=w2 layer=Walls id=22222222-0000-0000-0000-000000000000\n";

    /// <summary>A session in its own folder, which is also the working folder (the code's C:\temp\ paths land there).</summary>
    static Session InFolder(string document, Action<string> files, params string[] lines)
    {
      // The files callback runs after the session folder exists but before any command, so input
      // files are already in place when the commands look for them.
      var s = new Session(document);
      files(s.Folder);
      var cwd = Environment.CurrentDirectory;
      // Restoring the old directory in finally keeps a failing command from leaving later tests in
      // the wrong folder.
      Environment.CurrentDirectory = s.Folder;
      try { return s.Then(lines); }
      finally { Environment.CurrentDirectory = cwd; }
    }

    /// <summary>
    /// Sorting makes the comparisons independent of the order in which objects are stored.
    /// </summary>
    static string[] Names(string path) => RhinoDoc.OpenHeadless(path).Objects.Select(o => o.Name).OrderBy(n => n).ToArray();

    [Fact]
    public void SyncCheckOutMovesThePickedReferenceObjectsFromTheCentralFileIntoTheLocalOne()
    {
      // The script attaches central.3dm, ends the worksession prompt with an empty answer, and
      // then checks out w1.
      var s = InFolder("point 0,0,0 name=mine", f => File.WriteAllText(Path.Combine(f, "central.3dm"), Central),
        "-Worksession", "Attach", "central.3dm", "", "SyncCheckOut", "w1", "");
      Assert.Equal(new[] { "w2" }, Names(Path.Combine(s.Folder, "central.3dm")));
      Assert.Equal(new[] { "mine", "w1" }, Names(s.Doc.Path));
      // Checked-out objects stop being references, while objects left behind stay references.
      Assert.False(s.Named("w1").IsReference);
      Assert.True(s.Named("w2").IsReference);
      Assert.Equal("Walls::Inner", s.Doc.Layers[s.Named("w1").Attributes.LayerIndex].FullPath);

      // objects picked from two reference models leave both
      var two = InFolder("point 0,0,0 name=mine", f => { File.WriteAllText(Path.Combine(f, "central.3dm"), Central); File.WriteAllText(Path.Combine(f, "other.3dm"), "point 5,5,5 name=o1 id=33333333-0000-0000-0000-000000000000\npoint 6,6,6 name=o2 id=44444444-0000-0000-0000-000000000000\n"); },
        "-Worksession", "Attach", "central.3dm", "Attach", "other.3dm", "", "SyncCheckOut", "w1 o1", "");
      // Picking one object from each of two reference models removes each one from its own file.
      Assert.Equal(new[] { "w2" }, Names(Path.Combine(two.Folder, "central.3dm")));
      Assert.Equal(new[] { "o2" }, Names(Path.Combine(two.Folder, "other.3dm")));
      Assert.Equal(new[] { "mine", "o1", "w1" }, Names(two.Doc.Path));

      // the temp file can't be written (a folder stands in its place): the central file keeps its objects
      var blocked = InFolder("point 0,0,0 name=mine", f => { File.WriteAllText(Path.Combine(f, "central.3dm"), Central); Directory.CreateDirectory(Path.Combine(f, @"C:\temp\clipboard.3dm")); },
        "-Worksession", "Attach", "central.3dm", "", "SyncCheckOut", "w1", "");
      // After the failed write, the central file still holds both lines.
      Assert.Equal(new[] { "w1", "w2" }, Names(Path.Combine(blocked.Folder, "central.3dm")));
      Assert.Contains("SyncCheckOut failed.", blocked.Output);

      // the reference model's file is gone since it was attached
      var gone = InFolder("point 0,0,0 name=mine", f => File.WriteAllText(Path.Combine(f, "central.3dm"), Central), "-Worksession", "Attach", "central.3dm", "");
      // The file is deleted only after attaching, so the reference exists but its file does not.
      File.Delete(Path.Combine(gone.Folder, "central.3dm"));
      gone.Then("SyncCheckOut", "w1", "");
      Assert.Contains("SyncCheckOut failed.", gone.Output);
      // The failure is reported as a message rather than as exception text.
      Assert.DoesNotContain("Exception", gone.Output);
    }

    [Fact]
    public void SyncMergeAsksForTheCentralFileThenMergesTheLocalObjectsIntoIt()
    {
      // Without an attached worksession, SyncMerge prompts for the central file.
      var s = InFolder("line 0,0,3 4,0,3 name=r1", f => File.WriteAllText(Path.Combine(f, "central.3dm"), Central), "SyncMerge", "central.3dm");
      Assert.Equal(new[] { "r1", "w1", "w2" }, Names(Path.Combine(s.Folder, "central.3dm")));
      // The answered path is stored in the document strings under the key ".central".
      Assert.Equal("central.3dm", s.Doc.Strings.GetValue(".central"));
      // The local objects move out, leaving the document empty, and the temp clipboard file is
      // removed afterward.
      Assert.Empty(s.Doc.Objects);
      Assert.False(File.Exists(Path.Combine(s.Folder, @"C:\temp\clipboard.3dm")));
    }

    [Fact]
    public void SyncWithCentralAppliesTheCentralChangesSinceTheBaselineUnlessTheCentralFileIsLocked()
    {
      const string baseline = "line 0,0,0 1,0,0 name=a id=aaaaaaaa-0000-0000-0000-000000000000\n"
        + "point 1,1,1 name=b id=bbbbbbbb-0000-0000-0000-000000000000\npoint 2,2,2 name=c id=cccccccc-0000-0000-0000-000000000000\n";
      // With none of the temp files present, SyncWithCentral fails cleanly.
      var none = InFolder(baseline, f => { }, "SyncWithCentral");
      Assert.Contains("SyncWithCentral failed.", none.Output);
      Assert.DoesNotContain("Exception", none.Output);

      string central = null;
      var s = InFolder(baseline + "point 7,7,7 name=e", f =>
      {
        central = Path.Combine(f, "server", "model.3dm");
        Directory.CreateDirectory(Path.GetDirectoryName(central));
        // Central differs from the baseline in two ways: a now ends at 5,0,0, and b is replaced by
        // d with a new id. Object e exists only locally.
        File.WriteAllText(central, baseline.Replace("1,0,0 name=a", "5,0,0 name=a").Replace("point 1,1,1 name=b", "point 4,4,4 name=d").Replace("bbbbbbbb", "dddddddd"));
        // The .rhl file marks the central file as locked, and its text names the holder shown in
        // the output.
        File.WriteAllText(central + ".rhl", "bob");
        // This text file holds the central file's path, and model_Merge.3dm holds the last synced
        // baseline.
        File.WriteAllText(Path.Combine(f, @"C:\temp\model.3dm.txt"), central);
        File.WriteAllText(Path.Combine(f, @"C:\temp\model_Merge.3dm"), baseline);
      }, "SyncWithCentral");
      Assert.Contains("[Sync Failed] Central File Locked \r\nbob", s.Output);
      // While the central file is locked, the document is left unchanged.
      Assert.Equal(new[] { "a", "b", "c", "e" }, s.Doc.Objects.Select(o => o.Name).OrderBy(n => n));

      File.Delete(central + ".rhl");
      var cwd = Environment.CurrentDirectory;
      Environment.CurrentDirectory = s.Folder;
      try { s.Then("SyncWithCentral"); }
      finally { Environment.CurrentDirectory = cwd; }
      // Tracing the sync: b was removed in central and goes locally, d arrives, a takes the
      // central geometry, and the local-only e is kept.
      Assert.Equal(new[] { "a", "c", "d", "e" }, s.Doc.Objects.Select(o => o.Name).OrderBy(n => n));
      Assert.Equal(new Point3d(5, 0, 0), ((LineCurve)s.Named("a").Geometry).Line.To);
      Assert.Equal(new Guid("dddddddd-0000-0000-0000-000000000000"), s.Named("d").Id);
      // The merged model is written to the central file and also becomes the new baseline.
      var merged = File.ReadAllText(Path.Combine(s.Folder, @"C:\temp\model.3dm"));
      Assert.Equal(merged, File.ReadAllText(central));
      Assert.Equal(merged, File.ReadAllText(Path.Combine(s.Folder, @"C:\temp\model_Merge.3dm")));
      Assert.Equal(new[] { "a", "c", "d", "e" }, Names(central));

      // c moved here and in central since the last sync: the local edit stays and goes to central
      File.WriteAllText(central, File.ReadAllText(central).Replace("point 2,2,2", "point 2,2,9"));
      Environment.CurrentDirectory = s.Folder;
      try { s.Then("_Move", "c", "", "0,0,0", "0,0,1", "SyncWithCentral"); }
      finally { Environment.CurrentDirectory = cwd; }
      Assert.Equal(new Point3d(2, 2, 3), ((Point)s.Named("c").Geometry).Location);
      Assert.Equal(new Point3d(2, 2, 3), ((Point)RhinoDoc.OpenHeadless(central).Objects.Single(o => o.Name == "c").Geometry).Location);
    }

    [Fact]
    public void OpenAsLocalAsksForTheCentralAndLocalFilesThenForAFolder()
    {
      var s = new Session("");
      // a person types the folder and the file name the dialog offers, then Enter
      Session.AnswerDialog("Open", s.Folder + "/Folder");
      s.Then("OpenAsLocal", Path.Combine(s.Folder, "central.3dm"), Path.Combine(s.Folder, "local.3dm"));
      Assert.Contains("Central: " + Path.Combine(s.Folder, "central.3dm") + "\nLocal: ", s.Output);
      Assert.DoesNotContain("canceled", s.Output);
    }

    [Fact]
    public void LayerHideAttachedHidesTheTopLayerOfThePickedReferenceObjectsModel()
    {
      // The local model has its own Walls layer, and the local object mine is picked before the
      // reference object w1.
      var s = InFolder("layer \"Default\" current=true\nlayer \"Walls\"\npoint 0,0,0 name=mine layer=Walls", f => File.WriteAllText(Path.Combine(f, "central.3dm"), Central),
        "-Worksession", "Attach", "central.3dm", "", "LayerHideAttached", "mine", "LayerHideAttached", "w1");
      // Only the layer named for the attached file reports hidden, so the local Walls layer stays
      // visible.
      Assert.Equal(new[] { "central.3dm" }, s.Doc.Layers.Where(l => !l.IsVisible).Select(l => l.FullPath));
      // w2 is hidden through that top layer, although its own layer reports visible.
      Assert.False(s.Named("w2").IsVisible);
      Assert.True(s.Named("mine").IsVisible);
    }
  }
}
