using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI.Controls;
using System;
using System.Collections.Generic;


namespace RhinoCommands
{
    public partial class EnscapeBlocksFromRevit : Command
    {
        static EnscapeBlocksFromRevit _instance;
        public EnscapeBlocksFromRevit()
        {
            _instance = this;
        }

        ///<summary>Gets the only instance of the EnscapeBlocksFromRevit command.</summary>
        public static EnscapeBlocksFromRevit Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "EnscapeBlocksFromRevit"; }
        }


        /// <summary>
        /// For each Enscape asset block whose name contains a name from the asset table, merges its
        /// objects into one mesh tagged with the Enscape user strings and makes that mesh the
        /// block's only geometry.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ///<summary>Retrieve info from embedded resource text file with addded functionality to find the matching ID in the doc path</summary>
            string[,] importMap = importIds();
            string[] assetNames = names(importMap);

            // Model units per meter, e.g. 1000 in a millimeter model. It is stored as the asset's
            // unit scale.
            double docScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);

            ///<summary>Retrieve all instance definitions and meshes as objects</summary>
            InstanceDefinitionTable instDef = RhinoDoc.ActiveDoc.InstanceDefinitions;
            for (int i = 0; i < instDef.Count; i++)
            {
                if (instDef[i].Name is null) continue;

                string instName = instDef[i].Name;

                ///<summary>Distinguish only Enscape Instance Definitions and import block mesh objects</summary>
                if (instName.Contains("Enscape AssetDefinition"))
                {
                    RhinoObject[] meshObjs = instDef[i].GetObjects();
                    // Skips empty definitions and ones that mix object types, since every object
                    // must share the first one's type.
                    if (meshObjs == null || meshObjs.Length == 0 || Array.Exists(meshObjs, o => o.Geometry.ObjectType != meshObjs[0].Geometry.ObjectType))
                        continue;


                    MeshingParameters mp = MeshingParameters.FastRenderMesh;

                    Mesh meshBlock = new Mesh();

                    //handle breps
                    if (meshObjs[0].Geometry.ObjectType == ObjectType.Brep)
                    {
                        for (int c = 0; c < meshObjs.Length; c++)
                        {
                            Brep brep = meshObjs[c].Geometry as Brep;
                            // Breps that fail to mesh add nothing.
                            Mesh[] meshes = Mesh.CreateFromBrep(brep, mp);
                            if (meshes == null)
                                continue;
                            foreach (Mesh m in meshes)
                                meshBlock.Append(m);
                        }
                    }
                    //handle meshes
                    if (meshObjs[0].Geometry.ObjectType == ObjectType.Mesh)
                    {
                        for (int c = 0; c < meshObjs.Length; c++)
                        {

                            Mesh newMesh = meshObjs[c].Geometry as Mesh;
                            meshBlock.Append(newMesh);
                        }
                    }
                    //neither breps nor meshes: leave the block
                    if (meshBlock.Faces.Count == 0)
                        continue;

                    //compare name with import map
                    for (int n = 0; n < importMap.Length / 3; n++)
                    {
                        //name found in Names
                        if (instName.Contains(importMap[n, 1]))
                        {
                            string id = importMap[n, 0];
                            string source = importMap[n, 2];
                            string scale = docScale.ToString();

                            meshBlock.SetUserString("Enscape.Asset.Id", id);
                            meshBlock.SetUserString("Enscape.Asset.Source", source);
                            meshBlock.SetUserString("Enscape.Asset.UnitScale", scale);



                            List<GeometryBase> geoms = new List<GeometryBase>();
                            List<ObjectAttributes> attr = new List<ObjectAttributes>();
                            geoms.Add(meshBlock);
                            // The merged mesh takes the attributes of the block's first object.
                            attr.Add(meshObjs[0].Attributes);


                            instDef.ModifyGeometry(instDef[i].Index, geoms, attr);



                            //delete original meshes that went into the blocks
                            for (int m = 0; m < meshObjs.Length; m++)
                            {
                                doc.Objects.Delete(meshObjs[m]);
                            }

                            RhinoApp.WriteLine("updated " + instName);
                        }
                    }
                }
            }
            return Result.Success;
        }

        //function to get the scale from a transform.
        private double getScale(Transform xForm)
        {
            double scale = 1.0;

            ///<summary>Extract the scale vectors from the transform</summary>
            Vector3d vec1 = new Vector3d(xForm.M00, xForm.M10, xForm.M20);
            Vector3d vec2 = new Vector3d(xForm.M01, xForm.M11, xForm.M21);
            Vector3d vec3 = new Vector3d(xForm.M02, xForm.M12, xForm.M22);
            scale = vec1.Length + vec2.Length + vec3.Length;

            return scale;
        }

        //Extract the names from the project property csv. (index + 1)
        private string[] names(string[,] importIds)
        {
            // Assumes the three-column table: row i takes column 1, the asset name.
            string[] names = new string[importIds.Length / 3];

            //Populate array of names from revit properties
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = importIds[i, 1];
            }
            return names;
        }
        
    }//end class
}//end namespace
