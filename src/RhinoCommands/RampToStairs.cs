/*
 * Turns each selected brep into stacked extrusions. The brep's bounding-box height is split into
 * whole steps close to a requested step height. Each non-vertical face is swept down along the box
 * height, and those solids are cut at each step level. Every cut section is extruded one step
 * upward. The step height defaults to 0.178 metres in model units and is remembered in plugin
 * settings, and each brep's extrusions form their own group.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input;

namespace Corgi
{
    public class RampToStairs : Command
    {
        public RampToStairs ()
        {
            Instance = this;
        }

        public static RampToStairs Instance { get; private set; }

        public override string EnglishName => "RampToStairs";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Converts metres to model units. For example, the factor is 1000 in a millimetre
            // model, so the default step becomes 178.
            double metersScale = RhinoMath.UnitScale(Rhino.UnitSystem.Meters, doc.ModelUnitSystem);

            //Select Breps to covert
            ObjRef[] boxes;
            var cmd = Rhino.Input.RhinoGet.GetMultipleObjects(
                "select geometry", false, Rhino.DocObjects.ObjectType.Brep, out boxes);
            // Only a null selection ends the command at this point.
            if (boxes == null) { return Result.Nothing; }

            //Get Step Height
            double zStep = Settings.GetDouble("RampToStairsZ", 0.178 * metersScale);
            // The lower bound is the model tolerance, which keeps the step positive so the
            // division below cannot be by zero.
            if (RhinoGet.GetNumber("Height of Step", true, ref zStep, doc.ModelAbsoluteTolerance, double.MaxValue) == Result.Cancel) { return Result.Cancel; }
            Settings.SetDouble("RampToStairsZ", zStep);

            doc.Views.RedrawEnabled = false;

            List<Extrusion> extrusions = new List<Extrusion>();
            List<Surface> bigSrf = new List<Surface>();
            for (int i = 0; i < boxes.Length; i++)
            {
                //Create Origin Plane and Points
                Brep box = boxes[i].Brep();
                BoundingBox bbox = box.GetBoundingBox(true);
                Plane plane = new Plane(bbox.Min, Vector3d.ZAxis);
                List<Point3d> ptsForInterSection = new List<Point3d>();
                Point3d maxZ = bbox.Min;
                maxZ.Z = bbox.Max.Z;
                ptsForInterSection.Add(bbox.Min);
                ptsForInterSection.Add(maxZ);
                // A vertical line from the box's minimum corner up to its top height serves both
                // as the division line and as the sweep path.
                PolylineCurve IntersectionCrv = new PolylineCurve(ptsForInterSection);
                // Truncation gives a whole number of steps, and rampStep then spreads the full
                // height evenly. For example, a height of 1.0 with step 0.178 gives 5 divisions
                // and a real step of 0.2.
                int Divisions = (int)((bbox.Max.Z - bbox.Min.Z) / zStep);
                if (Divisions < 1) { continue; } //lower than one step
                double rampStep = (bbox.Max.Z - bbox.Min.Z) / Divisions;

                //Create Plane Divisions
                double[] DividedCrv = IntersectionCrv.DivideByCount(Divisions, true);
                Plane[] planes = new Plane[DividedCrv.Length - 1];
                for (int j = 0; j < planes.Length; j++)
                {
                    planes[j] = new Plane(IntersectionCrv.PointAt(DividedCrv[j]), Vector3d.ZAxis);
                }

                for (int f = 0; f < box.Faces.Count; f++)
                {
                    // A fresh reversed copy runs from the top down, and each face is extruded
                    // along it.
                    PolylineCurve sketchCurve = new PolylineCurve(IntersectionCrv);
                    sketchCurve.Reverse();
                    Brep extrusion = box.Faces[f].CreateExtrusion(sketchCurve, true);
                    if (extrusion == null) { continue; } //a vertical face


                    for (int p = 0; p < planes.Length; p++)
                    {
                        Curve[] brepPlaneIntersectionCrv;
                        Point3d[] brepPlaneIntersectionPts;
                        Intersection.BrepPlane(extrusion,
                            planes[p],
                            doc.ModelAbsoluteTolerance,
                            out brepPlaneIntersectionCrv,
                            out brepPlaneIntersectionPts);
                        Curve[] joinedCurves = Rhino.Geometry.Curve.JoinCurves(brepPlaneIntersectionCrv);
                        for (int c = 0; c < joinedCurves.Length; c++)
                        {
                            Plane oPlane;
                            joinedCurves[c].TryGetPlane(out oPlane);
                            // A section whose fitted plane faces down is reversed so that
                            // Extrusion.Create builds its rampStep-tall solid upward from the cut
                            // level.
                            if (oPlane.PointAt(0, 0, 1).Z < oPlane.OriginZ)
                            {
                                joinedCurves[c].Reverse();
                            }
                            Extrusion extrCurves = Extrusion.Create(joinedCurves[c], rampStep, true);
                            if (extrCurves != null) { extrusions.Add(extrCurves); }

                        }
                    }
                }
                // Collects the ids for this brep only, so each brep gets its own group.
                List<Guid> ids = new List<Guid>();
                for (int e = 0; e < extrusions.Count; e++)
                {
                    Guid id = doc.Objects.AddExtrusion(extrusions[e]);
                    ids.Add(id);
                }
                doc.Groups.Add(ids);
                // Clears the list so the next brep's group does not include these extrusions.
                extrusions.Clear();
            }
            doc.Views.RedrawEnabled = true;

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
