/*
 * For each selected curve, lofts a lens-shaped surface between two smooth curves that run from the
 * curve's start to its end through its midpoint raised and lowered along world Z, and adds all
 * results to one new group. The bulge is the curve length divided by a span ratio the user enters
 * (default 19), so a 19-unit curve at the default rises 1 unit above and 1 unit below its
 * midpoint.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;

namespace RhinoCommands
{
  public class LensTruss : Command
  {
    public LensTruss()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      _instance = this;
    }


    private static LensTruss _instance;
    

    public static LensTruss Instance
    {
      get { return _instance; }
    }

    ///// <returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get { return "LensTruss"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go = new GetObject();
      go.SetCommandPrompt("Select truss Center Lines");
      go.ReferenceObjectSelect = true;
      go.SubObjectSelect = true;
      go.GroupSelect = false;
        go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
      go.GetMultiple(1, 0);
      if (go.CommandResult() != Rhino.Commands.Result.Success)
            return go.CommandResult();

      var ratio = new GetNumber();
      ratio.SetDefaultNumber(19);
      ratio.SetCommandPrompt("span ratio = l/d");
      // The lower limit is the model tolerance, exclusive, so the prompt refuses zero and negative
      // input; the guard below still swaps any non-positive result for 1.0 so the height division
      // can neither divide by zero nor flip the bulge.
      ratio.SetLowerLimit(doc.ModelAbsoluteTolerance, true);
      ratio.Get();
      double span_ratio = ratio.Number();
      if (span_ratio <= 0.0) span_ratio = 1.0;

      // One group is shared by every loft made in this run, so they select together; each brep
      // gets these same attributes.
      int GroupIndex = doc.Groups.Add();
      ObjectAttributes attribs = new ObjectAttributes();
      attribs.AddToGroup(GroupIndex);
      attribs.WireDensity = -1;

      for (int i=0; i <go.ObjectCount; i++)
      {
        Curve crv = go.Object(i).Curve();
        // The midpoint is taken by arc length, not by parameter, so the apex sits halfway along
        // uneven curves too; the offset is always world Z, whatever plane the curve lies in.
        Point3d mid_pt = crv.PointAtNormalizedLength(0.5);
        double height = crv.GetLength() / span_ratio;
        Vector3d vt = Vector3d.ZAxis * height;

        List<Curve> baseCurves = new List<Curve>();

        List<Point3d> pts1 = new List<Point3d>();
        pts1.Add(crv.PointAtStart);
        pts1.Add(mid_pt + vt);
        pts1.Add(crv.PointAtEnd);

        List<Point3d> pts2 = new List<Point3d>();
        pts2.Add(crv.PointAtStart);
        pts2.Add(mid_pt + vt*-1);
        pts2.Add(crv.PointAtEnd);

        // Degree 3 through three points gives a smooth curve; both curves share the input's
        // endpoints, so the loft pinches to a point at each end.
        Curve crv1 = Curve.CreateInterpolatedCurve(pts1, 3);
        Curve crv2 = Curve.CreateInterpolatedCurve(pts2, 3);

        baseCurves.Add(crv1);
        baseCurves.Add(crv2);

        // A normal, open loft between the upper and lower curves; every brep it returns is added.
        var breps = Brep.CreateFromLoft(baseCurves, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);

        if (breps.Length > 0)
        {
            for (int b = 0; b < breps.Length; b++)
            {
                doc.Objects.AddBrep(breps[b], attribs);
            }
        }

      }
      return Result.Success;
        }
  }
}
