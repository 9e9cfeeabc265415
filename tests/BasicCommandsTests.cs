/*
 * Each test builds a Session from scene text, runs commands with scripted answers and checks the
 * outcome. The outcome may be layer visibility, redraw state, viewport colour, notes, added lines,
 * dots and groups, object attributes, the selection or command output. Layers and Points are
 * scenes shared by several tests. The SelRandom test works a live window: an Application.Idle
 * handler waits for it, then a timer starts xdotool to press keys on its slider and closes the
 * window once xdotool is done.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Corgi.Tests
{
  /// <summary>The plug-in, layers and views, points and lines, selections.</summary>
  public class BasicCommandsTests
  {
    /// <summary>
    /// Walls and its child Inner start hidden, so LayOn must reach a nested layer as well.
    /// </summary>
    const string Layers = "layer \"Default\" current=true\nlayer \"Walls\" visible=false\nlayer \"Inner\" parent=\"Walls\" visible=false\n";

    [Fact]
    public void PlugInLoadsAndRegistersItsCommands()
    {
      new Session("");
      Assert.Equal(Rhino.PlugIns.LoadReturnCode.Success, CommandLine.PlugInLoadResult);
      Assert.IsType<global::Corgi.Corgi>(CommandLine.PlugIn);
      Assert.Contains("LayOn", CommandLine.Commands.Keys);
      Assert.Contains("DotElevation", CommandLine.Commands.Keys);
    }

    [Fact]
    public void LayOnTurnsEveryLayerOn()
    {
      var s = Session.Run(Layers, "LayOn");
      Assert.All(s.Doc.Layers, l => Assert.True(l.IsVisible));
    }

    [Fact]
    public void LayOffTurnsOffAllButTheCurrentLayer()
    {
      var s = Session.Run("layer \"A\"\nlayer \"B\" current=true\nlayer \"C\"\n", "LayOff");
      Assert.Equal(new[] { "B" }, s.Doc.Layers.Where(l => l.IsVisible).Select(l => l.Name));
    }

    [Fact]
    public void RegenTurnsRedrawOnAndRedraws()
    {
      var s = new Session("");
      s.Doc.Views.RedrawEnabled = false;
      s.Then("Regen");
      Assert.True(s.Doc.Views.RedrawEnabled);
      Assert.Equal(1, s.Doc.Views.RedrawCount);
    }

    [Fact]
    public void LightModeAndDarkModeSetTheViewportBackground()
    {
      Session.Run("", "DarkMode");
      Assert.Equal(Color.FromArgb(20, 20, 20).ToArgb(), ApplicationSettings.AppearanceSettings.ViewportBackgroundColor.ToArgb());
      Session.Run("", "LightMode");
      Assert.Equal(Color.White.ToArgb(), ApplicationSettings.AppearanceSettings.ViewportBackgroundColor.ToArgb());
    }

    [Fact]
    public void PrintTimestampFilenameWritesPathAndTimeIntoTheNotes()
    {
      var s = Session.Run("", "PrintTimestampFilename");
      Assert.StartsWith(s.Doc.Path + " ", s.Doc.Notes);
      Assert.True(DateTime.TryParse(s.Doc.Notes.Substring(s.Doc.Path.Length + 1), out _));
    }

    [Fact]
    public void SlopeIsRiseOverHorizontalRun()
    {
      // ramp rises 3 over a horizontal run of 4, so 3 / 4 = 0.75. pole is vertical with zero
      // horizontal run, so an error is reported instead.
      var s = Session.Run("line 0,0,0 4,0,3 name=ramp\nline 0,0,0 0,0,3 name=pole", "Slope", "ramp", "Slope", "pole");
      Assert.Contains("Slope = 0.75", s.Output);
      Assert.Contains("zero length = error", s.Output);
      // After LayOff the ramp sits on hidden layer B and cannot be picked, so no slope is printed.
      Assert.DoesNotContain("Slope =", Session.Run("layer \"A\" current=true\nlayer \"B\"\nline 0,0,0 4,0,3 name=ramp layer=B", "LayOff", "Slope", "ramp").Output);
    }

    /// <summary>
    /// Two sets along X: the a points at 0 and 10, the b points at 1, 9 and 20.
    /// </summary>
    const string Points = "point 0,0,0 name=a1\npoint 10,0,0 name=a2\npoint 1,0,0 name=b1\npoint 9,0,0 name=b2\npoint 20,0,0 name=b3\n";

    [Fact]
    public void ConnectAllJoinsEveryPairInOneGroup()
    {
      var s = Session.Run(Points, "ConnectAll", "a1 a2", "b1 b2 b3");
      var lines = s.Added.Select(o => ((LineCurve)o.Geometry).Line).ToArray();
      // 2 × 3 = 6 lines, all in one new group.
      Assert.Equal(6, lines.Length);
      Assert.Single(s.Added.Select(o => o.Attributes.GetGroupList().Single()).Distinct());
      // b1 and b2 share group G, so picking b1 alone still brings b2 in. Nearest then joins 0 to 1
      // and 10 to 9.
      s = Session.Run(Points.Replace("b1\n", "b1 group=G\n").Replace("b2\n", "b2 group=G\n"), "ConnectAll", "ConnectMethod=Nearest", "a1 a2", "b1");
      Assert.Equal(new[] { (0.0, 1.0), (10.0, 9.0) }, s.Added.Select(o => ((LineCurve)o.Geometry).Line).Select(l => (l.From.X, l.To.X)).OrderBy(p => p.Item1));
    }

    [Fact]
    public void ConnectNearestJoinsEachPointOfTheLargerSetToItsNearest()
    {
      var s = Session.Run(Points, "ConnectNearest", "a1 a2", "b1 b2 b3");
      var pairs = s.Added.Select(o => ((LineCurve)o.Geometry).Line).Select(l => (l.From.X, l.To.X)).OrderBy(p => p.Item2);
      // The b set is larger, so each b point is joined to its nearest a point: 1 to 0, 9 to 10, 20
      // to 10. Each line starts at the a point.
      Assert.Equal(new[] { (0.0, 1.0), (10.0, 9.0), (10.0, 20.0) }, pairs);
    }

    [Fact]
    public void ExtrudePtDrawsLinesAlongZWhenTheDirectionIsSkipped()
    {
      // The empty answer skips the direction, so Z is used. 0 is refused with a message and 2.5 is
      // accepted, giving lines from x = 0 and x = 10 up to z = 2.5.
      var s = Session.Run(Points, "ExtrudePt", "a1 a2", "", "0", "2.5");
      Assert.Contains("Number must be greater than", s.Output);
      var lines = s.Added.Select(o => ((LineCurve)o.Geometry).Line).OrderBy(l => l.From.X).ToArray();
      Assert.Equal(new Point3d(10, 0, 2.5), lines[1].To);
      Assert.Equal(2, lines.Length);
      // Cancelling at the length prompt adds no lines.
      s.Then("ExtrudePt", "a1 a2", "", "Cancel");
      Assert.Equal(2, s.Added.Length);
    }

    [Fact]
    public void DotElevationLabelsHeightsOverTheBasePointInFeet()
    {
      // 3.048 m is exactly 10 ft above the base point, written with one decimal as "10.0"; the dot
      // is also grouped.
      var s = Session.Run("units Meters\npoint 0,0,3.048 name=p\n", "DotElevation", "0,0,0", "p", "p");
      var dot = (TextDot)s.Added.Single().Geometry;
      Assert.Equal("10.0", dot.Text);
      Assert.NotNull(s.Added.Single().Attributes.GetGroupList());
    }

    [Fact]
    public void SelArcSelectsVisibleArcsOnly()
    {
      // The line is no arc and the third arc is hidden, so only one object is selected.
      var s = Session.Run("arc 0,0,0;1,0,0;0,1,0 2 0 1.5 name=arc\nline 0,0,0 1,0,0 name=line\narc 0,0,0;1,0,0;0,1,0 1 0 1 name=hidden mode=Hidden", "SelArc");
      Assert.Equal(new[] { "arc" }, s.Selected);
    }

    [Fact]
    public void SelArrowSelectsObjectsWhoseNameStringIsArrow()
    {
      // Matches the user string Name, not the object name; the hidden match is left out.
      var s = Session.Run("line 0,0,0 1,0,0 name=arrow user.Name=Arrow\nline 0,0,0 1,0,0 name=other user.Name=Other\nline 0,0,0 1,0,0 name=hidden user.Name=Arrow mode=Hidden", "SelArrow");
      Assert.Equal(new[] { "arrow" }, s.Selected);
    }

    [Fact]
    public void SelTagSelectsAnnotationsWithAHatchId()
    {
      // The plain text lacks a hatchID, and the line has one but is no annotation.
      var s = Session.Run("text \"101\" 0,0,0 name=tag user.hatchID=abc\ntext \"note\" 0,0,0 name=note\nline 0,0,0 1,0,0 name=line user.hatchID=abc", "SelTag");
      Assert.Equal(new[] { "tag" }, s.Selected);
    }

    [Fact]
    public void SelObjectsOnLayerSelectsEverythingOnThePickedObjectsLayers()
    {
      // The locked object on A and the point on B stay unselected.
      var s = Session.Run("layer \"A\"\nlayer \"B\"\npoint 0,0,0 name=a1 layer=A\npoint 1,0,0 name=a2 layer=A\npoint 2,0,0 name=b layer=B\npoint 3,0,0 name=locked layer=A mode=Locked", "SelObjectsOnLayer", "a1", "");
      Assert.Equal(new[] { "a1", "a2" }, s.Selected);
    }

    [Fact]
    public void SelSameBlockSelectsEveryInstanceOfThePickedBlocks()
    {
      // c3 is a Chair on the hidden layer Off and d1 is a Desk, so only c1 and c2 are selected.
      var s = Session.Run("layer \"Default\"\nlayer \"Off\" visible=false\nblock \"Chair\"\npoint 0,0,0 block=Chair\nblock \"Desk\"\npoint 0,0,0 block=Desk\ninstance Chair at=1,0,0 name=c1\ninstance Chair at=2,0,0 name=c2\ninstance Desk at=3,0,0 name=d1\ninstance Chair at=4,0,0 name=c3 layer=Off",
        "SelSameBlock", "c1", "");
      Assert.Equal(new[] { "c1", "c2" }, s.Selected);
    }

    [Fact]
    public void MoveToCPlaneSitsEachObjectOnTheActiveCPlane()
    {
      // The CPlane origin is at z = 2. The line's lowest point drops from 5 to 2 and the point
      // rises from −1 to 2, each keeping its X and Y.
      var s = Session.Run("view \"Perspective\" active=true cplane=0,0,2;1,0,0;0,1,0\nline 0,0,5 1,0,6 name=l\npoint 3,3,-1 name=p", "MoveToCPlane", "l p", "");
      Assert.Equal(2, s.Named("l").Geometry.GetBoundingBox(true).Min.Z, 9);
      Assert.Equal(new Point3d(3, 3, 2), ((Rhino.Geometry.Point)s.Named("p").Geometry).Location);
      Assert.Contains("Command canceled.", s.Then("MoveToCPlane", "Cancel").Output);
    }

    [Fact]
    public void IsocurvesOffReachesIntoBlockDefinitions()
    {
      // -1 is expected on the instance and on the line inside block B; the unpicked line keeps 1.
      var s = Session.Run("block \"B\"\nline 0,0,0 1,0,0 block=B\ninstance B at=0,0,0 name=i\nline 0,0,0 1,1,0 name=other", "IsocurvesOff", "i", "");
      Assert.Equal(-1, s.Named("i").Attributes.WireDensity);
      Assert.Equal(-1, s.Doc.InstanceDefinitions.Find("B").GetObjects().Single().Attributes.WireDensity);
      Assert.Equal(1, s.Named("other").Attributes.WireDensity);
    }

    [Fact]
    public void WebPageOpensThePickedObjectsUrl()
    {
      var s = Session.Run("point 0,0,0 name=site user.url=\"https://example.org/a\"", "WebPage", "site", "");
      Assert.Contains("Web browser would open: https://example.org/a", s.Output);
    }

    [Fact]
    public void SelRandomSelectsASeededShareWhenTheSliderMoves()
    {
      var doc = string.Concat(Enumerable.Range(0, 20).Select(i => $"point {i},0,0 name=p{i}\n"));
      var s = new Session(doc);
      EventHandler idle = null;
      idle = (o, e) =>
      {
        var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "SelRandom");
        if (form == null) return;
        Application.Idle -= idle;
        var slider = form.Controls.OfType<TrackBar>().Single();
        slider.Focus();
        var timer = new Timer { Interval = 200 };
        System.Diagnostics.Process keys = null;
        // The first tick starts xdotool; later ticks wait for it to exit, then close the window.
        timer.Tick += (t, a) =>
        {
          // a person's ten presses of the right arrow key on the focused slider
          if (keys == null) keys = System.Diagnostics.Process.Start("xdotool", "search --onlyvisible --name ^SelRandom$ windowfocus --sync key --delay 20" + string.Concat(Enumerable.Repeat(" Right", 10)));
          else if (keys.HasExited) { timer.Stop(); form.Close(); }
        };
        timer.Start();
      };
      Application.Idle += idle;
      s.Then("SelRandom", string.Join(" ", Enumerable.Range(0, 20).Select(i => "p" + i)), "");
      var random = new Random(1);
      // The test expects a Random seeded with 1, one NextDouble per object in order, keeping
      // values below 0.5 after ten slider steps. Names are sorted as strings, so p10 comes before
      // p2.
      var expected = Enumerable.Range(0, 20).Where(i => random.NextDouble() < 0.5).Select(i => "p" + i).OrderBy(n => n);
      Assert.Equal(expected, s.Selected);
    }
  }
}
