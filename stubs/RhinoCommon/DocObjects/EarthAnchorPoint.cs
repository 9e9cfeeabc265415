// Stand-in of RhinoCommon for Corgi: the document's earth anchor point (a model base point tied to
// a latitude, longitude and elevation) and its model-to-earth transform: X longitude and Y latitude
// in degrees, Z elevation in meters, on a sphere of WGS84's equatorial radius, model east along X.
using System;
using System.Collections.Generic;
using System.Globalization;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public partial class EarthAnchorPoint
  {
    public double EarthBasepointLatitude { get; set; } = RhinoMath.UnsetValue;
    public double EarthBasepointLongitude { get; set; } = RhinoMath.UnsetValue;
    public double EarthBasepointElevation { get; set; }
    public Point3d ModelBasePoint { get; set; } = Point3d.Origin;
    public string Name { get; set; } = "";
    public bool EarthLocationIsSet() => RhinoMath.IsValidDouble(EarthBasepointLatitude) && RhinoMath.IsValidDouble(EarthBasepointLongitude);

    public Transform GetModelToEarthTransform(UnitSystem modelUnitSystem)
    {
      double s = RhinoMath.UnitScale(modelUnitSystem, UnitSystem.Meters);
      double metersPerDegree = Math.PI / 180 * 6378137.0;
      // Rhino's own transform honours the anchor's ModelNorth and ModelEast. This stub has
      // neither, so model Y always maps to latitude.
      double sx = s / (metersPerDegree * Math.Cos(RhinoMath.ToRadians(EarthBasepointLatitude))), sy = s / metersPerDegree;
      var b = ModelBasePoint;
      var t = Transform.Identity;
      t.M00 = sx; t.M03 = EarthBasepointLongitude - b.X * sx;
      t.M11 = sy; t.M13 = EarthBasepointLatitude - b.Y * sy;
      t.M22 = s; t.M23 = EarthBasepointElevation - b.Z * s;
      return t;
    }
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    EarthAnchorPoint earthAnchorPoint;
    public EarthAnchorPoint EarthAnchorPoint { get => earthAnchorPoint ?? (earthAnchorPoint = new EarthAnchorPoint()); set => earthAnchorPoint = value; }
  }

  internal static partial class TextForm
  {
    [TextFormWriter(5)]
    static IEnumerable<string> WriteEarthAnchor(RhinoDoc doc)
    {
      var e = doc.EarthAnchorPoint;
      if (e.EarthLocationIsSet())
        yield return string.Format(CultureInfo.InvariantCulture, "earthanchor lat={0:R} lon={1:R} elev={2:R} base={3} name={4}",
          e.EarthBasepointLatitude, e.EarthBasepointLongitude, e.EarthBasepointElevation, e.ModelBasePoint, TextLine.Quote(e.Name));
    }
    [TextForm("earthanchor")]
    static void ReadEarthAnchor(TextLine l)
    {
      if (!l.Importing) l.Doc.EarthAnchorPoint = new EarthAnchorPoint { EarthBasepointLatitude = l.Double("lat", 0), EarthBasepointLongitude = l.Double("lon", 0),
        EarthBasepointElevation = l.Double("elev", 0), ModelBasePoint = l.Point("base", Point3d.Origin), Name = l.Get("name", "") };
    }
  }
}
