/*
 * Replaces the content of Rhino block definitions whose names mark them as Enscape assets with one
 * joined mesh tagged with Enscape asset metadata. RunCommand loads an id table, takes its second
 * column as candidate names, and fuzzy-matches the asset name cut from each definition name
 * against them to pick the row whose first column becomes the asset id. Each definition's objects
 * are meshed and joined, and the tagged mesh is written back through ModifyGeometry. The objects
 * read before that call are then deleted from the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using FuzzySharp;

namespace RhinoCommands
{
    public partial class EnscapeBlocksFromRiR : Command
    {
        static EnscapeBlocksFromRiR _instance;
        public EnscapeBlocksFromRiR()
        {
            _instance = this;
        }
        public static EnscapeBlocksFromRiR Instance
        {
            get { return _instance; }
        }
        public override string EnglishName
        {
            get { return "EnscapeBlocksFromRiR"; }
        }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string[,] idTable = importIds();
            string[] assetNames = names(idTable);
            // Converts meters to the model's units, so a model in millimeters gives 1000; this
            // text is stored as the asset's unit scale.
            double scaleFactor = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            InstanceDefinitionTable idefTable = Rhino.RhinoDoc.ActiveDoc.InstanceDefinitions;
            for (int i = 0; i < idefTable.Count; i++)
            {
                string iDefName = idefTable[i].Name;
                if (iDefName.Contains("Enscape AssetDefinition - "))
                {
                    // For "Enscape AssetDefinition - Chair::Enscape AssetDefinition" these two
                    // steps leave "Chair"; the name must also hold the "::Enscape AssetDefinition"
                    // suffix for Remove to find its start.
                    string iDefNameTrimmed = iDefName.Substring(iDefName.IndexOf("Enscape AssetDefinition - ") + "Enscape AssetDefinition - ".Length);
                    iDefNameTrimmed = iDefNameTrimmed.Remove(iDefNameTrimmed.IndexOf("::Enscape AssetDefinition"));

                    // ExtractOne returns the best-scoring candidate; its Index points into
                    // assetNames, which keeps the row order of idTable, so the same index reads
                    // the id.
                    var matchResult = Process.ExtractOne(iDefNameTrimmed, assetNames);
                    int matchIndex = matchResult.Index;
                    string matchedName = matchResult.Value;
                    string id = idTable[matchIndex, 0];
                    string source = "REMOTE";
                    string unitScale = scaleFactor.ToString();
                    RhinoObject[] iDefGeom = idefTable[i].GetObjects();
                    // Only definitions whose objects all share one geometry type are converted,
                    // since the branches below handle either Breps or Meshes, not a mix.
                    if (iDefGeom.Length == 0 || iDefGeom.Any(o => o.Geometry.ObjectType != iDefGeom[0].Geometry.ObjectType))
                        continue;

                    MeshingParameters mp = MeshingParameters.FastRenderMesh;
                    Mesh joinedMesh = new Rhino.Geometry.Mesh();
                    if (iDefGeom[0].Geometry.ObjectType == ObjectType.Brep)
                    {
                        for (int k = 0; k < iDefGeom.Length; k++)
                        {
                            Brep brep = iDefGeom[k].Geometry as Brep;
                            // A Brep that yields no render mesh is skipped instead of stopping the
                            // whole definition.
                            Mesh[] brepMesh = Mesh.CreateFromBrep(brep, mp);
                            if (brepMesh == null)
                                continue;
                            foreach (Mesh brepMeshSingle in brepMesh)
                                joinedMesh.Append(brepMeshSingle);
                        }
                    }
                    if (iDefGeom[0].Geometry.ObjectType == ObjectType.Mesh)
                    {
                        for (int k = 0; k < iDefGeom.Length; k++)
                        {
                            Mesh singleMesh = iDefGeom[k].Geometry as Mesh;
                            joinedMesh.Append(singleMesh);
                        }
                    }
                    // Definitions of any type other than Brep or Mesh, or whose meshing gave
                    // nothing, reach here with no faces and stay unchanged.
                    if (joinedMesh.Faces.Count == 0)
                        continue;

                    joinedMesh.SetUserString("Enscape.Asset.Id", id);
                    joinedMesh.SetUserString("Enscape.Asset.Source", source);
                    joinedMesh.SetUserString("Enscape.Asset.UnitScale", unitScale);

                    List<GeometryBase> geos = new List<GeometryBase>();
                    List<ObjectAttributes> attributes = new List<ObjectAttributes>();
                    geos.Add(joinedMesh);
                    attributes.Add(iDefGeom[0].Attributes);
                    // The definition's content becomes the single tagged mesh, carrying the
                    // attributes of its first original object.
                    idefTable.ModifyGeometry(idefTable[i].Index, geos, attributes);

                    //deletes the instance definition geometry
                    for (int j = 0; j < iDefGeom.Length; j++)
                    {
                        // iDefGeom still holds the objects fetched before the modification, and
                        // these are the ones deleted.
                        doc.Objects.Delete(iDefGeom[j]);
                    }
                    RhinoApp.WriteLine("updated " + iDefNameTrimmed + " with " + matchedName);
                }
            }
            return Result.Success;
        }
        /// <summary>
        /// Adds the lengths of the three column vectors of the upper-left 3x3 block; a uniform
        /// scale of 2 without rotation gives 2+2+2 = 6.
        /// </summary>
        double getScale(Transform xForm)
        {
            double s = 1;
            Vector3d xTest = new Vector3d(xForm.M00, xForm.M10, xForm.M20);
            Vector3d yTest = new Vector3d(xForm.M01, xForm.M11, xForm.M21);
            Vector3d zTest = new Vector3d(xForm.M02, xForm.M12, xForm.M22);
            s = xTest.Length + yTest.Length + zTest.Length;
            return s;
        }
        string[] names(string[,] importIds)
        {
            // Length/2 is the row count only when the table has exactly two columns.
            string[] names = new string[importIds.Length / 2];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = importIds[i, 1];
            }
            return names;
        }
    }
}
