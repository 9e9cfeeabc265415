using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Input;
using Rhino.DocObjects;

namespace Corgi
{
  public class RibbonMultiple : Command
  {
    public RibbonMultiple()
    {
      Instance = this;
    }
    ///<summary>The only instance of the RibbonMultiple command.</summary>
    public static RibbonMultiple Instance { get; private set; }

    public override string EnglishName => "RibbonMultiple";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      ObjRef[] lineRefs;
      Result rc = RhinoGet.GetMultipleObjects("select curves", false, ObjectType.Curve, out lineRefs);
      if (rc != Result.Success)
        return rc;
      double dbWidth = Settings.GetDouble("RibbonMultipleTotalWidth", 1.0);
      if (RhinoGet.GetNumber("Total Width", true, ref dbWidth, double.MinValue, double.MaxValue) == Result.Cancel)
        return Result.Cancel;
      Settings.SetDouble("RibbonMultipleTotalWidth", dbWidth);
      doc.Views.RedrawEnabled = false;

      double halfWidth = dbWidth * 0.5;
      for (int i = 0; i < lineRefs.Length; i++)
      {
        Curve crv = lineRefs[i].Curve();
        // Curve offset does not support start/end offset
        // (e.g., to strech both, or create similar/fixed hight ramp)

        // Exclamation:
        // Rhino curve offset uses a tolerance value to create curvature values that may be insignificant.
        // On a 2 to 1 slope, these curavture values have been measured at unit 1e-10 (about 1,000,000 less than .1MM)
        // But the accuracy of the slope may require the hiearchy of tolerance clearance.
        Curve[] outCurveWrong = crv.Offset(Plane.WorldXY, halfWidth, doc.ModelAbsoluteTolerance, CurveOffsetCornerStyle.Sharp);
        Curve[] outCurveWrongInverse = crv.Offset(Plane.WorldXY, -halfWidth, doc.ModelAbsoluteTolerance, CurveOffsetCornerStyle.Sharp);
        Curve[] loft = new Curve[2];
        if (outCurveWrong.Length == 0 || outCurveWrongInverse.Length == 0)
        {
          continue;
        }

        loft[0] = outCurveWrong[0];
        loft[1] = outCurveWrongInverse[0];
        Brep[] loftSurface = Brep.CreateFromLoft(loft, Point3d.Unset, Point3d.Unset, LoftType.Loose, crv.IsClosed);
        if (loftSurface.Length == 0)
        {
          // Skip failed lofts so a long run over many curves is not interrupted.
          continue;
        }

        doc.Objects.AddSurface(loftSurface[0].Surfaces[0]);
      }
      doc.Views.RedrawEnabled = true;
      doc.Views.Redraw();
      return (Result.Success);

    }
  }
}
