/*
 * Moves every vertex of each selected brep vertically onto the selected meshes and adds the
 * reshaped brep as a new object with the source's attributes. For each vertex it first projects
 * along the world Z axis and takes the lowest hit. When there is no hit, it keeps the vertex's X
 * and Y and takes the Z of the nearest closest-point found across all meshes. Redrawing is off
 * during the loop and is turned back on before a single redraw at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry.Collections;
using Rhino.Display;
using Rhino.UI;
using Rhino.Geometry.Intersect;

namespace Corgi
{
    public class ProjectCornersToMesh : Command
    {
        ///<summary>Public constructor</summary>
        public ProjectCornersToMesh()
        {
            Instance = this;
        }

        ///<summary>The only instance of the ProjectCornersToMesh command.</summary>
        public static ProjectCornersToMesh Instance { get; private set; }

        public override string EnglishName => "ProjectCornersToMesh";


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Get surface to project
            var rc = RhinoGet.GetMultipleObjects("select surfaces to project", false, ObjectType.Brep, out ObjRef[] objSet);
            // Only an explicit Cancel ends the command here. Passing false for acceptNothing means
            // the prompt does not accept an empty selection.
            if (rc == Result.Cancel) return Result.Cancel;

            rc = RhinoGet.GetMultipleObjects("select reference mesh", false, ObjectType.Mesh, out ObjRef[] objSetMesh);
            if (rc == Result.Cancel) return Result.Cancel;

            doc.Views.RedrawEnabled = false;

            List<Mesh> meshList = new List<Mesh>();
            for (int i = 0; i < objSetMesh.Length; i++)
            {
                // All meshes are gathered once and shared by every vertex lookup.
                meshList.Add(objSetMesh[i].Mesh());
            }
            for (int i = 0; i < objSet.Length; i++)
            {
                Brep brepIn = objSet[i].Brep();
                for (int vertexIndex = 0; vertexIndex < brepIn.Vertices.Count; vertexIndex++)
                {
                    // project points to the mesh normal

                    List<Point3d> ptList = new List<Point3d>();
                    // A one-point list is built for each vertex because ProjectPointsToMeshes
                    // takes a collection of points.
                    ptList.Add(brepIn.Vertices[vertexIndex].Location);

                    Point3d[] intersectResult = Intersection.ProjectPointsToMeshes(meshList, ptList, Vector3d.ZAxis, doc.ModelAbsoluteTolerance);
                    // The vertex's original location is added to the document as a point object,
                    // once for every vertex and before the vertex is moved.
                    doc.Objects.AddPoints(ptList);
                    if (intersectResult.Length > 0)
                    {
                        // When the vertical line meets the meshes more than once, sorting by Z and
                        // taking the first entry picks the lowest hit.
                        Array.Sort(intersectResult, delegate (Point3d pt1, Point3d pt2) {
                            return pt1.Z.CompareTo(pt2.Z);
                        });
                        brepIn.Vertices[vertexIndex].Location = intersectResult[0];
                    }
                    else
                    {
                        Point3d pt = brepIn.Vertices[vertexIndex].Location;
                        double minDistance = double.MaxValue;
                        // minZValue starts at the vertex's own Z, which is kept unless a closest
                        // point is found. Distances are compared squared, which ranks them the
                        // same way as true distances.
                        double minZValue = brepIn.Vertices[vertexIndex].Location.Z;

                        for (int i_mesh = 0; i_mesh < meshList.Count; i_mesh++)
                        {
                            Point3d testPt = meshList[i_mesh].ClosestPoint(brepIn.Vertices[vertexIndex].Location);
                            double distance = testPt.DistanceToSquared(pt);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                minZValue = testPt.Z;
                            }
                        }
                        pt = brepIn.Vertices[vertexIndex].Location;
                        pt.Z = minZValue;
                        // Only Z is replaced, so the vertex keeps its X and Y and the move stays
                        // vertical, as in the projection branch.
                        brepIn.Vertices[vertexIndex].Location = pt;
                    }
                }
                brepIn.SetVertices();
                // The changed brep is added as a new object with the source object's attributes,
                // and the selected objects are not deleted by this command.
                doc.Objects.AddBrep(brepIn, objSet[i].Object().Attributes);
            }
            // Redraw is turned back on, and one redraw shows all the added objects at once.
            doc.Views.RedrawEnabled = true;

            doc.Views.Redraw();

            return Result.Success;
        }


    }
}
