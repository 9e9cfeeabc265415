/*
 * Builds breps, meshes and blocks from scene text, runs the plug-in's conversion commands and
 * checks the results. The checks cover geometry type, volume, area, bounding box, vertex colours
 * and attributes. Prism turns polygon loops into a closed brep line, with Square, Diamond and the
 * L outline as profiles; Volume and Box measure the results. Most tests also feed an input the
 * command must leave alone, such as a non-prism, an elliptic pipe or a ramp lower than one step,
 * and check that a cancel leaves redraw enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Corgi.Tests
{
  /// <summary>Breps, extrusions, hatches, meshes, blocks and materials.</summary>
  public class BrepsAndBlocksTests
  {
    /// <summary>A prism's brep line: loops of x,y (outer counter-clockwise, holes clockwise) from z=0 up by h.</summary>
    static string Prism(double h, params (double x, double y)[][] loops)
    {
      // Formats each (x, y) as a Point3d at height z, separated by spaces.
      string Loop(IEnumerable<(double x, double y)> l, double z) => string.Join(" ", l.Select(p => new Point3d(p.x, p.y, z)));
      // The bottom face holds every loop reversed at z = 0, so it winds opposite to the top, which
      // holds the loops as given at z = h. A hole joins its outer loop with " | ".
      var faces = new List<string> { string.Join(" | ", loops.Select(l => Loop(l.Reverse(), 0))), string.Join(" | ", loops.Select(l => Loop(l, h))) };
      // Adds one quad wall per loop edge, running along the bottom from l[i] to l[i+1] and back
      // along the top; the modulo closes the last edge onto the first point. Example: a square
      // gives 2 caps + 4 walls = 6 faces.
      foreach (var l in loops)
        for (int i = 0; i < l.Length; i++) faces.Add(Loop(new[] { l[i], l[(i + 1) % l.Length] }, 0) + " " + Loop(new[] { l[(i + 1) % l.Length], l[i] }, h));
      return "brep " + string.Join(" / ", faces);
    }
    /// <summary>
    /// Corners run counter-clockwise from (x0, y0).
    /// </summary>
    static (double, double)[] Square(double x0, double y0, double size) => new[] { (x0, y0), (x0 + size, y0), (x0 + size, y0 + size), (x0, y0 + size) };
    /// <summary>A square turned 45° about Z: its corners r from the centre along the axes.</summary>
    static (double, double)[] Diamond(double x, double y, double r) => new[] { (x, y - r), (x + r, y), (x, y + r), (x - r, y) };
    /// <summary>
    /// A 3×1 strip plus a 1×1 leg, area 4, while its bounding rectangle is 3×2 = 6.
    /// </summary>
    static readonly (double, double)[] L = { (0, 0), (3, 0), (3, 1), (1, 1), (1, 2), (0, 2) };
    static double Volume(GeometryBase g) => VolumeMassProperties.Compute(g).Volume;
    static BoundingBox Box(RhinoObject o) => o.Geometry.GetBoundingBox(true);

    [Fact]
    public void ExtrusionsFromBoxReplacesBoxesWithBoxExtrusions()
    {
      // A diamond of r = 1 has area 2r² = 2, so its prism of height 3 has volume 6 and reaches (2,
      // 2, 3).
      var s = Session.Run($"layer \"Walls\"\n{Prism(3, Diamond(1, 1, 1))} name=b1 layer=Walls\nline 0,5,0 1,5,0 name=l1", "ExtrusionsFromBox", "b1");
      var e = Assert.IsType<Extrusion>(s.Named("b1").Geometry);
      Assert.True(e.IsCappedAtTop);
      Assert.Equal(6, Volume(e), 9);
      Assert.True(Box(s.Named("b1")).Max.DistanceTo(new Point3d(2, 2, 3)) < 1e-9);
      Assert.Equal("Walls", s.Doc.Layers[s.Named("b1").Attributes.LayerIndex].Name);
      // a cancelled selection, or a curve picked, leaves the document and its redraw as they were
      s.Then("ExtrusionsFromBox", "Cancel");
      Assert.True(s.Doc.Views.RedrawEnabled);
      s.Then("ExtrusionsFromBox", "l1");
      Assert.True(s.Doc.Views.RedrawEnabled);
      Assert.IsType<LineCurve>(s.Named("l1").Geometry);
    }

    [Fact]
    public void ExtrusionsFromBoxNestedReplacesOnlyBreps_WhoseVolumeIsTheirBox_AlsoInBlocks()
    {
      // The diamond's volume of 6 fills a turned √2 × √2 × 3 box, so it is converted. The L
      // prism's 4 falls short of 3 × 2 × 1 = 6, so it stays a Brep. The box inside block B is
      // converted too.
      var s = Session.Run($"block \"B\"\nbox 0,0,0 1,1,1 block=B\ninstance B at=5,0,0 name=i\n{Prism(3, Diamond(1, 1, 1))} name=b1\n{Prism(1, L)} name=L",
        "ExtrusionsFromBoxNested", "b1 L i");
      Assert.IsType<Extrusion>(s.Named("b1").Geometry);
      Assert.IsType<Brep>(s.Named("L").Geometry);
      Assert.IsType<Extrusion>(s.Doc.InstanceDefinitions.Find("B").GetObjects().Single().Geometry);
    }

    [Fact]
    public void ExtrusionsFromBrepExtrudesPrismProfilesWithTheirHoles_AndLeavesOtherBreps()
    {
      // H is a diamond of r = 2 with a clockwise r = 1 hole: (8 − 2) × 2 = 12. T is four
      // triangles, a tetrahedron with no prism profile.
      var s = Session.Run($"{Prism(1, L)} name=L\n{Prism(2, Diamond(12, 2, 2), Diamond(12, 2, 1).Reverse().ToArray())} name=H\n"
        + "brep 20,0,0 21,0,0 20,1,0 / 20,0,0 20,1,0 20,0,1 / 20,0,0 20,0,1 21,0,0 / 21,0,0 20,0,1 20,1,0 name=T", "ExtrusionsFromBrep", "L H T");
      var l = Assert.IsType<Extrusion>(s.Named("L").Geometry);
      var h = Assert.IsType<Extrusion>(s.Named("H").Geometry);
      Assert.Equal(4, Volume(l), 9);
      Assert.Equal(2, h.ProfileCount);
      Assert.Equal(12, Volume(h), 9);
      Assert.Equal(new BoundingBox(10, 0, 0, 14, 4, 2), Box(s.Named("H")));
      // The centre of the hole lies outside the result, so the hole survived conversion.
      Assert.False(h.ToBrep().IsPointInside(new Point3d(12, 2, 1), 1e-9, false));
      Assert.IsType<Brep>(s.Named("T").Geometry);
    }

    [Fact]
    public void ExtrusionsFromBrepNestedSplitsBrepsIntoSolids_AndReachesIntoBlocks()
    {
      // Substring(5) drops the second prism's "brep " prefix so that its faces join the first
      // brep. The ring is (8 − 2) × 1 = 6 and the column is 1 × 1 × 2 = 2.
      var two = Prism(1, Diamond(2, 2, 2), Diamond(2, 2, 1).Reverse().ToArray()) + " / " + Prism(2, Square(5, 0, 1)).Substring(5);
      // Block N nests two instances of B, at x = 5 and x = 8.
      var s = Session.Run($"block \"B\"\n{Prism(1, L)} block=B\ninstance B at=0,5,0 name=i\n{two} name=two\nblock \"N\"\ninstance B at=5,0,0 block=N\ninstance B at=8,0,0 block=N\ninstance N at=0,10,0 name=n", "ExtrusionsFromBrepNested", "No", "two i");
      Assert.Contains("converting", s.Output);
      var parts = s.Doc.Objects.Where(o => o.Name == "two").ToArray();
      Assert.All(parts, o => Assert.IsType<Extrusion>(o.Geometry));
      // Each solid becomes its own extrusion named two, with volumes 2 and 6.
      Assert.Equal(new[] { 2.0, 6.0 }, parts.Select(o => Volume(o.Geometry)).OrderBy(v => v).Select(v => Math.Round(v, 9)));
      Assert.DoesNotContain(parts, o => ((Extrusion)o.Geometry).ToBrep().IsPointInside(new Point3d(2, 2, 0.5), 1e-9, false));
      Assert.IsType<Extrusion>(s.Doc.InstanceDefinitions.Find("B").GetObjects().Single().Geometry);
      // a block's nested instances stay where they are, the one block converted once
      s.Then("ExtrusionsFromBrepNested", "No", "n");
      // M03 is each nested instance's X translation.
      Assert.Equal(new[] { 5.0, 8.0 }, s.Doc.InstanceDefinitions.Find("N").GetObjects().Select(o => ((InstanceReferenceGeometry)o.Geometry).Xform.M03));
    }

    [Fact]
    public void ExtrusionsFromPipeReplacesThreeFaceTwoVertexBrepsWithCylinders()
    {
      // Twelve points on a unit circle at z = 0, then the same points raised to z = 5.
      var b = Enumerable.Range(0, 12).Select(i => new Point3d(Math.Cos(i * Math.PI / 6), Math.Sin(i * Math.PI / 6), 0)).ToList();
      var t = b.Select(p => p + new Vector3d(0, 0, 5)).ToList();
      // The side loop runs round the bottom back to b[0], up to t[0], round the top in reverse and
      // back to t[0], so both rims share one seam.
      var side = b.Concat(new[] { b[0], t[0] }).Concat(Enumerable.Reverse(t.Skip(1))).Concat(new[] { t[0] });
      var s = Session.Run($"brep {string.Join(" ", side)} / {string.Join(" ", Enumerable.Reverse(b))} / {string.Join(" ", t)} name=pipe\n{Prism(1, L)} name=L",
        "ExtrusionsFromPipe", "pipe L");
      var e = Assert.IsType<Extrusion>(s.Named("pipe").Geometry);
      // Checked to one decimal against π·1²·5 ≈ 15.7. The twelve-sided input holds only 3 × 5 =
      // 15, so a pass means the result is a true circle.
      Assert.Equal(Math.PI * 5, Volume(e), 1);
      Assert.Equal((0.0, 5.0), (Math.Round(Box(s.Named("pipe")).Min.Z, 9), Math.Round(Box(s.Named("pipe")).Max.Z, 9)));
      Assert.IsType<Brep>(s.Named("L").Geometry);
      // an elliptic pipe has no circle to extrude: it stays; a cancelled selection leaves redraw on
      Func<Point3d, Point3d> stretch = p => new Point3d(2 * p.X, p.Y, p.Z);
      s = Session.Run($"brep {string.Join(" ", side.Select(stretch))} / {string.Join(" ", Enumerable.Reverse(b).Select(stretch))} / {string.Join(" ", t.Select(stretch))} name=ell",
        "ExtrusionsFromPipe", "ell", "ExtrusionsFromPipe", "Cancel");
      Assert.IsType<Brep>(s.Named("ell").Geometry);
      Assert.True(s.Doc.Views.RedrawEnabled);
    }

    [Theory]
    [InlineData("CleanToSingleSrf")]
    [InlineData("ReducePolysrf")]
    [InlineData("SelTop")]
    public void ReducingToTheLargestFaceKeepsItsAttributes_AndDeletesTheInput(string command)
    {
      // The 4 × 3 top or bottom face is the largest, with area 12.
      var s = Session.Run("layer \"Roof\"\nbox 0,0,0 4,3,1 name=b1 layer=Roof user.k=v", command, "b1");
      var o = s.Doc.Objects.Single();
      var face = ((Brep)o.Geometry).Faces.Single();
      Assert.Equal(12, AreaMassProperties.Compute(face).Area, 9);
      Assert.Equal(("b1", "Roof", "v"), (o.Name, s.Doc.Layers[o.Attributes.LayerIndex].Name, o.Attributes.GetUserString("k")));
      // With Keep, the box stays beside the new surface, giving two objects.
      Assert.Equal(2, Session.Run("box 0,0,0 4,3,1 name=b1", command, "DeleteInputSurfaces=Keep", "b1").Doc.Objects.Count());
    }

    [Theory]
    [InlineData("HatchFromSurface")]
    [InlineData("SrfToHatch")]
    public void SurfacesBecomeSolidHatchesOfTheirLoops(string command)
    {
      // A 4 × 4 face with a 2 × 2 hole: 16 − 4 = 12. Pattern index 1 is Solid because Grid was
      // added first.
      var s = Session.Run("hatchpattern \"Grid\"\nhatchpattern \"Solid\"\nbrep 0,0,5 4,0,5 4,4,5 0,4,5 | 1,1,5 1,3,5 3,3,5 3,1,5 name=s1 color=0,255,0", command, "s1");
      var h = Assert.IsType<Hatch>(s.Doc.Objects.Single().Geometry);
      Assert.Equal(1, h.PatternIndex);
      Assert.Equal(12, AreaMassProperties.Compute(h).Area, 9);
      Assert.Equal(("s1", Color.FromArgb(0, 255, 0).ToArgb()), (s.Doc.Objects.Single().Name, s.Doc.Objects.Single().Attributes.ObjectColor.ToArgb()));
      // the input kept when asked; each face of a polysurface hatched before it is deleted
      var t = Session.Run("hatchpattern \"Solid\"\nbrep 0,0,5 4,0,5 4,4,5 0,4,5 name=s1\nbrep 0,0,0 4,0,0 4,4,0 0,4,0 / 4,0,0 8,0,0 8,4,0 4,4,0 name=two",
        command, "DeleteInputSurfaces=Keep", "s1", command, "DeleteInputSurfaces=Delete", "two");
      var hatches = t.Doc.Objects.GetObjectList(ObjectType.Hatch).ToArray();
      Assert.Equal(new[] { "s1", "two", "two" }, hatches.Select(o => o.Name));
      // The kept s1 gives 16, and each face of two gives another 16 before two is deleted: 48.
      Assert.Equal(48, hatches.Sum(o => AreaMassProperties.Compute((Hatch)o.Geometry).Area), 9);
      Assert.Equal("s1", t.Doc.Objects.GetObjectList(ObjectType.Brep).Single().Name);
    }

    [Fact]
    public void ExtractWireframeFromHatchesAddsTheBoundaries_OfAllHatchesWhenScripted()
    {
      // h1 is a 4 × 4 square with a 2 × 2 hole; h2 is a hidden triangle.
      var s = Session.Run("hatchpattern \"Solid\"\nhatch 0,0,0 4,0,0 4,4,0 0,4,0 | 1,1,0 1,3,0 3,3,0 3,1,0 pattern=Solid name=h1 color=255,0,0\nhatch 10,0,0 14,0,0 14,4,0 pattern=Solid name=h2 mode=Hidden",
        "ExtractWireframeFromHatches", "h1");
      var curves = s.Doc.Objects.GetObjectList(ObjectType.Curve).ToArray();
      // Outer perimeter 4 × 4 = 16, hole perimeter 4 × 2 = 8.
      Assert.Equal(new[] { 16.0, 8.0 }, curves.Select(o => ((Curve)o.Geometry).GetLength()));
      Assert.All(curves, o => Assert.Equal(("h1", Color.Red.ToArgb()), (o.Name, o.Attributes.ObjectColor.ToArgb())));
      s.Then("-ExtractWireframeFromHatches");
      // The scripted form takes no pick and adds the boundaries of every hatch, hidden ones
      // included: 2 more from h1 and 1 from h2, after the earlier 2.
      Assert.Equal(5, s.Doc.Objects.FindByFilter(new ObjectEnumeratorSettings { ObjectTypeFilter = ObjectType.Curve, HiddenObjects = true }).Length);
    }

    [Theory]
    [InlineData("RampToStairs")]
    [InlineData("StairsFromRamp")]
    public void RampsAreSlicedIntoGroupedTreadsAtTheStepHeight(string command)
    {
      // r1 rises 1 m over 8, r2 rises 1.5 m and low only 0.1 m. rk rises 1 m with a vertical end
      // face at x = 8.
      var s = Session.Run("units Meters\nbrep 0,0,0 8,0,1 8,2,1 0,2,0 name=r1\nbrep 0,5,0 8,5,1.5 8,7,1.5 0,7,0 name=r2\nbrep 0,10,0 8,10,0.1 8,12,0.1 0,12,0 name=low\n"
        + "brep 0,15,0 8,15,1 8,17,1 0,17,0 / 8,15,1 8,15,0 8,17,0 8,17,1 name=rk", command, "r1 r2", "0.3");
      // a group per ramp, each evening out the typed step on its own: 1 m in 3 treads, then 1.5 m in 5 of 0.3
      var ramps = s.Added.GroupBy(o => o.Attributes.GetGroupList().Single()).OrderBy(g => Box(g.First()).Min.Y).ToArray();
      Assert.Equal(new[] { 3, 5 }, ramps.Select(g => g.Count()));
      for (int i = 0; i < 2; i++)
      {
        var treads = ramps[i].OrderBy(o => Box(o).Min.Z).ToArray();
        double n = treads.Length, rise = 1 + 0.5 * i;
        for (int k = 0; k < n; k++)
        {
          var b = Box(treads[k]);
          // Tread k of n spans x from 8k/n to 8 and z from rise·k/n to rise·(k+1)/n. Example: r1
          // with k = 1 spans x 2.667 to 8 and z 0.333 to 0.667.
          Assert.Equal((Math.Round(8 * k / n, 9), 8.0, Math.Round(rise * k / n, 9), Math.Round(rise * (k + 1) / n, 9)), (Math.Round(b.Min.X, 9), b.Max.X, Math.Round(b.Min.Z, 9), Math.Round(b.Max.Z, 9)));
        }
      }
      // a ramp lower than one step gets no tread, nor does a cancelled height; a ramp's vertical face is no tread
      int count = s.Doc.Objects.Count();
      s.Then(command, "low", "0.3");
      Assert.True(s.Doc.Views.RedrawEnabled);
      s.Then(command, "r1", "Cancel", command, "rk", "0.3");
      // Only rk's three treads were added.
      Assert.Equal(count + 3, s.Doc.Objects.Count());
    }

    [Fact]
    public void LineOfSightColoursTheVerticesThatTheOpaqueObjectsHide_SeeingThroughHoles()
    {
      // Eye at z = 6 over four ground vertices at z = −4, beneath a 10 × 10 roof slab from z 0 to
      // 1 with a 2 × 2 hole at its centre.
      var s = Session.Run($"point 0,0,6 name=eye\nmesh 0,0,-4 3,0,-4 20,0,-4 0,0.5,-4 faces=0,1,2;0,2,3 name=ground\n{Prism(1, Square(-5, -5, 10), Square(-1, -1, 2).Reverse().ToArray())} name=roof",
        "LineOfSight", "eye", "ground", "roof");
      var colors = ((Mesh)s.Named("ground").Geometry).VertexColors.Select(c => c.ToArgb()).ToArray();
      int blue = Color.FromArgb(0, 131, 197).ToArgb(), white = Color.FromArgb(255, 255, 255).ToArgb();
      // Blue marks a seen vertex and white a hidden one. The sight line to (3, 0) crosses the slab
      // at x = 1.5 and x = 1.8, outside the hole, so that vertex is white. (0, 0) and (0, 0.5) are
      // seen through the hole, and (20, 0) past the slab's edge.
      Assert.Equal(new[] { blue, white, blue, blue }, colors);
      // a surface to analyze, a mesh and a curve as opaque objects, a vertex hidden from both view points
      var s2 = Session.Run("point 0,0,10 name=a\npoint 10,0,10 name=b\nbrep 0,0,0 10,0,0 10,1,0 0,1,0 name=floor\nmesh -1,-1,5 6,-1,5 6,2,5 -1,2,5 faces=0,1,2,3 name=m\nline 0,5,0 1,5,0 name=c",
        "LineOfSight", "a b", "floor", "m c");
      // The floor comes back as a mesh.
      var floor = Assert.IsType<Mesh>(s2.Named("floor").Geometry);
      // Vertices at x = 0 are hidden from a (straight down through m) and from b (crossing z = 5
      // at x = 5), so they are white. Vertices at x = 10 are blocked from a but seen from b, so
      // they take the paler blue.
      Assert.Equal(floor.Vertices.ToPoint3dArray().Select(v => v.X == 0 ? white : Color.FromArgb(127, 193, 226).ToArgb()), floor.VertexColors.Select(c => c.ToArgb()));
    }

    [Fact]
    public void ProjectCornersToMeshDropsCornersOntoTheMesh_OrToTheHeightOfTheClosestPoint()
    {
      // The terrain corners lie on the plane z = 0.1x + 0.1y. s1's fourth corner (12, 4) falls
      // outside the terrain.
      var s = Session.Run("layer \"Site\"\nmesh 0,0,0 10,0,1 10,10,2 0,10,1 faces=0,1,2,3 name=terrain\nbrep 1,1,5 4,1,5 4,4,5 12,4,5 name=s1 layer=Site",
        "ProjectCornersToMesh", "s1", "terrain");
      var breps = s.Doc.Objects.GetObjectList(ObjectType.Brep).ToArray();
      // The original s1 stays at z = 5, and four points are added.
      Assert.Equal(new[] { 5.0, 5, 5, 5 }, ((Brep)breps[0].Geometry).Vertices.Select(v => v.Location.Z));
      Assert.Equal(4, s.Doc.Objects.GetObjectList(ObjectType.Point).Count());
      Assert.Equal(new[] { "s1" }, breps.Skip(1).Select(o => o.Name));
      var z = ((Brep)breps[1].Geometry).Vertices.Select(v => Math.Round(v.Location.Z, 9)).ToArray();
      // (1,1) → 0.2, (4,1) → 0.5, (4,4) → 0.8 on that plane.
      Assert.Equal(new[] { 0.2, 0.5, 0.8 }, z.Take(3));
      Assert.Equal(((Mesh)s.Named("terrain").Geometry).ClosestPoint(new Point3d(12, 4, 5)).Z, z[3], 9);
    }

    [Fact]
    public void DisplayColorByMaterialReachesIntoBlockDefinitions()
    {
      var s = Session.Run("block \"B\"\nline 0,0,0 1,0,0 block=B\ninstance B at=0,0,0 name=i", "DisplayColorByMaterial", "i");
      Assert.Equal(ObjectColorSource.ColorFromMaterial, s.Named("i").Attributes.ColorSource);
      Assert.Equal(ObjectColorSource.ColorFromMaterial, s.Doc.InstanceDefinitions.Find("B").GetObjects().Single().Attributes.ColorSource);
    }

    [Fact]
    public void RandomMaterialAddsGreyMaterialsOnce_AndGivesEachObjectOne()
    {
      var s = Session.Run("box 0,0,0 1,1,1 name=a\nbox 2,0,0 3,1,1 name=b", "RandomMaterial", "a b", "RandomMaterial", "a");
      // A second run adds no materials beyond 256.
      Assert.Equal(256, s.Doc.Materials.Count);
      Assert.Equal(Color.FromArgb(7, 7, 7).ToArgb(), s.Doc.Materials.FindIndex(s.Doc.Materials.Find("Gray 7", true)).DiffuseColor.ToArgb());
      foreach (var o in s.Doc.Objects)
      {
        // Each material's name carries the grey level of its diffuse colour.
        Assert.Equal(ObjectMaterialSource.MaterialFromObject, o.Attributes.MaterialSource);
        var m = s.Doc.Materials.FindIndex(o.Attributes.MaterialIndex);
        Assert.Equal("Gray " + m.DiffuseColor.R, m.Name);
      }
    }

    [Fact]
    public void ApplyBlockRedraws()
    {
      var s = new Session("");
      s.Doc.Views.RedrawEnabled = false;
      s.Then("ApplyBlock");
      Assert.True(s.Doc.Views.RedrawEnabled);
      Assert.Equal(1, s.Doc.Views.RedrawCount);
    }

    const string Chair = "Enscape AssetDefinition - Office Chair::Enscape AssetDefinition", Person = "Enscape AssetDefinition - Standing Persn::Enscape AssetDefinition";
    const string Plant = "Enscape AssetDefinition - Potted Plant::Enscape AssetDefinition", Chair2 = "Enscape AssetDefinition - Office Chair 2::Enscape AssetDefinition";

    [Theory]
    [InlineData("EnscapeBlocksFromRevit", "Office Chair")]
    [InlineData("EnscapeBlocksFromSketchup", "Office Chair,Potted Plant")]
    [InlineData("EnscapeBlocksFromRiR", "Office Chair,Standing Person")]
    public void EnscapeBlocksBecomeOneMeshWithTheAssetsUserStrings(string command, string assets)
    {
      // The first chair block holds two boxes, and the person and first plant blocks each hold a
      // mesh. The second plant block holds an extrusion, and the second chair block holds a box
      // and a line.
      var s = Session.Run($"block \"{Chair}\"\nbox 0,0,0 1,1,1 block=\"{Chair}\"\nbox 0,0,2 1,1,3 block=\"{Chair}\"\nblock \"Plant Potted Plant\"\n"
        + $"mesh 0,0,0 1,0,0 0,1,0 faces=0,1,2 block=\"Plant Potted Plant\"\nblock \"{Person}\"\nmesh 0,0,0 1,0,0 0,1,0 faces=0,1,2 block=\"{Person}\"\n"
        + $"block \"{Plant}\"\nextrusion 0,0,0 1,0,0 1,1,0 0,1,0 path=0,0,1 block=\"{Plant}\"\nblock \"{Chair2}\"\nbox 0,0,0 1,1,1 block=\"{Chair2}\"\nline 0,0,0 1,0,0 block=\"{Chair2}\"", command);
      Assert.DoesNotContain("Exception", s.Output);
      var ids = new Dictionary<string, string> { { "Office Chair", "5c3e2d1a-7b7e-4f0e-9a53-0d6a4b8f2c11" }, { "Potted Plant", "9a1f4b20-3c6d-4e8a-b5f7-2e9d0c4a7b36" }, { "Standing Person", "e7b2c9d4-5f1a-4c3e-8d6b-1a0f9e2c5d48" } };
      var path = Path.Combine(s.Folder, "out.3dm");
      s.Then("_SaveAs", path);
      // Each converted asset shows up in the saved text as a line carrying the asset Id user
      // string.
      var written = File.ReadAllLines(path).Where(l => l.Contains("geo.Enscape.Asset.Id")).ToArray();
      // The 36 characters after Id=" are compared in the order the InlineData lists the assets.
      Assert.Equal(assets.Split(',').Select(a => ids[a]), written.Select(l => l.Split(new[] { "Id=\"" }, 0)[1].Substring(0, 36)));
      Assert.All(written, l => Assert.Contains("geo.Enscape.Asset.Source=\"REMOTE\" geo.Enscape.Asset.UnitScale=\"1000\"", l));
      // The chair block's two boxes become a single mesh of 24 faces.
      Assert.Equal(24, ((Mesh)s.Doc.InstanceDefinitions.Find(Chair).GetObjects().Single().Geometry).Faces.Count);
      // a block of extrusions, or of a brep and a curve, is no mesh asset: it keeps its objects
      Assert.IsType<Extrusion>(s.Doc.InstanceDefinitions.Find(Plant).GetObjects().Single().Geometry);
      Assert.Equal(2, s.Doc.InstanceDefinitions.Find(Chair2).GetObjects().Length);
    }
  }
}
