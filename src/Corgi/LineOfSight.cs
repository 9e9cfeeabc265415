/*
 * Colours scene meshes by how many chosen viewpoints can see each vertex. The command collects
 * view points, objects to analyse and opaque blockers, turns each analysed object into one mesh
 * and all blockers into a single combined mesh. For every vertex it draws a straight segment to
 * each viewpoint and counts the segments that cross the blocker mesh. The count is scaled by map
 * to a colour between a fixed blue and white, written as vertex colours, and each analysed object
 * is replaced in the document by its coloured mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using System.Drawing;

namespace Corgi
{
    public class LineOfSight : Rhino.Commands.Command
    {
        public LineOfSight()
        {
            Instance = this;
        }

        ///<summary>The only instance of the LineOfSight command.</summary>
        public static LineOfSight Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "LineOfSight";

        protected override Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            ObjRef[] viewPoints;
            Result rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select View Points", false, Rhino.DocObjects.ObjectType.Point, out viewPoints);
            if (rc != Rhino.Commands.Result.Success) return rc;
            if (viewPoints == null || viewPoints.Length < 1) return Rhino.Commands.Result.Failure;
            doc.Objects.UnselectAll();

            // Surface or Polysurface to Analyze
            ObjRef[] sceneSurfaces;
            rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select Surfaces to Analyze", false, Rhino.DocObjects.ObjectType.AnyObject, out sceneSurfaces);
            if (rc != Rhino.Commands.Result.Success) return rc;
            if (sceneSurfaces == null || sceneSurfaces.Length < 1) return Rhino.Commands.Result.Failure;
            doc.Objects.UnselectAll();

            //surface or poly to use as an opaque object
            ObjRef[] opaque;
            rc = Rhino.Input.RhinoGet.GetMultipleObjects("Select Opaque Objects", false, Rhino.DocObjects.ObjectType.AnyObject, out opaque);
            if (rc != Rhino.Commands.Result.Success) return rc;
            if (opaque == null || opaque.Length < 1) return Rhino.Commands.Result.Failure;
            doc.Objects.UnselectAll();


            // Meshes[i] holds the analysis mesh for sceneSurfaces[i] and stays null when the
            // object is neither a mesh nor a Brep; opaqueMeshes gathers every blocker into one
            // mesh so each segment needs only a single intersection test.
            Point3d[] viewerPoints = new Point3d[viewPoints.Length];
            Mesh[] Meshes = new Mesh[sceneSurfaces.Length];
            Mesh[] opaqueMesh = new Mesh[opaque.Length];
            Mesh opaqueMeshes = new Mesh();

            for (int i = 0; i < viewerPoints.Length; i++)
            {
                Point3d sp = viewPoints[i].Point().Location;

                bool inside = true;

                viewerPoints[i] = sp;
            }


            //convert surface or polysurface to mesh
            for (int i = 0; i < Meshes.Length; i++)
            {

                // Mesh objects are used as they are; for a Brep, each mesh produced with the fast
                // render settings is appended into one mesh.
                Mesh m = sceneSurfaces[i].Mesh();
                if (m == null && sceneSurfaces[i].Brep() != null)
                {
                    m = new Mesh();
                    foreach (Mesh bm in Mesh.CreateFromBrep(sceneSurfaces[i].Brep(), MeshingParameters.FastRenderMesh)) m.Append(bm);
                }
                if (m != null)
                {

                    Meshes[i] = m;

                }

            }
            //for opaque surface, polysurface or mesh
            for (int i = 0; i < opaqueMesh.Length; i++)
            {
                // Non-mesh objects that yield a Brep are meshed, mesh objects are appended
                // directly, and anything else adds nothing to the blocker mesh.
                if (opaque[i].Geometry().ObjectType != ObjectType.Mesh && opaque[i].Brep() != null)
                {
                    Mesh[] tempMesh = Mesh.CreateFromBrep(opaque[i].Brep(), MeshingParameters.FastRenderMesh);
                    for (int ii = 0; ii < tempMesh.Length; ii++)
                    {

                        opaqueMeshes.Append(tempMesh[ii]);
                    }
                }
                else if (opaque[i].Mesh() != null)
                {
                    opaqueMeshes.Append(opaque[i].Mesh());
                }
            }

            List<Mesh> failedToCalculate = new List<Mesh>();
            List<Point3d> failedPoints = new List<Point3d>();
            List<LineCurve> totalRayPath = new List<LineCurve>();
            List<Point3d> totalRayPathVertex = new List<Point3d>();

            Color endColor = Color.FromArgb(0, 131, 197);

            // Progress output: total counts down from 100 by an equal share per mesh, split evenly
            // over its vertices, and each time total/10 drops below start one fewer dot is
            // printed. With two meshes of 50 vertices each vertex takes 1 off total, so after the
            // first vertex 9 dots print, once total falls below 90 eight dots print, and so on.
            int start = 10;
            double total = 100.0;
            double count = total / Meshes.Length;

            for (int i = 0; i < Meshes.Length; i++)
            {
                if (Meshes[i] == null) continue;

                Point3d[] vertices = Meshes[i].Vertices.ToPoint3dArray();
                Color[] colors = new Color[vertices.Length];

                double subCount = count / vertices.Length;
                for (int v = 0; v < vertices.Length; v++)
                {
                    total -= subCount;
                    if (((total / 10.0) < start))
                    {
                        start -= 1;
                        string end = ""; for (int e = 0; e < start; e++) { end += "."; }
                        RhinoApp.WriteLine(end);
                    }


                    // hits counts the viewpoints whose segment to this vertex crosses the blocker
                    // mesh, i.e. those from which the vertex is hidden; an exception during the
                    // test leaves that viewpoint uncounted.
                    int hits = 0;
                    for (int vp = 0; vp < viewerPoints.Length; vp++)
                    {
                        LineCurve line = new LineCurve(viewerPoints[vp], vertices[v]);
                        int[] fi = null;
                        try
                        {
                            Line test = new Line(line.PointAtStart, line.PointAtEnd);
                            Rhino.Geometry.Intersect.Intersection.MeshLine(opaqueMeshes, test, out fi);
                            if (fi.Length != 0)
                            {
                                hits++;
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Zero hits gives the blue endColor and hits equal to the viewpoint count
                    // gives white; with 4 viewpoints and 2 hits, red is 127.5, green 193 and blue
                    // 226 before the cast to int truncates them.
                    double r = map(hits, 0, viewerPoints.Length, endColor.R, 255.0);
                    double g = map(hits, 0, viewerPoints.Length, endColor.G, 255.0);
                    double b = map(hits, 0, viewerPoints.Length, endColor.B, 255.0);
                    r = Math.Max(0, Math.Min(255.0, r));
                    g = Math.Max(0, Math.Min(255.0, g));
                    b = Math.Max(0, Math.Min(255.0, b));
                    colors[v] = Color.FromArgb((int)r, (int)g, (int)b);
                }
                // Every vertex first gets one colour entry, then the computed colours overwrite
                // them; Replace then swaps the original object for the coloured mesh.
                Meshes[i].VertexColors.CreateMonotoneMesh(Color.FromArgb(0));
                Meshes[i].VertexColors.SetColors(colors);
                doc.Objects.Replace(sceneSurfaces[i], Meshes[i]);
            }




            return Result.Success;
        }

        /// <summary>
        /// Linear remap of number from low1..high1 onto low2..high2, so map(1, 0, 2, 0, 255) is
        /// 127.5. RunCommand passes the viewpoint count as high1, which is at least 1, so the
        /// divisor is never zero.
        /// </summary>
        public double map(double number, double low1, double high1, double low2, double high2)
        {
            return low2 + (high2 - low2) * (number - low1) / (high1 - low1);
        }


    }
}
