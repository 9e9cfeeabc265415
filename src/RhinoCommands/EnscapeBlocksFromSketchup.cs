/*
 * Converts block definitions whose names contain a fragment from a two-column table into one
 * joined mesh each, and tags that mesh with Enscape asset user strings. The command walks every
 * instance definition and tests it against every table row. On a match it collects the
 * definition's objects and meshes or appends them into a single mesh. It then replaces the
 * definition's geometry with that mesh and deletes the original objects. The meters-to-model-units
 * scale is computed once and stored as text on each mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.FileIO;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input.Custom;

namespace RhinoCommands
{
    public partial class EnscapeBlocksFromSketchup : Command
    {              
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        private static EnscapeBlocksFromSketchup _instance;

        public EnscapeBlocksFromSketchup ()
        {
            _instance = this;
        }

        public static EnscapeBlocksFromSketchup Instance
        {
            get { return _instance; }
        }

        /// <returns>
        /// The command name as it appears on the Rhino command line.
        /// </returns>
        public override string EnglishName
        {
            get { return "EnscapeBlocksFromSketchup"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            
            // Row j holds an asset id in column 0 and a name fragment in column 1; the loops below
            // take Length/2 as the row count, so they rely on exactly two columns.
            string [,] blockIds = importIds();

            string[] blockNames = names(blockIds);

            MeshingParameters mp = MeshingParameters.FastRenderMesh;            


            // For example, a model in millimeters gives 1000, which is stored below as the string
            // "1000".
            double unitScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);

            InstanceDefinitionTable bTable = Rhino.RhinoDoc.ActiveDoc.InstanceDefinitions;

            for (int i = 0; i < bTable.Count; i++)
            {
                string name = bTable[i].Name;

                // Every row is tested, so a definition whose name contains several fragments is
                // processed once per matching row.
                for (int j = 0; j < blockIds.Length/2; j++)
                {
                    if (name.Contains(blockIds[j, 1]))
                    {

                        var objs = bTable[i].GetObjects();

                        // Empty definitions and those mixing object types are skipped, so only
                        // uniform blocks go on; a uniform type other than Brep or mesh leaves the
                        // joined mesh empty and is skipped at the face check.
                        if (objs.Length == 0 || objs.Any(o => o.Geometry.ObjectType != objs[0].Geometry.ObjectType))
                            continue;

                        //Extract UserData for blocks

                        String Id = blockIds[j, 0];
                        String Source = "REMOTE";
                        String UnitScale = unitScale.ToString();

                        Mesh jointMesh = new Mesh();

                        if (objs[0].Geometry.ObjectType == ObjectType.Brep)
                        {
                            for (int na = 0; na < objs.Length; na++)
                            {                                                                                                             
                                Brep brep = objs[na].Geometry as Brep;
                                // Breps that fail to mesh are skipped rather than aborting the
                                // whole block.
                                Mesh[] meshes = Mesh.CreateFromBrep(brep, mp);
                                if (meshes == null)
                                    continue;

                                foreach (var mesh in meshes)
                                    jointMesh.Append(mesh);
                            }
                                
                        }

                        if (objs[0].Geometry.ObjectType == ObjectType.Mesh)
                        {
                            for (int mo = 0; mo < objs.Length; mo++)
                            {
                                Mesh mesh = objs[mo].Geometry as Mesh;
                                jointMesh.Append(mesh);
                            }
                        }

                        if (jointMesh.Faces.Count == 0)
                            continue;

                        jointMesh.SetUserString("Enscape.Asset.Id", Id);
                        jointMesh.SetUserString("Enscape.Asset.Source", Source);
                        jointMesh.SetUserString("Enscape.Asset.UnitScale", UnitScale);

                        var geomList = new List<GeometryBase>();
                        var attribList = new List<ObjectAttributes>();

                        geomList.Add(jointMesh);
                        // The joined mesh takes the first object's attributes; attributes of the
                        // other objects are not carried over.
                        attribList.Add(objs[0].Attributes);

                        // This replaces the definition's contents with the single mesh; the old
                        // objects are then deleted from the document by reference.
                        bTable.ModifyGeometry(bTable[i].Index, geomList, attribList);


                        for (int ro = 0; ro < objs.Length; ro++)
                        {
                            doc.Objects.Delete(objs[ro]);
                        }

                        RhinoApp.WriteLine("updated " + name);
                        
                    }
                }
            }



            

            

            return Result.Success;
        }

        private double getScale(Transform xForm)
        {
            double scale = 1;
            // The columns of the upper-left 3x3 block are the transformed axes; a uniform scale of
            // 2 with no rotation gives 2 + 2 + 2 = 6.
            Vector3d x = new Vector3d(xForm.M00, xForm.M10, xForm.M20);
            Vector3d y = new Vector3d(xForm.M01, xForm.M11, xForm.M21);
            Vector3d z = new Vector3d(xForm.M02, xForm.M12, xForm.M22);

            scale = x.Length + y.Length + z.Length;
            return scale;
        }

        private string [] names(string [,] importIds)
        {
            // One entry per table row, holding that row's column 1 fragment.
            string[] names = new string[importIds.Length/2]; 
        
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = importIds[i, 1];
            }

            return names;
        }


        
    }
}
