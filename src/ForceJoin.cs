/*
 * Snaps nearby curve endpoints together and joins the result. The user picks curves, a snap
 * distance and whether to delete the originals. Each curve's start and end are then moved onto
 * close endpoints of curves later in the selection order, and Curve.JoinCurves merges whatever now
 * touches. The joined curves are added to the document and selected. The chosen distance and
 * delete flag are written back to the command settings so they become the defaults on the next
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using Rhino.DocObjects;

namespace Corgi
{
    public class ForceJoin : Command
    {
        public ForceJoin()
        {
            Instance = this;
        }

        ///<summary>The only instance of the ForceJoin command.</summary>
        public static ForceJoin Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "ForceJoin"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // These are the values stored by the previous run, or 1.0 and true on first use.
            double dSnapDistance = Settings.GetDouble("ForceJoinSnapDistance", 1.0);
            bool bDelInput = Settings.GetBool("ForceJoinDeleteInput", true);
            ObjRef[] npEdges;
            if (RhinoGet.GetMultipleObjects("select curves", false, ObjectType.Curve, out npEdges) != Result.Success || npEdges == null)
                return Result.Cancel;
            // Only Cancel aborts, and the number cannot go below 0; any other result keeps the
            // current value.
            if (RhinoGet.GetNumber("distance", true, ref dSnapDistance, 0.0, double.MaxValue) == Result.Cancel)
                return Result.Cancel;
            // The option labels map false to "no" and true to "yes".
            if (RhinoGet.GetBool("delete input", true, "no", "yes", ref bDelInput) == Result.Cancel)
                return Result.Cancel;

            Settings.SetDouble("ForceJoinSnapDistance", dSnapDistance);
            Settings.SetBool("ForceJoinDeleteInput", bDelInput);

            // Redraw stays off while curves are added and deleted, then is switched back on with a
            // single redraw at the end.
            doc.Views.RedrawEnabled = false;

            Curve[] crvs = new Curve[npEdges.Length];
            for (int i = 0; i < npEdges.Length; i++)
                crvs[i] = npEdges[i].Curve();

            Curve[] finalJoin;
            List<Guid> finalJoinIDs;

            // Comparing squared distances avoids a square root per test. With a distance of 0.5
            // the threshold is 0.25, and a gap of exactly 0.5 is not snapped because the test is
            // strict.
            double dSnapD2 = dSnapDistance * dSnapDistance;

            // Each curve is compared only with later curves, so curve i moves toward them and
            // never the reverse. The start is re-read on every pass, so after a snap the
            // comparisons use the moved point and the last later curve in range wins.
            for (int i = 0; i < crvs.Length; i++)
            {
                for (int i1 = i + 1; i1 < crvs.Length; i1++)
                {
                    Point3d compPt = crvs[i].PointAtStart;
                    double d2 = double.MaxValue;

                    // The other curve's start is tried first; its end is checked only when the
                    // start is out of range.
                    d2 = compPt.DistanceToSquared(crvs[i1].PointAtStart);
                    if (d2 < dSnapD2)
                        crvs[i].SetStartPoint(crvs[i1].PointAtStart);
                    else
                    {
                        d2 = compPt.DistanceToSquared(crvs[i1].PointAtEnd);
                        if (d2 < dSnapD2)
                            crvs[i].SetStartPoint(crvs[i1].PointAtEnd);
                        else
                        { }
                    }
                }
                for (int i1 = i + 1; i1 < crvs.Length; i1++)
                {
                    Point3d compPt2 = crvs[i].PointAtEnd;
                    double d2 = double.MaxValue;

                    d2 = compPt2.DistanceToSquared(crvs[i1].PointAtStart);
                    if (d2 < dSnapD2)
                        crvs[i].SetEndPoint(crvs[i1].PointAtStart);
                    else
                    {
                        d2 = compPt2.DistanceToSquared(crvs[i1].PointAtEnd);
                        if (d2 < dSnapD2)
                            crvs[i].SetEndPoint(crvs[i1].PointAtEnd);
                        else
                        { }
                    }
                }
            }
            // Curves whose endpoints now coincide come back joined; the rest come back as separate
            // curves.
            finalJoin = Rhino.Geometry.Curve.JoinCurves(crvs);
            finalJoinIDs = new List<Guid>();

            for (int i = 0; i < finalJoin.Length; i++)
            {
                finalJoinIDs.Add(doc.Objects.AddCurve(finalJoin[i]));
            }

            // The originals are removed only after the joined curves have been added.
            if (bDelInput)
                for (int i = 0; i < npEdges.Length; i++)
                {
                    doc.Objects.Delete(npEdges[i], true, true);
                }

            // Only the new curves are selected, using the IDs collected as they were added.
            doc.Objects.Select(finalJoinIDs);

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
