/*
 * Turns each selected ramp-like Brep into stacked tread solids. The object's height is split into
 * equal steps, and each non-vertical face is swept into a capped solid. That solid is sliced at
 * the base of every step, and each slice outline is extruded up one step height. Each object's
 * treads are added as one group, with view redraw off for the whole run.
 */
using System;
using System.Collections.Generic; // needed for syntax
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;

using Command = Rhino.Commands.Command;

namespace Corgi
{
    public class StairsFromRamp : Command
    {
        public StairsFromRamp() { Instance = this; }
        ///<summary>The only instance of this command.</summary>
        public static StairsFromRamp Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName { get { return "StairsFromRamp"; } }
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode) {
            // UnitScale gives the factor from meters to model units, so the default 0.178 m step
            // becomes 178 in a millimeter model.
            double dScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            double dHeight = .178 * dScale;

            // SELECT
            RhinoGet.GetMultipleObjects("select geometry", false, ObjectType.Brep, out ObjRef[] refs);
              if (refs == null) return Rhino.Commands.Result.Nothing;
            // INPUT
            if (RhinoGet.GetNumber("Height of Step", true, ref dHeight, doc.ModelAbsoluteTolerance, double.MaxValue) == Rhino.Commands.Result.Cancel) return Rhino.Commands.Result.Cancel;
            doc.Views.RedrawEnabled = false;

            List<Extrusion> treads = new List<Extrusion>();
            List<Surface> risers = new List<Surface>();

            for (int r = 0; r < refs.Length; r ++)
            {
                Brep brep = refs[r].Brep();
                BoundingBox box = brep.GetBoundingBox(true);
                
                Plane origin = new Plane(box.Min, Vector3d.ZAxis); //gizmo

                var pts = new List<Point3d>();
                // The polyline runs straight up from the box's lowest corner to its top height and
                // sets both the step positions and the sweep path.
                Point3d max = box.Min;
                max.Z = box.Max.Z;
                pts.Add(box.Min);
                pts.Add(max);

                PolylineCurve crv = new PolylineCurve(pts);
                
                // Truncation makes each step at least dHeight tall: a 1.0 m box with 0.178 m gives
                // 5 steps, so dStep is 0.2 m.
                int iSubD = (int)((box.Max.Z - box.Min.Z) / dHeight);
                if (iSubD < 1) continue; // lower than one step
                double dStep = (box.Max.Z - box.Min.Z) / iSubD;
                var param = crv.DivideByCount(iSubD, true);

                // DivideByCount with ends included returns iSubD + 1 parameters; the top one is
                // dropped, leaving one plane at the base of each step.
                Plane[] stepPlanes = new Plane[param.Length - 1];

                for (int j = 0; j < stepPlanes.Length; j++)
                {
                    stepPlanes[j] = new Plane(crv.PointAt(param[j]), Vector3d.ZAxis);
                }

                for (int i = 0; i < brep.Faces.Count; i++)
                {
                    PolylineCurve ln = new PolylineCurve(crv);
                    ln.Reverse();

                    // Each face is swept along a reversed copy of the vertical line and capped
                    // into a solid that the step planes can cut.
                    Brep ex = brep.Faces[i].CreateExtrusion(ln, true);
                    if (ex == null) continue; // a vertical face
                    
                    for (int j = 0; j < stepPlanes.Length; j++)
                    {
                        
                        Intersection.BrepPlane(ex, stepPlanes[j], doc.ModelAbsoluteTolerance, out Curve[] curve, out Point3d[] points);

                        var c = Curve.JoinCurves(curve);

                        for (int k = 0; k < c.Length; k++)
                        {
                            c[k].TryGetPlane(out Plane plane);
                            // When the curve's plane normal points down the curve is reversed, so
                            // the extrusion rises from the cutting plane by dStep.
                            if (plane.PointAt(0, 0, 1).Z < plane.OriginZ) { c[k].Reverse(); }
                            // treads
                            Extrusion ext = Extrusion.Create(c[k], dStep, true);
                            if (ext != null) treads.Add(ext);
                        }
                    }
                }

                // add objects
                List<Guid> guids = new List<Guid>();
                for (int i = 0; i < treads.Count; i++)
                {
                    Guid tr = doc.Objects.AddExtrusion(treads[i]);
                    guids.Add(tr);
                }
                // Each object's treads form their own group, and clearing the list keeps them from
                // being added again with the next object.
                doc.Groups.Add(guids);
                treads.Clear();
            }

            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Rhino.Commands.Result.Success;
        }
    }
}
