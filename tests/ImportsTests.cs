using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rhino.Geometry;
using Xunit;

namespace Corgi.Tests
{
  /// <summary>Imports, earth location and point clouds.</summary>
  public class ImportsTests
  {
    /// <summary>Runs the lines while a person answers the Windows Forms file dialog: types the path, presses Enter.</summary>
    static Session Pick(Session s, string path, params string[] lines)
    {
      // The answer is registered before the lines run, because the command opens the dialog while
      // it is running.
      Session.AnswerDialog("Open", path);
      return s.Then(lines);
    }

    static string Write(Session s, string name, string text) { var p = Path.Combine(s.Folder, name); File.WriteAllText(p, text); return p; }

    static PointCloud Cloud(Session s, string name) => (PointCloud)s.Named(name).Geometry;

    [Fact]
    public void ImportXYZMakesOneCloudGreyByIntensityOrColouredByRgb()
    {
      var s = new Session("");
      // Three columns give grey 127, a fourth column is an intensity used as grey, and six columns
      // are RGB.
      Pick(s, Write(s, "scan.xyz", "0 0 0\n1 0 0 200\n2 0 0 255 0 0\n"), "ImportXYZ");
      var pc = (PointCloud)s.Added.Single().Geometry;
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 0, 0) }, pc.GetPoints());
      Assert.Equal(new[] { Color.FromArgb(127, 127, 127), Color.FromArgb(200, 200, 200), Color.FromArgb(255, 0, 0) }.Select(c => c.ToArgb()), pc.GetColors().Select(c => c.ToArgb()));
      Assert.Contains("pointCount = 3", s.Output);
      // a header, tabs, runs of spaces and a blank last line, read with a comma-decimal culture
      InCulture("de-DE", () => Pick(s, Write(s, "scan2.xyz", "X Y Z R G B\n0.5\t1.5\t2\t0\t0\t255\n3  4   5.25\n\n"), "ImportXYZ"));
      pc = (PointCloud)s.Added.Last().Geometry;
      Assert.Equal(new[] { new Point3d(0.5, 1.5, 2), new Point3d(3, 4, 5.25) }, pc.GetPoints());
      // The header is skipped, and the row without colour falls back to grey 127.
      Assert.Equal(new[] { Color.Blue.ToArgb(), Color.FromArgb(127, 127, 127).ToArgb() }, pc.GetColors().Select(c => c.ToArgb()));
    }

    static void InCulture(string name, Action action)
    {
      // The culture is restored in finally, so a failing action cannot leave it changed for later
      // tests on this thread.
      var old = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
      try { action(); }
      finally { Thread.CurrentThread.CurrentCulture = old; }
    }

    [Fact]
    public void ImportLASReadsClassAtOffset15AndIntensityUnsigned()
    {
      // LAS 1.2, point format 0 (20-byte records), scale 0.01, offset 1000,2000,0
      var las = new byte[227 + 3 * 20];
      "LASF".Select(c => (byte)c).ToArray().CopyTo(las, 0);
      las[24] = 1; las[25] = 2;
      BitConverter.GetBytes(227u).CopyTo(las, 96);
      BitConverter.GetBytes((short)20).CopyTo(las, 105);
      BitConverter.GetBytes(3u).CopyTo(las, 107);
      for (int k = 0; k < 3; k++) BitConverter.GetBytes(0.01).CopyTo(las, 131 + 8 * k);
      BitConverter.GetBytes(1000.0).CopyTo(las, 155); BitConverter.GetBytes(2000.0).CopyTo(las, 163);
      // classes 2, 2 and 6; the second point withheld (0x80), the third synthetic (0x20): flags, not classes
      int[][] points = { new[] { 150, 250, 300, 65535, 2 }, new[] { 0, 0, 0, 0, 0x82 }, new[] { 100, 100, 100, 40000, 0x26 } };
      for (int j = 0; j < 3; j++)
      {
        int o = 227 + 20 * j;
        for (int k = 0; k < 3; k++) BitConverter.GetBytes(points[j][k]).CopyTo(las, o + 4 * k);
        // Intensity is written unsigned. 40000 is above 32767, so a signed read would turn it
        // negative.
        BitConverter.GetBytes((ushort)points[j][3]).CopyTo(las, o + 12);
        las[o + 14] = 0x11; las[o + 15] = (byte)points[j][4]; las[o + 16] = 7;
      }
      var s = new Session("");
      File.WriteAllBytes(Path.Combine(s.Folder, "scan.las"), las);
      Pick(s, Path.Combine(s.Folder, "scan.las"), "ImportLAS");
      // First point: 150 × 0.01 + 1000 = 1001.5, 250 × 0.01 + 2000 = 2002.5 and 300 × 0.01 = 3.
      // The withheld second point still reads as class 2 and stays in Ground.
      Assert.Equal(new[] { new Point3d(1001.5, 2002.5, 3), new Point3d(1000, 2000, 0) }, Cloud(s, "Ground").GetPoints());
      Assert.Equal(new[] { 254, 0 }, Cloud(s, "Ground").GetColors().Select(c => (int)c.R));
      // The class 6 point goes to its own Building cloud.
      Assert.Equal(Color.FromArgb(155, 155, 155).ToArgb(), Cloud(s, "Building").GetColors().Single().ToArgb());
    }

    /// <summary>
    /// Way 10 is a closed building square starting at the anchor node. Way 13 sits a degree north,
    /// about 111 km away.
    /// </summary>
    const string Osm = "<osm version=\"0.6\">\n"
      + "<node id=\"1\" lat=\"35.0\" lon=\"139.0\"/><node id=\"2\" lat=\"35.0\" lon=\"139.001\"/><node id=\"3\" lat=\"35.001\" lon=\"139.001\"/>\n"
      + "<node id=\"4\" lat=\"35.001\" lon=\"139.0\"/><node id=\"5\" lat=\"35.002\" lon=\"139.0\"/><node id=\"6\" lat=\"35.002\" lon=\"139.002\"/>\n"
      + "<node id=\"7\" lat=\"36.0\" lon=\"139.0\"/><node id=\"8\" lat=\"36.001\" lon=\"139.0\"/>\n"
      + "<way id=\"10\"><nd ref=\"1\"/><nd ref=\"2\"/><nd ref=\"3\"/><nd ref=\"4\"/><nd ref=\"1\"/><tag k=\"building\" v=\"yes\"/></way>\n"
      + "<way id=\"11\"><nd ref=\"4\"/><nd ref=\"5\"/><tag k=\"highway\" v=\"residential\"/></way>\n"
      + "<way id=\"12\"><nd ref=\"5\"/><nd ref=\"6\"/><nd ref=\"3\"/><nd ref=\"5\"/><tag k=\"aeroway\" v=\"terminal\"/></way>\n"
      + "<way id=\"13\"><nd ref=\"7\"/><nd ref=\"8\"/><tag k=\"highway\" v=\"primary\"/></way>\n</osm>\n";

    /// <summary>The map with a building way whose second node is missing from the file (one point: no curve).</summary>
    static readonly string OsmWithBrokenWay = Osm.Replace("</osm>", "<way id=\"14\"><nd ref=\"4\"/><nd ref=\"99\"/><tag k=\"building\" v=\"yes\"/></way>\n</osm>");

    /// <summary>Ways per layer; the building's far corner, 0.001 degrees north-east of the anchor at latitude 35, in meters (model units per meter given).</summary>
    static void AssertWays(Session s, string all, int allCount, string buildings, string terminals, double perMeter = 1)
    {
      Assert.Equal(allCount, s.Doc.Objects.FindByLayer(all).Length);
      var b = s.Doc.Objects.FindByLayer(buildings).Single().Geometry.GetBoundingBox(true);
      // 0.001° of latitude is 111.32 m; 0.001° of longitude at 35° is 111.32 × cos 35° ≈ 91.19 m.
      Assert.Equal(new[] { 0, 0, 91.19, 111.32 }, new[] { b.Min.X, b.Min.Y, b.Max.X, b.Max.Y }.Select(v => Math.Round(v / perMeter, 2)));
      Assert.Single(s.Doc.Objects.FindByLayer(terminals));
      Assert.Equal(35, s.Doc.EarthAnchorPoint.EarthBasepointLatitude);
      Assert.Equal(139, s.Doc.EarthAnchorPoint.EarthBasepointLongitude);
    }

    [Fact]
    public void ImportOsmFilePlacesWaysByTheAnchorOnTheirLayers()
    {
      var s = new Session("units Meters\n");
      // A comma-decimal culture checks that coordinates such as 35.0 still parse as dot decimals.
      InCulture("de-DE", () => Pick(s, Write(s, "map.osm", OsmWithBrokenWay), "ImportOsmFile", "35", "139"));
      AssertWays(s, "5-light", 4, "1-heavy", "0-x-heavy");
    }

    [Fact]
    public void ImportOSMDownloadsTheEightKilometreBoxFromTheMapServer()
    {
      var s = new Session("units Millimeters\n");
      // Binding port 0 lets the system choose a free port. The listener is then stopped so the
      // server can take that port.
      var free = new TcpListener(IPAddress.Loopback, 0);
      free.Start();
      int port = ((IPEndPoint)free.LocalEndpoint).Port;
      free.Stop();
      var server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Overpass.exe")}\" \"{Write(s, "map.osm", OsmWithBrokenWay)}\" http://127.0.0.1:{port}/")
        { UseShellExecute = false, RedirectStandardOutput = true });
      try
      {
        // Waiting for the server's first line keeps the command from sending a request before the
        // server listens.
        Assert.StartsWith("Overpass replacement listening", server.StandardOutput.ReadLine());
        // The variable is cleared in finally, so later tests do not reach this server.
        Environment.SetEnvironmentVariable("CORGI_OVERPASS_URL", $"http://127.0.0.1:{port}/api/map");
        s.Then("ImportOSM", "35", "139");
        // Millimetre units mean 1000 model units per meter. Three objects, not four, land on the
        // light layer; way 13 lies far beyond an eight-kilometre box.
        AssertWays(s, "05-light", 3, "01-heavy", "00-x-heavy", 1000);
      }
      finally { Environment.SetEnvironmentVariable("CORGI_OVERPASS_URL", null); server.Kill(); }
    }

    [Fact]
    public void ImportGoogleEarthAsksTheLocationThenFramesTheImageOverTheRectangle()
    {
      // The rectangle is picked at 10,50 and then 50,20; the frame spans both corners whichever
      // order they come in.
      var s = Session.Run("units Meters\n", "ImportGoogleEarth", "32.7", "-96.8", "10,50,0", "50,20,0", "_Save");
      var frame = s.Added.Single().Geometry.GetBoundingBox(true);
      Assert.Equal(new Point3d(10, 20, 0), frame.Min);
      Assert.Equal(new Point3d(50, 50, 0), frame.Max);
      var image = Path.Combine(s.Folder, "embedded_files", "googleEarth01.png");
      Assert.True(Directory.Exists(Path.GetDirectoryName(image)));
      var saved = File.ReadAllText(s.Doc.Path);
      // The trailing space stops a longer longitude such as -96.85 from matching.
      Assert.Contains("earthanchor lat=32.7 lon=-96.8 ", saved);
      Assert.Contains("material \"googleEarth01\" texture=\"" + image + "\"", saved);
    }

    [Fact]
    public void ImportEarthAnchorPointCopiesTheAnchorOfAnotherModel()
    {
      var s = new Session("");
      s.Then("ImportEarthAnchorPoint", Write(s, "site.3dm", "earthanchor lat=51.5 lon=-0.12 elev=11 base=5,5,0\n"));
      Assert.Equal(new[] { 51.5, -0.12, 11 }, new[] { s.Doc.EarthAnchorPoint.EarthBasepointLatitude, s.Doc.EarthAnchorPoint.EarthBasepointLongitude, s.Doc.EarthAnchorPoint.EarthBasepointElevation });
      // The other model's base point is copied as well as its location.
      Assert.Equal(new Point3d(5, 5, 0), s.Doc.EarthAnchorPoint.ModelBasePoint);
    }

    [Fact]
    public void SetEarthAnchorPointFromNameFindsTheWeatherStationWhateverTheCase()
    {
      // The station name is typed in lower case.
      var s = Session.Run("", "SetEarthAnchorPointFromName", "usa_tx_dallas-love.field.722583_tmy3");
      var e = s.Doc.EarthAnchorPoint;
      Assert.Equal(new[] { 32.85, -96.85, 134 }, new[] { e.EarthBasepointLatitude, e.EarthBasepointLongitude, e.EarthBasepointElevation });
      Assert.Equal("usa_tx_dallas-love.field.722583_tmy3", e.Name);
      // An empty name must not throw.
      Assert.DoesNotContain("Exception", s.Then("SetEarthAnchorPointFromName", "").Output);
    }

    [Fact]
    public void ImportColorSchemeParsesTheTable()
    {
      var s = new Session("");
      // The table is tab-separated and has a header row.
      Pick(s, Write(s, "scheme.tsv", "r\tg\tb\thex\tmaterial\tdeltaE\n255\t0\t0\t#FF0000\tbrick\t1.5\n0\t128\t0\t#008000\tmoss\t2\n"), "ImportColorScheme");
      Assert.Contains("Color Scheme imported", s.Output);
    }

    [Fact]
    public void PointCloudColorTakesEachPointsColourFromTheImageBelowOrAbove()
    {
      // A fresh name in the temp folder keeps concurrent runs from sharing one image.
      var image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
      using (var b = new Bitmap(2, 2))
      {
        b.SetPixel(0, 0, Color.Red); b.SetPixel(1, 0, Color.Lime); b.SetPixel(0, 1, Color.Blue); b.SetPixel(1, 1, Color.White);
        b.Save(image);
      }
      var s = new Session($"material \"photo\" texture=\"{image}\"\nbrep 0,0,0 4,0,0 4,2,0 0,2,0 name=img material=0 materialsource=MaterialFromObject\n"
        + "material \"plain\" color=7,7,7\nbrep 0,0,1 4,0,1 4,2,1 0,2,1 name=untextured material=1 materialsource=MaterialFromObject\n"
        + "pointcloud 1,1.5,5 3,1.5,-2 1,0.5,0 3,0.5,0 9,9,0 name=pc\n").Then("PointCloudColor", "pc", "img");
      // The 4 × 2 surface maps the image's top row to high y, so 1,1.5 gets top-left red and 3,0.5
      // gets bottom-right white. Points above and below the surface (z 5 and -2) are coloured
      // alike, and 9,9 off the surface gets black.
      Assert.Equal(new[] { Color.Red, Color.Lime, Color.Blue, Color.White, Color.Black }.Select(c => c.ToArgb()), Cloud(s, "pc").GetColors().Select(c => c.ToArgb()));
      // an image surface whose material has no texture is passed over
      Assert.DoesNotContain("Exception", s.Then("PointCloudColor", "pc", "untextured").Output);
      Assert.Equal(new[] { Color.Red, Color.Lime, Color.Blue, Color.White, Color.Black }.Select(c => c.ToArgb()), Cloud(s, "pc").GetColors().Select(c => c.ToArgb()));
    }

    [Fact]
    public void PointCloudDeleteInsideKeepsPointsOnTheSurfaceAndTheirColours()
    {
      var s = Session.Run("box 0,0,0 10,10,10 name=b\npointcloud 5,5,5@255,0,0 15,5,5@0,255,0 5,5,10@0,0,255 name=pc\n", "pointCloudDeleteInside", "pc", "b");
      // The point at 5,5,10 lies on the top face and is kept. Only 5,5,5 inside is removed, and
      // the colours stay with their points.
      Assert.Equal(new[] { new Point3d(15, 5, 5), new Point3d(5, 5, 10) }, Cloud(s, "pc").GetPoints());
      Assert.Equal(new[] { Color.Lime.ToArgb(), Color.Blue.ToArgb() }, Cloud(s, "pc").GetColors().Select(c => c.ToArgb()));
      Assert.Contains("clipped 1 points", s.Output);
      // cancelling either prompt leaves the cloud as it is
      Assert.Contains("Command canceled.", s.Then("pointCloudDeleteInside", "Cancel").Output);
      Assert.Contains("Command canceled.", s.Then("pointCloudDeleteInside", "pc", "Cancel").Output);
      Assert.Equal(2, Cloud(s, "pc").Count);
    }

    [Fact]
    public void PointCloudDeleteOutsideDropsPointsInTheNotchOfAnLShapedSolid()
    {
      var l = new[] { "0,0,", "10,0,", "10,5,", "5,5,", "5,10,", "0,10," };
      var sides = Enumerable.Range(0, 6).Select(i => $"{l[i]}0 {l[(i + 1) % 6]}0 {l[(i + 1) % 6]}10 {l[i]}10");
      // The bottom loop is listed in reverse, so its face normal points down, away from the solid.
      // Each side joins an outline edge from z 0 to z 10.
      var brep = "brep " + string.Join(" ", l.Reverse().Select(p => p + "0")) + " / " + string.Join(" ", l.Select(p => p + "10")) + " / " + string.Join(" / ", sides);
      var s = Session.Run(brep + " name=L\npointcloud 2,2,2@255,0,0 8,8,2@0,255,0 8,2,2@0,0,255 20,20,20@0,0,0 name=pc\n", "pointCloudDeleteOutside", "pc", "L");
      // 8,8,2 sits in the notch (x and y between 5 and 10) and 20,20,20 lies outside; both are
      // dropped, giving "clipped 2".
      Assert.Equal(new[] { new Point3d(2, 2, 2), new Point3d(8, 2, 2) }, Cloud(s, "pc").GetPoints());
      Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, Cloud(s, "pc").GetColors().Select(c => c.ToArgb()));
      Assert.Contains("clipped 2 points", s.Output);
      // cancelling either prompt leaves the cloud as it is
      Assert.Contains("Command canceled.", s.Then("pointCloudDeleteOutside", "Cancel").Output);
      Assert.Contains("Command canceled.", s.Then("pointCloudDeleteOutside", "pc", "Cancel").Output);
      Assert.Equal(2, Cloud(s, "pc").Count);
    }
  }
}
