/*
 * Replaces solid breps with equivalent extrusion objects, also inside block definitions and the
 * blocks nested in them. RunCommand collects the picked objects. A picked brep is split into
 * connected pieces, and each solid piece is tested face by face for a planar profile whose
 * straight extrusion matches it. The results are added and the original is deleted. For a block
 * instance, the definition's objects are converted the same way and its geometry is replaced in
 * place, once per definition per run. The escapeKey flag, set by a handler subscribed for the run,
 * lets the face scan stop early, and a progress meter counts the processed objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Corgi
{
    public class ExtrusionsFromBrepNested : Command
    {
        /// <summary>
        /// Set by the Escape handler and read inside the face scan of extrusionFromBrep. It is
        /// reset at the start of each run.
        /// </summary>
        private bool escapeKey;
        /// <summary>
        /// Holds the ids of block definitions already converted during the current run, so a
        /// definition used by several instances is modified once.
        /// </summary>
        private HashSet<Guid> checkedBlocks;

        public ExtrusionsFromBrepNested()
        {
            Instance = this;
        }

        ///<summary>The only instance of the ExtrusionsFromBrepNested command.</summary>
        public static ExtrusionsFromBrepNested Instance
        {
            get; private set;
        }

        public override string EnglishName => nameof(ExtrusionsFromBrepNested);

        private void RhinoApp_EscapeKeyPressed(object sender, EventArgs e)
        {
            this.escapeKey = true;
            StatusBar.HideProgressMeter();
        }

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            this.escapeKey = false;
            RhinoApp.EscapeKeyPressed += RhinoApp_EscapeKeyPressed;

            RhinoApp.WriteLine("replace Breps with Extrusions");

            // The display choice is kept in the command's settings between runs. When it is on,
            // each object is selected and the views redrawn while that object is processed.
            var dispOutput = base.Settings.GetBool("ExtrusionsFromBrepNestedDisplay", defaultValue: true);
            Rhino.Input.RhinoGet.GetBool("display", true, "No", "Yes", ref dispOutput);
            base.Settings.SetBool("ExtrusionsFromBrepNestedDisplay", dispOutput);

            // Prompt user to select blocks or breps
            var go = new GetObject();
            go.SetCommandPrompt("Select objects");
            // Reference objects can be picked, and group members are selected together. Any object
            // type is accepted here, but only block instances and breps are converted below.
            go.ReferenceObjectSelect = true;
            go.SubObjectSelect = false;
            go.GroupSelect = true;
            // Allows geometry filter to select all types
            go.GeometryFilter = Rhino.DocObjects.ObjectType.AnyObject;
            // At least one object is required, with no upper limit.
            go.GetMultiple(1, 0);

            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return go.CommandResult();

            var objRefs = go.Objects();

            StatusBar.ShowProgressMeter(0, objRefs.Length, "converting", true, true);
            int n = 0;


            this.checkedBlocks = new HashSet<Guid>();
            foreach (var objRef in objRefs)
            {
                RhinoObject rhinoObject = objRef.Object();
                if (dispOutput == true)
                {
                    doc.Objects.UnselectAll();
                    doc.Objects.Select(rhinoObject.Id);
                    doc.Views.Redraw();
                }


                // For block instances the definition is changed in place, so the returned lists
                // are not used here and the instance object itself stays.
                if (rhinoObject.ObjectType == ObjectType.InstanceReference)
                {
                    var geometries = new List<GeometryBase>();
                    var attributes = new List<ObjectAttributes>();
                    extrusionFromBlock(doc, rhinoObject, out geometries, out attributes);
                }
                else if (rhinoObject.ObjectType == ObjectType.Brep)
                {
                    var geometries = new List<GeometryBase>();
                    var attributes = new List<ObjectAttributes>();
                    // The pieces replacing the brep are added with the attributes at the same
                    // index, and then the original is deleted. The lists always contain the split
                    // pieces, converted or not.
                    extrusionFromBrep(doc, rhinoObject, out geometries, out attributes);
                    for (int k = 0; k < geometries.Count; k++)
                    {
                        doc.Objects.Add(geometries[k], attributes[k]);
                    }

                    doc.Objects.Delete(rhinoObject);
                }

                n += 1;
                StatusBar.UpdateProgressMeter(n, true);
            }
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();
            StatusBar.HideProgressMeter();
            // The handler is detached at the end of a completed run, so later Escape presses no
            // longer set this command's flag.
            RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;
            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Rebuilds the object list of the instance's block definition. Nested instances are
        /// converted recursively and kept as they are, breps are replaced by their conversion
        /// results, and everything else is kept unchanged. The new list then replaces the
        /// definition's geometry and the definition id is recorded. A definition already recorded
        /// returns false at once with empty lists and is not modified again.
        /// </summary>
        private bool extrusionFromBlock(RhinoDoc doc, RhinoObject obj, out List<GeometryBase> geometries, out List<ObjectAttributes> attributes)
        {
            geometries = new List<GeometryBase>();
            attributes = new List<ObjectAttributes>();

            InstanceReferenceGeometry iref = obj.Geometry as InstanceReferenceGeometry;

            var idefId = iref.ParentIdefId;

            if (this.checkedBlocks.Contains(idefId))
            {
                return false;
            }

            // Geometries and attributes are appended in pairs, so index k of each list describes
            // the same object when both are handed to ModifyGeometry.
            var idef = doc.InstanceDefinitions.FindId(idefId);
            var block = idef.GetObjects();
            for (int i = 0; i < block.Length; i++)
            {
                if (block[i].ObjectType == ObjectType.InstanceReference)
                {
                    var geoms = new List<GeometryBase>();
                    var attrs = new List<ObjectAttributes>();
                    extrusionFromBlock(doc, block[i], out geoms, out attrs);
                    // the nested definition is converted in place: keep the instance that places it
                    geometries.Add(block[i].Geometry);
                    attributes.Add(block[i].Attributes);
                }
                else if (block[i].ObjectType == ObjectType.Brep)
                {
                    var geoms = new List<GeometryBase>();
                    var attrs = new List<ObjectAttributes>();
                    extrusionFromBrep(doc, block[i], out geoms, out attrs);
                    for (int j = 0; j < geoms.Count; j++)
                    {
                        geometries.Add(geoms[j]);
                    }
                    for (int j = 0; j < attrs.Count; j++)
                    {
                        attributes.Add(attrs[j]);
                    }
                }
                else // leave Points and Curves as they are
                {
                    geometries.Add(block[i].Geometry);
                    attributes.Add(block[i].Attributes);
                }

            }

            doc.InstanceDefinitions.ModifyGeometry(idef.Index, geometries, attributes);
            this.checkedBlocks.Add(idefId);

            return true;
        }

        

        /// <summary>
        /// Tries to turn one solid brep into a single capped extrusion, using each face in turn as
        /// a candidate profile. A face is used when its outer loop is planar, the other faces reach
        /// one common distance from that plane, no face is skewed to its normal, and the
        /// extrusion's volume matches the brep's. On success the out lists hold the extrusion with
        /// the object's attributes and the method returns true. Otherwise they hold the unchanged
        /// brep and it returns false.
        /// </summary>
        private bool extrusionFromBrep(RhinoDoc doc, RhinoObject obj, Brep brep, out List<GeometryBase> geometries, out List<ObjectAttributes> attributes)
        {
            geometries = new List<GeometryBase>();
            attributes = new List<ObjectAttributes>();

            // Only closed solids are converted, since the result must enclose the same volume as
            // the brep.
            if (!brep.IsSolid)
            {
                geometries.Add(brep);
                attributes.Add(obj.Attributes);
                return false;
            }

            // Sorting by face centroid height means lower faces, such as the bottom of an upright
            // prism, are tried as profiles first.
            List<BrepFace> faces = brep.Faces.OrderBy(face => AreaMassProperties.Compute(face).Centroid.Z).ToList();

            for (int i = 0; i < faces.Count; i++)
            {
                // A face without an outer loop ends the whole attempt, and the brep is kept.
                if (faces[i].OuterLoop == null)
                {
                    geometries.Add(brep);
                    attributes.Add(obj.Attributes);
                    return false;
                }

                Curve outerLoop = faces[i].OuterLoop.To3dCurve();

                Plane plane;
                // Only a face whose outer boundary lies in a plane can serve as profile; a
                // non-planar face moves the loop on to the next face.
                bool planar = outerLoop.TryGetPlane(out plane);


                if (planar)
                {
                    // plane normal shouldn't change for all the faces in a solid, but it may be flipped
                    // get the first plane and calculate the first extrusion
                    // compare the planes with the first plane normal and create extrusions
                    Vector3d planeNormal = plane.ZAxis; planeNormal.Unitize();
                    double height = 0; // actual 3D height of the extrusion
                    bool parallelPlanes = true;
                    int dir = 1;

                    for (int j = 0; j < faces.Count; j++)
                    {
                        if (escapeKey)
                        {
                            StatusBar.HideProgressMeter();
                            break;
                        }

                        if (i == j)
                        {
                            continue;
                        }

                        
                        // The bounding box is taken in the profile plane's coordinates, so its Z
                        // values are signed distances from that plane. For a box 10 high with the
                        // bottom face as profile and the normal pointing up, a side face spans Z 0
                        // to 10 and the top face 10 to 10, so every face reaches 10. With the
                        // normal pointing down they span -10 to 0, the larger magnitude is on the
                        // negative side, and dir becomes -1.
                        BoundingBox bbox = faces[j].OuterLoop.To3dCurve().GetBoundingBox(plane);
                        // The first face that reaches off the plane sets the height and direction.
                        // A face lying in the plane leaves height at zero, so the next face sets
                        // it instead.
                        if (height == 0)
                        {
                            if (Math.Abs(bbox.Max.Z) < Math.Abs(bbox.Min.Z))
                            {
                                height = Math.Abs(bbox.Min.Z);
                                dir = -1;
                            }
                            else
                            {
                                height = Math.Abs(bbox.Max.Z);
                            }
                            continue;
                        }

                        // Each later face must reach the same farthest distance within the model's
                        // absolute tolerance, or this profile is dropped.
                        if (Math.Abs(bbox.Max.Z) < Math.Abs(bbox.Min.Z))
                        {
                            if (Math.Abs(height - Math.Abs(bbox.Min.Z)) > doc.ModelAbsoluteTolerance)
                            {
                                parallelPlanes = false;
                                break;
                            }
                        }
                        else
                        {
                            if (Math.Abs(height - Math.Abs(bbox.Max.Z)) > doc.ModelAbsoluteTolerance)
                            {
                                parallelPlanes = false;
                                break;
                            }
                        }
                    }
                    if (!parallelPlanes)
                    {
                        // faces are not all parallel to this face, try the next face as profile
                        continue;
                    }

                    // A height that is still zero means no other face left the profile plane, so
                    // no extrusion can be formed and the brep is kept.
                    if (height == 0)
                    {
                        //breps with only 1 planar face
                        geometries.Add(brep);
                        attributes.Add(obj.Attributes);
                        return false;

                    }

                    // now check whether other faces have normals parallel to the target plane
                    for (int j = 0; j < faces.Count; j++)
                    {
                        if (i == j)
                        {
                            continue;
                        }
                        double u = faces[j].Domain(0).Mid;
                        double v = faces[j].Domain(1).Mid;
                        Vector3d normal = faces[j].NormalAt(u, v); normal.Unitize();
                        double dot = normal * planeNormal;
                        // Each other face's normal, taken at its parameter midpoint, must be
                        // within 1e-3 of parallel or perpendicular to the profile normal. A face
                        // tilted 45 degrees gives a dot near 0.707, so the brep is kept whole.
                        var isParallel = Math.Abs(dot) > 1.0 - 1e-3;
                        var isPerpendicular = Math.Abs(dot) < 1e-3;

                        // for 2D orthogonal extrusions, check there are no faces or normals that are skewed to target normal
                        if (!(isPerpendicular || isParallel))
                        {
                            geometries.Add(brep);
                            attributes.Add(obj.Attributes);
                            return false;
                        }

                    }

                    // now we have parallel faces and none skewed, create the extrusion
                    Extrusion extrusion = Extrusion.Create(outerLoop, height*dir, true);
                    // The capped extrusion is built along the signed height; a null result keeps
                    // the brep.
                    if (extrusion == null)
                    {
                        geometries.Add(brep);
                        attributes.Add(obj.Attributes);
                        return false;
                    }

                    // check whether this is in the right direction as the original, flip if necessary
                    Point3d originalCenter = AreaMassProperties.Compute(brep).Centroid;
                    // Both centroids are expressed in the profile plane's coordinates, so opposite
                    // Z signs mean the extrusion grew to the wrong side. For example, 5 against -5
                    // gives -25, so the profile curve is reversed and the extrusion rebuilt.
                    Point3d newCenter = AreaMassProperties.Compute(extrusion).Centroid;
                    plane.RemapToPlaneSpace(originalCenter, out originalCenter);
                    plane.RemapToPlaneSpace(newCenter, out newCenter);
                    if (originalCenter.Z * newCenter.Z < 0) // mutliplying by zero is still zero, so no flip needed then
                    {
                        outerLoop.Reverse();
                        extrusion = Extrusion.Create(outerLoop, height * dir, true);
                    }



                    if (extrusion == null)
                    {
                        geometries.Add(brep);
                        attributes.Add(obj.Attributes);
                        return false;

                    }

                    // Loops after the first on the profile face are added as holes. Each is first
                    // mapped from the outer loop's plane onto world XY, then added as an inner
                    // profile.
                    for (int j = 1; j < faces[i].Loops.Count; j++)
                    {
                        // get the loop's plane, calculate transformation into outer loop
                        // transform loop and add to outerloop
                        Plane facePlane;
                        outerLoop.TryGetPlane(out facePlane);
                        Transform xform = Transform.PlaneToPlane(facePlane, Plane.WorldXY);
                        Curve innerLoop = faces[i].Loops[j].To3dCurve();
                        innerLoop.Transform(xform);

                        extrusion.AddInnerProfile(innerLoop);
                    }

                    if (extrusion == null)
                    {
                        geometries.Add(brep);
                        attributes.Add(obj.Attributes);
                        return false;

                    }

                    var extrusions = new List<Extrusion>();
                    extrusions.Add(extrusion);
                    // check volume between brep and extrusions
                    var brepVolume = brep.GetVolume();
                    double vol2 = 0;
                    for (int j = 0; j < extrusions.Count; j++)
                    {
                        vol2 += extrusions[j].ToBrep().GetVolume();
                    }
                    // Both volumes get 0.001 added, which keeps a zero brep volume from dividing
                    // by zero. A brep of 1000 and an extrusion of 1000.5 give an error near
                    // 0.0005, which is below 1e-3, so the extrusion is accepted. A larger mismatch
                    // moves on to the next candidate face.
                    var relError = Math.Abs((vol2 + 0.001) / (brepVolume + 0.001) - 1);
                    if (relError < 1e-3)
                    {
                        if (extrusions != null && extrusions.Count > 0)
                        {
                            for (int j = 0; j < extrusions.Count; j++)
                            {

                                geometries.Add(extrusions[j]);
                                attributes.Add(obj.Attributes);
                            }
                        }
                        // extrusions are replacing brep
                        return true;
                    }
                }
            }
            // No face produced a matching extrusion, so the brep is returned unchanged.
            geometries.Add(brep);
            attributes.Add(obj.Attributes);
            return false;
        }


        /// <summary>
        /// Splits the object's brep into connected pieces and runs the single-brep conversion on
        /// each. Every piece's results, converted or not, are gathered with the object's
        /// attributes. The returned lists therefore hold a full replacement for the original
        /// object, and the method returns true either way.
        /// </summary>
        private bool extrusionFromBrep(RhinoDoc doc, RhinoObject obj, out List<GeometryBase> geometries, out List<ObjectAttributes> attributes)
        {
            geometries = new List<GeometryBase>();
            attributes = new List<ObjectAttributes>();

            // first, split the brep into closed solids
            var brepcs = splitDisjointBreps(obj.Geometry as Brep);

            foreach (var brep in brepcs)
            {
                var newGeometries = new List<GeometryBase>();
                var newAttributes = new List<ObjectAttributes>();

                extrusionFromBrep(doc, obj, brep, out newGeometries, out newAttributes);

                for (int i = 0; i < newGeometries.Count; i++)
                {
                    geometries.Add(newGeometries[i]);
                }
                for (int i = 0; i < newAttributes.Count; i++)
                {
                    attributes.Add(newAttributes[i]);
                }
            }
            return true;
        }

        /// <summary>
		/// Split the BRep's Faces into sets of disjoint Faces and return the corresponding
		/// sub BReps.
		/// </summary>
		/// <param name="brep">A BRep to split.</param>
		/// <returns>A minimal set of BReps that comprises the input BRep.</returns>
		private Brep[] splitDisjointBreps(Brep brep)
        {
            // Groups faces into connected sets by a breadth-first search over shared edges and
            // builds one sub-brep per set. A brep holding two separate boxes yields two six-face
            // breps. A null brep gives null.
            if (brep == null) return null;

            List<Brep> splitBreps = new List<Brep>();

            HashSet<int> visited = new HashSet<int>();

            var faceList = brep.Faces;

            for (int i = 0; i < faceList.Count; i++)
            {
                if (!visited.Contains(i))
                {
                    Queue<int> queue = new Queue<int>();
                    queue.Enqueue(i);

                    HashSet<int> subSetIndices = new HashSet<int>();

                    while (queue.Count > 0)
                    {
                        int index = queue.Dequeue();

                        // A face can be queued more than once through different edges, so the
                        // visited check is repeated when it is dequeued.
                        if (visited.Contains(index)) continue;
                        visited.Add(index);
                        subSetIndices.Add(index);

                        BrepFace face = faceList[index];
                        BrepLoopList loopList = face.Loops;

                        foreach (BrepLoop loop in loopList)
                        {
                            foreach (BrepTrim trim in loop.Trims)
                            {
                                BrepEdge edge = trim.Edge;
                                if (edge != null)
                                {
                                    // Every face on the edge is queued, including the current one,
                                    // which the visited check then drops.
                                    int[] adjacentFaces = edge.AdjacentFaces();
                                    foreach (int adjacentFace in adjacentFaces)
                                    {
                                        if (!visited.Contains(adjacentFace))
                                        {
                                            queue.Enqueue(adjacentFace);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    int[] faceIndices = new int[subSetIndices.Count];
                    int count = 0;
                    foreach (var fi in subSetIndices)
                    {
                        faceIndices[count++] = fi;
                    }

                    // The set's faces become a new brep, which is standardized and compacted
                    // before it joins the result array.
                    Brep subSet = brep.DuplicateSubBrep(faceIndices);
                    subSet.Standardize();
                    subSet.Compact();
                    splitBreps.Add(subSet);
                }
            }
            return splitBreps.ToArray();
        }

    }
}
