/*
 * Collects two point selections and joins them with lines. Depending on a toggle offered during
 * the first pick, it either joins every first point to every second point or joins each first
 * point to its closest second point. All new lines go into one new group, and then the views
 * redraw.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Corgi
{
    public class ConnectAll : Command
    {
        public ConnectAll()
        {
            Instance = this;
        }

        public static ConnectAll Instance { get; private set; }

        public override string EnglishName => "ConnectAll";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Select first group of points.");

            // Starts as true, which selects the all-pairs branch below. CurrentValue is read only
            // after both selections have finished.
            OptionToggle toggle = new OptionToggle(true, "Nearest", "Connect All");

            var gs = new GetObject();
            gs.SetCommandPrompt("Select first points");
            gs.GeometryFilter = ObjectType.Point;
            gs.GroupSelect = true;
            gs.AddOptionToggle("Connect Method", ref toggle);
            // Requires at least one point and sets no upper limit. Any result other than Success
            // ends the command before any line or group is created.
            gs.GetMultiple(1, 0);
            if (gs.CommandResult() != Result.Success)
              return gs.CommandResult();

            Point3d[] ptsA = new Point3d[gs.ObjectCount];
            for (int i = 0; i < ptsA.Length; i++)
            {
                ptsA[i] = gs.Object(i).Point().Location;
            }
            // Clears the first selection before the second prompt starts.
            doc.Objects.UnselectAll();

            var gs2 = new GetObject();
            gs2.SetCommandPrompt("Select next points");
            gs2.GeometryFilter = ObjectType.Point;
            gs2.GroupSelect = true;
            gs2.GetMultiple(1, 0);
            if (gs2.CommandResult() != Result.Success)
              return gs2.CommandResult();

            Point3d[] ptsB = new Point3d[gs2.ObjectCount];
            for (int i = 0; i < ptsB.Length; i++)
            {
                ptsB[i] = gs2.Object(i).Point().Location;
            }
            doc.Objects.UnselectAll();

            List<Line> finalLines = new List<Line>();

            if (toggle.CurrentValue)
            {
                // All-pairs mode builds one line for each combination. For example, 3 first points
                // and 4 second points give 12 lines.
                for (int i = 0; i < ptsA.Length; i++)
                {
                    for (int j = 0; j < ptsB.Length; j++)
                    {
                        Line line = new Line(ptsA[i], ptsB[j]);
                        finalLines.Add(line);
                    }
                }
            }
            else
            {
                for (int i = 0; i < ptsA.Length; i++)
                {
                    // Squared distances rank points the same way as true distances, without square
                    // roots. The first comparison always replaces MaxValue, and the strict < keeps
                    // the earliest of several equally near points.
                    double nearestDist = double.MaxValue;
                    int iter = 0;
                    for (int j = 0; j < ptsB.Length; j++)
                    {
                        double dist = ptsA[i].DistanceToSquared (ptsB[j]);
                        if (dist < nearestDist)
                        {
                            nearestDist = dist;
                            iter = j;
                        }
                    }
                    Line line = new Line(ptsA[i], ptsB[iter]);
                    finalLines.Add(line);
                }
            }

            // One new group holds every created line. The same attributes object carries that
            // group membership into each AddLine call.
            int groupIndex = doc.Groups.Add();

            Rhino.DocObjects.ObjectAttributes attribs = new Rhino.DocObjects.ObjectAttributes();
            attribs.AddToGroup(groupIndex);
            for (int i = 0; i < finalLines.Count; i++)
            {
                doc.Objects.AddLine(finalLines[i], attribs);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
