using System.Diagnostics;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Corgi.Tests
{
  /// <summary>Curve commands and moving objects.</summary>
  public class CurveCommandsTests
  {
    /// <summary>
    /// The tolerance of 1e-6 absorbs floating-point error in computed geometry; a larger gap fails
    /// with both points in the message.
    /// </summary>
    static void Near(Point3d expected, Point3d actual) => Assert.True(expected.DistanceTo(actual) < 1e-6, $"expected {expected}, got {actual}");
    static BoundingBox Box(RhinoObject o) => o.Geometry.GetBoundingBox(true);
    /// <summary>
    /// Single throws unless exactly one object of geometry type T is in the document, so this also
    /// checks that nothing extra was added.
    /// </summary>
    static T One<T>(Session s) => s.Doc.Objects.Select(o => o.Geometry).OfType<T>().Single();

    [Fact]
    public void ArrowFilletsTheCurveAndGroupsItWithAnArrowHead()
    {
      var s = Session.Run("polyline 0,0,0 10,0,0 10,10,0 name=path", "Arrow", "1", "path", "2", "3", "SelArrow");
      var arrow = s.Doc.Objects.Where(o => o.Name == "Arrow" && o.Attributes.GetUserString("Name") == "Arrow").ToArray();
      Assert.Equal(2, arrow.Length);
      Assert.Single(arrow.Select(o => o.Attributes.GetGroupList().Single()).Distinct());
      Assert.Equal(new[] { "Arrow", "Arrow" }, s.Selected);
      var head = arrow.Select(o => (PolylineCurve)o.Geometry).Single(c => c.PointCount == 3).ToPolyline();
      // The head's tip sits on the path's end at 10,10, with its base corners 2 to either side and
      // 1.5 back along the last segment.
      Near(new Point3d(12, 8.5, 0), head[0]); Near(new Point3d(10, 10, 0), head[1]); Near(new Point3d(8, 8.5, 0), head[2]);
      var path = arrow.Select(o => (PolylineCurve)o.Geometry).Single(c => c.PointCount > 3).ToPolyline();
      // A fillet of radius r in a right-angle corner passes r(√2 − 1) from the corner; for r = 3
      // that is about 1.243.
      Assert.Equal(3 * (System.Math.Sqrt(2) - 1), path.Min(p => p.DistanceTo(new Point3d(10, 0, 0))), 3);
    }

    [Fact]
    public void InsulationZigZagsThroughPointsDividedAlongTheCurve()
    {
      var s = Session.Run("layer \"Walls\"\nline 0,0,0 12,0,0 name=wall layer=Walls", "Insulation", "wall", "6");
      var o = s.Doc.Objects.Single(x => x.Geometry is NurbsCurve);
      // Nine stations 1.5 apart cover the 12-unit wall. Each station has points at -3, 0 and 3
      // across the width of 6, mirrored on odd stations so the curve zigzags; 9 × 3 gives the 27
      // points.
      var expected = Enumerable.Range(0, 9).SelectMany(j => new[] { -3, 0, 3 }.Select(y => new Point3d(1.5 * j, j % 2 == 0 ? y : -y, 0)));
      var through = ((NurbsCurve)o.Geometry).GrevillePoints();
      Assert.Equal(27, through.Count);
      foreach (var (e, a) in expected.Zip(through, (e, a) => (e, a))) Near(e, a);
      Assert.Equal("Walls", s.Doc.Layers[o.Attributes.LayerIndex].Name);
      Assert.NotNull(o.Attributes.GetGroupList());
      // Only the insulation is grouped; the source wall stays out of any group.
      Assert.Null(s.Doc.Objects.Single(x => x.Geometry is LineCurve).Attributes.GetGroupList());
      Assert.Contains("Command canceled.", s.Then("Insulation", "Cancel").Output);
      Assert.Contains("Command canceled.", s.Then("Insulation", "wall", "Cancel").Output);
      // Cancelling at either prompt adds nothing.
      Assert.Single(s.Doc.Objects, x => x.Geometry is NurbsCurve);
      // A wall shorter than the width must not throw, and it leaves only the wall.
      s = Session.Run("line 0,0,0 1,0,0 name=short", "Insulation", "short", "6");
      Assert.DoesNotContain("Exception", s.Output);
      Assert.Single(s.Doc.Objects);
    }

    [Fact]
    public void SlopeCrvRegradesTheCurveToItsEndHeights()
    {
      var s = Session.Run("nurbs 3 0,0,0 3,0,3 6,0,0 9,0,3 name=crv", "SlopeCrv", "", "", "delete", "crv");
      // A rise of 3 over a horizontal run of 9 gives 0.333333.
      Assert.Contains("Crv updated, slope = 0.333333", s.Output);
      var z = ((NurbsCurve)s.Named("crv").Geometry).GrevillePoints().Select(p => p.Z).ToArray();
      Assert.Equal(0, z[0], 9); Assert.Equal(3, z[3], 9);
      Assert.True(z[0] < z[1] && z[1] < z[2] && z[2] < z[3]);
      s = Session.Run("polyline 0,0,0 4,0,0 4,4,2 name=crv", "SlopeCrv", "", "", "delete", "crv");
      // End heights 0 and 2 over a plan length of 4 + 4 = 8 give 0.25.
      Assert.Contains("Crv updated, slope = 0.25", s.Output);
      z = ((NurbsCurve)s.Named("crv").Geometry).GrevillePoints().Select(p => p.Z).ToArray();
      // Inner heights follow 3D length. The second segment is √20 long, so the middle vertex gets
      // 2 × 4 / (4 + √20) ≈ 0.944, not its plan share of 1.
      Assert.Equal(8 / (4 + System.Math.Sqrt(20)), z[1], 9); Assert.Equal(2, z[2], 9);
    }

    [Fact]
    public void RoadwayRampRunsFromThePickedEndWithLevelEnds()
    {
      var s = Session.Run("line 0,0,0 10,0,0 name=road", "RoadwayRamp", "road", "10,0,0", "0,0,2");
      Assert.Contains("Ramp updated, slope = 0.199205956", s.Output);
      var ramp = (NurbsCurve)s.Doc.Objects.Single().Geometry;
      // The ramp runs from the picked point 10,0,0, even though the line starts at the origin.
      Near(new Point3d(10, 0, 0), ramp.PointAtStart); Near(new Point3d(0, 0, 2), ramp.PointAtEnd);
      // A zero Z in both end tangents keeps the ends level.
      Assert.Equal(0, ramp.TangentAtStart.Z, 4); Assert.Equal(0, ramp.TangentAtEnd.Z, 4);
      Assert.Contains("Command canceled.", s.Then("RoadwayRamp", "Cancel").Output);
      // Pressing Enter at both point prompts leaves the road untouched.
      s = Session.Run("line 0,0,0 10,0,0 name=road", "RoadwayRamp", "road", "", "");
      Assert.Equal(new Line(0, 0, 0, 10, 0, 0), ((LineCurve)s.Named("road").Geometry).Line);
    }

    [Fact]
    public void ForceJoinSnapsNearEndsJoinsAndSelectsTheResults()
    {
      // The 0.5 gap between a and b is within the tolerance of 1, so they join; far lies 20 away
      // and stays apart.
      var s = Session.Run("line 0,0,0 10,0,0 name=a\nline 10.5,0,0 10,10,0 name=b\nline 30,0,0 40,0,0 name=far", "ForceJoin", "a b far", "1", "yes");
      Assert.Equal(2, s.Doc.Objects.Count);
      Assert.Equal(2, s.Doc.Objects.GetSelectedObjects(false, false).Count());
      var joined = One<PolylineCurve>(s).ToPolyline();
      // The end of a is moved onto the start of b at 10.5,0,0, rather than the two meeting midway.
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(10.5, 0, 0), new Point3d(10, 10, 0) }, joined);
      s = Session.Run("line 0,0,0 10,0,0 name=a\nline 10.5,0,0 10,10,0 name=b", "ForceJoin", "a b", "1", "no");
      // With "no", the input a keeps its end at 10,0,0.
      Assert.Equal(new Point3d(10, 0, 0), ((LineCurve)s.Named("a").Geometry).Line.To);
      s = Session.Run("line 0,0,0 10,0,0 name=a\nline 10.5,0,0 10,10,0 name=b", "ForceJoin", "a b", "Cancel");
      Assert.Equal(new[] { "a", "b" }, s.Doc.Objects.Select(o => o.Name).OrderBy(n => n));
    }

    [Fact]
    public void CPlaneFromLineMakesAPlanViewAlongTheLine()
    {
      var s = Session.Run("line 1,2,0 4,6,0 name=l", "CPlaneFromLine", "l");
      var vp = s.Doc.Views.ActiveView.MainViewport;
      Near(new Point3d(1, 2, 0), vp.ConstructionPlane().Origin);
      // The line's direction 3,4 divided by its length 5 gives the x axis 0.6,0.8.
      Near(new Point3d(0.6, 0.8, 0), new Point3d(vp.ConstructionPlane().XAxis));
      // The end point lands 5 along screen x with no screen y, so the line lies across the screen.
      Near(new Point3d(5, 0, 0), vp.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen) * new Point3d(4, 6, 0));
    }

    [Fact]
    public void SquarePipeExtrudesStraightCurvesAndSweepsBentOnesClosed()
    {
      var s = Session.Run("line 0,0,0 10,0,0 name=straight\npolyline 0,0,0 10,0,0 10,10,0 name=bent", "SquarePipe", "straight bent", "2", "1", "0");
      var e = One<Extrusion>(s);
      // A 2 × 1 section over length 10 gives volume 20, centred on the curve in both directions,
      // so the minimum is at -1 and -0.5.
      Assert.Equal(20, VolumeMassProperties.Compute(e).Volume, 9);
      Near(new Point3d(0, -1, -0.5), e.GetBoundingBox(true).Min);
      var b = One<Brep>(s);
      Assert.True(b.IsSolid);
      // The bent path is 20 long, so the closed sweep holds 2 × 1 × 20 = 40.
      Assert.Equal(40, VolumeMassProperties.Compute(b).Volume, 9);
      var groups = s.Doc.Objects.ToLookup(o => o.Geometry is Curve, o => o.Attributes.GetGroupList());
      Assert.All(groups[true], Assert.Null);
      // Source curves stay ungrouped, and each solid gets its own group.
      Assert.Equal(2, groups[false].Select(g => g.Single()).Distinct().Count());
    }

    [Fact]
    public void LensTrussLoftsArcsAboveAndBelowTheCentreLine()
    {
      var s = Session.Run("line 0,0,0 19,0,0 name=span", "LensTruss", "span", "");
      var o = s.Added.Single();
      Near(new Point3d(0, 0, -1), Box(o).Min); Near(new Point3d(19, 0, 1), Box(o).Max);
      // Each side is estimated as a parabolic segment, 2/3 × chord 19 × rise 1, so the check
      // rounds to one decimal.
      Assert.Equal(2 * 2.0 / 3 * 19, AreaMassProperties.Compute((Brep)o.Geometry).Area, 1);
      Assert.Equal(-1, o.Attributes.WireDensity);
      Assert.NotNull(o.Attributes.GetGroupList());
    }

    [Fact]
    public void RibbonMultipleLoftsOffsetsOnBothSides()
    {
      var s = Session.Run("polyline 0,0,0 10,0,0 10,10,0 name=c", "RibbonMultiple", "c", "2");
      var o = s.Added.Single();
      Assert.Equal(40, AreaMassProperties.Compute((Brep)o.Geometry).Area, 9);
      Near(new Point3d(0, -1, 0), Box(o).Min); Near(new Point3d(11, 10, 0), Box(o).Max);
      Assert.Contains("Command canceled.", s.Then("RibbonMultiple", "Cancel").Output);
      // Cancelling the second prompt adds nothing.
      s.Then("RibbonMultiple", "c", "Cancel");
      Assert.Single(s.Added);
    }

    [Fact]
    public void SweepProfileSweepsTheChosenFilesProfilesAlongEachRail()
    {
      var s = new Session("line 0,0,0 10,0,0 name=rail");
      var profiles = Path.Combine(s.Folder, "profiles.3dm");
      File.WriteAllText(profiles, "polyline -0.5,-0.5,0 0.5,-0.5,0 0.5,0.5,0 -0.5,0.5,0 -0.5,-0.5,0\n");
      // a person types the file's path into the real dialog and presses Return
      Session.AnswerDialog("Select Profile to Sweep", profiles);
      s.Then("SweepProfile", "rail");
      var sweep = One<Brep>(s);
      Assert.True(sweep.IsSolid);
      // A closed 1 × 1 square swept 10 along the rail gives a solid of volume 10.
      Assert.Equal(10, VolumeMassProperties.Compute(sweep).Volume, 9);
      Assert.Equal(3, s.Doc.Groups.GroupMembers(s.Named("rail").Attributes.GetGroupList().Single()).Length);
      File.WriteAllText(profiles, "polyline -0.5,0,0 0.5,0,0 0.5,1,0\n");
      // The answer is queued before the command that opens the dialog runs.
      Session.AnswerDialog("Select Profile to Sweep", profiles);
      s = Session.Run("line 0,0,0 10,0,0 name=rail").Then("SweepProfile", "rail");
      // The open profile is 1 + 1 long; swept 10, it gives a surface area of 20.
      Assert.Equal(20, AreaMassProperties.Compute(One<Brep>(s)).Area, 9);
    }

    /// <summary>
    /// The top of base is at z 1, and off lies outside its 10 × 10 footprint.
    /// </summary>
    const string Base = "box 0,0,0 10,10,1 name=base\nbox 2,2,5 3,3,6 name=b\npoint 5,5,3 name=p\npoint 20,20,3 name=off\n";

    [Fact]
    public void MoveToSrfSitsObjectsOnTheBaseBelowThem()
    {
      var s = Session.Run(Base, "MoveToSrf", "b p off", "base");
      Near(new Point3d(2, 2, 1), Box(s.Named("b")).Min);
      Near(new Point3d(5, 5, 1), Box(s.Named("p")).Min);
      // With nothing below it, off stays where it was.
      Near(new Point3d(20, 20, 3), Box(s.Named("off")).Min);
      s = Session.Run("extrusion 0,0,0 10,0,0 10,10,0 0,10,0 0,0,0 path=0,0,1 cap=true name=ext\npoint 5,5,3 name=p group=G\npoint 6,6,4 name=q group=G", "MoveToSrf", "p", "ext");
      Near(new Point3d(5, 5, 1), Box(s.Named("p")).Min);
      // q was not picked but shares group G with p. It drops 3 to land on the top itself, rather
      // than moving by p's 2.
      Near(new Point3d(6, 6, 1), Box(s.Named("q")).Min);
    }

    [Fact]
    public void DropMovesThePickedObjectsDownOntoWhatLiesBelow()
    {
      var s = Session.Run(Base, "Drop", "b");
      Near(new Point3d(0, 0, 0), Box(s.Named("base")).Min);
      Near(new Point3d(2, 2, 1), Box(s.Named("b")).Min);
      // Only the picked b moves; p and base stay put.
      Near(new Point3d(5, 5, 3), Box(s.Named("p")).Min);
      Near(new Point3d(20, 20, 3), Box(s.Named("off")).Min);
      Assert.Contains("Command canceled.", s.Then("Drop", "Cancel").Output);
      // Redraw must be on again after a cancel.
      Assert.True(s.Doc.Views.RedrawEnabled);
    }

    [Fact]
    public void PasteToCplanePastesOntoTheCPlaneThenMovesToThePoint()
    {
      var s = Session.Run("view \"Perspective\" active=true cplane=0,0,5;1,0,0;0,1,0\nbox 2,2,0 3,3,1 name=b", "Copy", "b", "PasteToCplane", "1,1,0");
      var copies = s.Doc.Objects.Select(Box).OrderBy(b => b.Min.Z).ToArray();
      Assert.Equal(2, copies.Length);
      Near(new Point3d(2, 2, 0), copies[0].Min);
      // The copy ends 1,1 over and at the construction plane's height of 5; the original stays at
      // z 0.
      Near(new Point3d(3, 3, 5), copies[1].Min);
    }
  }
}
