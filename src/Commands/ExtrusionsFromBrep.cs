/*
 * Replaces selected breps, including breps inside block definitions, with extrusion geometry when
 * the brep can be rebuilt as a straight extrusion of one of its face outlines. RunCommand walks
 * the selection. Block instances go to extrusionFromBlock, which recurses into nested blocks and
 * rewrites each definition's geometry list. Plain breps go to extrusionFromBrep and are replaced
 * in the document only when a matching extrusion comes back. extrusionFromBrepBlock wraps that
 * conversion so a block member keeps its original geometry when nothing matches.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Linq;
using System;
using Rhino.DocObjects;

namespace Corgi
{
    public class ExtrusionsFromBrep : Command
    {
        public ExtrusionsFromBrep()
        {
            Instance = this;
        }

        public static ExtrusionsFromBrep Instance { get; private set; }
        public override string EnglishName => "ExtrusionsFromBrep";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
           
            RhinoApp.WriteLine("replace Breps with Extrusions");



            GetObject go = new GetObject();
            go.SetCommandPrompt("Select objects");
            go.ReferenceObjectSelect = true;
            go.SubObjectSelect = false;
            go.GroupSelect = true;
            go.GeometryFilter = Rhino.DocObjects.ObjectType.AnyObject;
            // GetMultiple(1, 0) needs at least one object and sets no upper limit; a cancel or any
            // other non-success result ends the command with the document untouched.
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return go.CommandResult();

            ObjRef[] objrefs = go.Objects();


            foreach (ObjRef objref in objrefs)
            {
                

                RhinoObject obj = objref.Object();

                

                // The conversion happens inside the block definition, so every instance of that
                // block changes, not only the selected one.
                if (obj.ObjectType == Rhino.DocObjects.ObjectType.InstanceReference)
                {
                    extrusionFromBlock(doc, obj);
                }

                if (obj.ObjectType == Rhino.DocObjects.ObjectType.Brep)
                {
                    Extrusion extr = extrusionFromBrep(doc, obj);
                    if (extr != null)
                    {
                        // When extrusionFromBrep returns null the brep is left as it is.
                        bool replaced = doc.Objects.Replace(obj.Id, extr);
                    }
                }



            }


            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();
            return Rhino.Commands.Result.Success;

        }

        private bool extrusionFromBlock(RhinoDoc doc, Rhino.DocObjects.RhinoObject obj)
        {

            InstanceReferenceGeometry iref = obj.Geometry as InstanceReferenceGeometry;
            Guid idefId = iref.ParentIdefId;

            InstanceDefinition idef = doc.InstanceDefinitions.FindId(idefId);
            RhinoObject[] objects = idef.GetObjects();
            int idefIndex = idef.Index;

            // geo and att are filled in step so the geometry and attributes at the same index
            // describe one member when ModifyGeometry rebuilds the definition.
            List<GeometryBase> geo = new List<GeometryBase>();
            List<ObjectAttributes> att = new List<ObjectAttributes>();
            for (int i = 0; i < objects.Length; i++)
            {
                // A nested instance reference is not a Brep, so after its own definition is
                // rewritten here it falls into the else branch and is kept as a reference.
                if (objects[i].ObjectType == Rhino.DocObjects.ObjectType.InstanceReference)
                {
                    extrusionFromBlock(doc, objects[i]);
                }
                if (objects[i].ObjectType == Rhino.DocObjects.ObjectType.Brep)
                {
                    GeometryBase geoB;
                    ObjectAttributes attB;
                    // If no extrusion matches, the out values still hold the member's original
                    // brep and attributes, so it is carried over unchanged.
                    extrusionFromBrepBlock(doc, objects[i], out geoB, out attB);
                    geo.Add(geoB);
                    att.Add(attB);
                }
                else
                {
                    geo.Add(objects[i].Geometry);
                    att.Add(objects[i].Attributes);
                }
            }

            doc.InstanceDefinitions.ModifyGeometry(idef.Index, geo, att);

            return true;
        }

        private bool extrusionFromBrepBlock(RhinoDoc doc, RhinoObject obj, out GeometryBase geo, out ObjectAttributes attr)
        {

            // Both outputs are set to the original geometry and attributes first, so callers get
            // usable values on the false path too.
            geo = obj.Geometry;
            attr = obj.Attributes;

            Extrusion extr = extrusionFromBrep(doc, obj);
            if (extr == null)
                return false;

            geo = extr;
            attr = obj.Attributes;

            return true;
        }
        /// <summary>
        /// Tries each face in turn as the base profile. A face qualifies only if its outer loop is
        /// planar, every other face's outer loop reaches the same height from that plane, and every
        /// other face is parallel or perpendicular to it. The extrusion's volume must also match
        /// the brep. The first face that passes returns an extrusion; otherwise the result is null.
        /// </summary>
        private Extrusion extrusionFromBrep(RhinoDoc doc, RhinoObject obj)
        {

            Brep brep = obj.Geometry as Brep;


            for (int j = 0; j < brep.Faces.Count; j++)
            {
                // A face without an outer loop rejects the whole brep, not just this candidate.
                if (brep.Faces[j].OuterLoop == null)
                    return null;
                Curve crv = brep.Faces[j].OuterLoop.To3dCurve();


                Plane plane;
                bool isPlanar = crv.TryGetPlane(out plane);
                // A non-planar outline cannot be an extrusion profile, so the next face is tried.
                if (!isPlanar)
                    continue;
                Vector3d v = plane.ZAxis;
                v.Unitize();



                double height = 0;
                bool isHeightDifferent = false;
                double sign = 1;
                for (int i = 0; i < brep.Faces.Count; i++)
                {
                    if (j == i)
                        continue;
                    // Boxing the loop in plane coordinates makes Z the distance along the base
                    // normal. The first nonzero box sets height and direction from whichever of
                    // max Z and min Z is larger in magnitude; for example, Z from -5 to 0 gives
                    // height 5 and sign -1.
                    BoundingBox bb = brep.Faces[i].OuterLoop.To3dCurve().GetBoundingBox(plane);
                    if (height == 0)
                    {
                        if (Math.Abs(bb.Max.Z) < Math.Abs(bb.Min.Z))
                        {
                            height = Math.Abs(bb.Min.Z);
                            sign = -1;
                        }

                        else
                            height = Math.Abs(bb.Max.Z);

                    }
                    else
                    {


                        if (Math.Abs(bb.Max.Z) < Math.Abs(bb.Min.Z))
                        {
                            // Later faces must reach the same height within the model absolute
                            // tolerance, or this base face is abandoned.
                            if (Math.Abs(height - Math.Abs(bb.Min.Z)) > doc.ModelAbsoluteTolerance)
                            {
                                isHeightDifferent = true;
                                break;
                            }

                        }
                        else
                        {
                            if (Math.Abs(height - Math.Abs(bb.Max.Z)) > doc.ModelAbsoluteTolerance)
                            {

                                isHeightDifferent = true;
                                break;
                            }
                        }


                    }

                }

                if (isHeightDifferent)
                    continue;
                // A height of zero means every other face lies in the base plane, so the brep is
                // rejected.
                if (height == 0)
                    return null;
                
                for (int i = 0; i < brep.Faces.Count; i++)
                {
                    if (j == i)
                        continue;
                    double u = brep.Faces[i].Domain(0).Mid;
                    double v2 = brep.Faces[i].Domain(1).Mid;
                    Vector3d normal = brep.Faces[i].NormalAt(u, v2);
                    normal.Unitize();
                    double dp = normal * v;
                    // A dot product above 0.999 (within about 2.6 degrees) counts as parallel and
                    // one below 0.001 as perpendicular. Any slanted face, sampled only at its
                    // domain midpoint, rejects the brep.
                    bool isParallel = Math.Abs(dp) > 0.999;
                    bool isPerpendicular = Math.Abs(dp) < 0.001;
                    if (!isParallel && !isPerpendicular)
                        return null;





                }

                // The signed height sets the extrusion direction, and true asks for capped ends.
                Extrusion extr = Extrusion.Create(crv, height * sign, true);
                if (extr == null)
                    return null;
                Point3d centerA = AreaMassProperties.Compute(brep).Centroid;
                Point3d centerE = AreaMassProperties.Compute(extr).Centroid;
                plane.RemapToPlaneSpace(centerA, out centerA);
                plane.RemapToPlaneSpace(centerE, out centerE);
                // If the centroids of the brep and the extrusion lie on opposite sides of the base
                // plane, the extrusion is rebuilt with the profile reversed.
                if (centerA.Z * centerE.Z < 0)
                {
                    crv.Reverse();
                    extr = Extrusion.Create(crv, height * sign, true);

                }

                if (extr == null)
                    return null;

                // Loops after the first become holes. Each is moved from the profile curve's plane
                // onto world XY before being added as an inner profile.
                for (int i = 1; i < brep.Faces[j].Loops.Count; i++)
                {
                    Plane p;
                    crv.TryGetPlane(out p);
                    Transform xform2 = Transform.PlaneToPlane(p, Plane.WorldXY);
                    Curve crv2 = brep.Faces[j].Loops[i].To3dCurve();
                    crv2.Transform(xform2);
                    bool s = extr.AddInnerProfile(crv2);
                }

                if (extr == null)
                    return null;


                double volB = brep.GetVolume();
                
                double volE = extr.ToBrep().GetVolume();
                   

                // Adding 0.001 to both volumes avoids dividing by zero. For example, volE 100.05
                // and volB 100 give about 0.0005, which is under the 0.001 limit and accepted; a
                // larger mismatch moves on to the next face.
                double difference = Math.Abs(((volE + 0.001) / (volB + 0.001)) - 1);

                if (difference < 0.001)
                    return extr;
                else
                    continue;
                
                
            }

            
            return null;
            
        }
    }
}
