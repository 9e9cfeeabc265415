/*
 * Writes a tab-separated area schedule of hatches to a .tsv file. RunCommand gathers the hatches:
 * the user's selection when interactive, otherwise every hatch in the document, including hidden,
 * locked and reference ones. It then picks the output path, from a save dialog or, in scripted
 * mode, a "tsv" folder beside the saved document, and passes the objects to exportAreas.
 * exportAreas builds the whole file as one string: a header row, then one row per model-space
 * object with its user strings, area, centroid elevation, source file name, layer and the current
 * date.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects.Tables;
using System.IO;
using Rhino.UI;
using System.Collections.Generic;

namespace Corgi
{
    public class ExportHatches : Command
    {
        public ExportHatches()
        {
            Instance = this;
        }

        public static ExportHatches Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "ExportHatches";
            
            }
        }

        /// <summary>
        /// Returns Success even when the save dialog is cancelled; in that case no file is written.
        /// </summary>
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //get target objects to export
            ObjRef[] objRefs = null;
            RhinoObject[] objects = null;

            // The second argument lets the user finish with nothing selected; only Cancel and
            // Failure stop the command here, and any other result falls through with whatever
            // objRefs holds.
            if (mode == RunMode.Interactive)
            {
                Result res = RhinoGet.GetMultipleObjects("select hatches for area export", true, ObjectType.Hatch, out objRefs);
                if (res == Result.Cancel)
                    return Result.Cancel;
                if (res == Result.Failure)
                    return Result.Failure;
            }

            // objRefs stays null in scripted mode, so a scripted run exports every hatch in the
            // document rather than a selection.
            if (objRefs == null)
            {
                // Make a list of all hatches in the document

                ObjectEnumeratorSettings enumSettings = new ObjectEnumeratorSettings();
                enumSettings.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Hatch;
                enumSettings.ReferenceObjects = true;
                enumSettings.HiddenObjects = true;
                // VisibleFilter false means visibility is not used as a filter, so together with
                // the flags above, hidden, locked and worksession reference hatches are all
                // collected.
                enumSettings.VisibleFilter = false;
                enumSettings.LockedObjects = true;
                objects = doc.Objects.FindByFilter(enumSettings);
            }
            else
            {
                // Resolves each reference to its document object, so both paths hand exportAreas
                // the same kind of RhinoObject array.
                objects = new RhinoObject[objRefs.Length];
                for (int i = 0; i < objRefs.Length; i++)
                {
                    objects[i] = objRefs[i].Object();
                }
            }



            //load commons
           
            string FilePathName = "";
            // Cuts the file name off the full path to get its folder, then appends a "tsv"
            // subfolder: a document at ...\plan.3dm named plan.3dm gives ...\tsv\. An unsaved
            // document gives an empty string.
            string FilePathDir = doc.Path == null ? "" : doc.Path.Remove(doc.Path.Length - doc.Name.Length) + "tsv" + Path.DirectorySeparatorChar;
            
            
            // The proposed file name drops the last four characters of the document name, the
            // ".3dm" extension, so plan.3dm proposes plan.
            SaveFileDialog safd = new SaveFileDialog()
            {
                Filter = "*.tsv",
                InitialDirectory = FilePathDir,
                FileName = doc.Name == null ? "" : doc.Name.Remove(doc.Name.Length - 4)
            };


            if (mode == RunMode.Scripted)
            {
                // Scripted runs show no dialog, so without a saved document there is no folder to
                // derive and the command fails.
                if (doc.Path == null)
                {
                    RhinoApp.WriteLine("the document is not saved: there is no folder to export to");
                    return Result.Failure;
                }

                //Check save folder path
                if (!Directory.Exists(FilePathDir))
                {
                    // The tsv folder is created on first use; later runs write into the existing
                    // folder.
                    Directory.CreateDirectory(FilePathDir);
                }


                //scripted mode saves next to the document
                FilePathName = FilePathDir + doc.Name.Remove(doc.Name.Length - 4) + ".tsv";

            }
            else
            {
                //standard mode
                if (safd.ShowSaveDialog())
                {
                    //for file displaying
                    FilePathName = safd.FileName;
                }
            }



            // Empty only when the interactive dialog was cancelled, which skips the export
            // entirely.
            if (FilePathName != "")
            {

                // Adds the extension when the name lacks it, so "areas" becomes "areas.tsv".
                if (!FilePathName.EndsWith(".tsv"))
                    FilePathName += ".tsv";

                
                
                string rst = exportAreas(doc, objects);


                // WriteAllText replaces any existing file at that path.
                File.WriteAllText(FilePathName, rst);
                RhinoApp.WriteLine("file saved at " + FilePathName);
            }

            return Result.Success;
        }

        /// <summary>
        /// Returns the file text: the header line, then each data row preceded by CRLF, so the text
        /// has no trailing newline. For each exported object, one entry is added to each per-column
        /// list, so index i in every list belongs to the same object when the rows are joined at
        /// the end.
        /// </summary>
        private string exportAreas(RhinoDoc doc, RhinoObject[] rhobjs)
        {
            List<string> columnNames = new List<string>();
            List<string> FilesToAdd = new List<string>();
            List<string> ProgramCatToAdd = new List<string>();
            List<double> TotalAreaToAdd = new List<double>();
            List<string> RoomNameToAdd = new List<string>();
            List<double> ElevationToAdd = new List<double>();
            List<string> AreaZElevationToAdd = new List<string>();
            List<string> BuildingToAdd = new List<string>();
            List<string> PhaseToAdd = new List<string>();
            List<string> FilenameToAdd = new List<string>();
            List<string> LayerToAdd = new List<string>();

            ProgramCatToAdd.Clear();
            RoomNameToAdd.Clear();
            TotalAreaToAdd.Clear();

            // The document's unit name, abbreviated as the flags ask, labels the area column; area
            // values are not converted.
            string lengthUnit = doc.GetUnitSystemName(true, true, true, true);
            columnNames.Add("Program Category");
            columnNames.Add("Room Name");
            columnNames.Add("Area (" + lengthUnit + ")");
            columnNames.Add("Elevation");
            columnNames.Add("Building");
            columnNames.Add("Phase");
            columnNames.Add("Filename");
            columnNames.Add("Layer");
            columnNames.Add("Date Updated");

            //第一行
            string rst = "";
            // Joins the nine column names with tabs, with no tab after the last.
            for (int i = 0; i < columnNames.Count; i++)
            {
                rst += columnNames[i];

                if (i < columnNames.Count - 1)
                {
                    rst += "\t";
                }
            }


            //ファイル名を記述
            string filename = "Untitled.tsv";
            // An unsaved document puts the fixed name Untitled.tsv in the Filename column; a saved
            // one puts its name without the last four characters.
            if (doc.Path != null)
            {
                filename = Path.GetFileName(doc.Name).Remove(doc.Name.Length - 4);
            }

            DateTime date = DateTime.Now;
            // Builds an eight-digit stamp of year, then zero-padded month and day, so month 3
            // becomes 03; every row gets the same stamp.
            string updatedDate = date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00");


            for (int i = 0; i < rhobjs.Length; i++)
            {

                ActiveSpace sp = rhobjs[i].Attributes.Space;
                // Objects in layout space are skipped and add nothing to any list, which keeps the
                // lists aligned.
                if (sp != ActiveSpace.ModelSpace)
                    continue;

                var layer = doc.Layers.FindIndex(rhobjs[i].Attributes.LayerIndex);

                // A reference layer means the object comes from a model attached to the
                // worksession, so the Filename column names that model's file, minus its last four
                // characters, instead of the active document.
                if (layer.IsReference)
                {
                    string referenceFilepath = Path.GetFileName(doc.Worksession.ModelPathFromSerialNumber(layer.ReferenceModelSerialNumber));
                    //参照ファイル名.3dmを切る

                    referenceFilepath = referenceFilepath.Remove(referenceFilepath.Length - 4);
                    //add row
                    FilenameToAdd.Add(referenceFilepath);
                }
                else
                    FilenameToAdd.Add(filename);

                string layerName = layer.Name;

                double totalArea = 0;
                double centroidZ = 0;

                // Both branches measure area and centroid with AreaMassProperties; any other
                // object type leaves area and elevation at 0.
                if (rhobjs[i].ObjectType == ObjectType.Brep)
                {
                    Brep b = rhobjs[i].Geometry as Brep;
                    Rhino.Geometry.AreaMassProperties areaProp = AreaMassProperties.Compute(b);
                    centroidZ = areaProp.Centroid.Z;
                    totalArea = areaProp.Area;
                }
                else if (rhobjs[i].ObjectType == ObjectType.Hatch)
                {
                    Rhino.Geometry.Hatch h = (Hatch)rhobjs[i].Geometry;
                    Rhino.Geometry.AreaMassProperties areaProp;
                    areaProp = AreaMassProperties.Compute(h);

                    // The centroid Z becomes the Elevation column, so a level hatch reports the
                    // height of its plane.
                    centroidZ = areaProp.Centroid.Z;
                    totalArea = areaProp.Area;
                }


                //add row
                string Name = " ";
                if (rhobjs[i].Name != null)
                    Name = rhobjs[i].Name;



                //Getを所定のキー名で実行
                string programCategory = rhobjs[i].Attributes.GetUserString("Program Category");
                string room_name = rhobjs[i].Attributes.GetUserString("Room Name");
                // Rounds the elevation to a whole number with no decimals, so 1234.6 becomes
                // "1235".
                string elevation = string.Format("{0:0}", centroidZ);
                string building = rhobjs[i].Attributes.GetUserString("Building");
                string phase = rhobjs[i].Attributes.GetUserString("Phase");

                // If any GetUserString result above is null, string concatenation later writes it
                // as an empty field.
                ProgramCatToAdd.Add(programCategory);

                RoomNameToAdd.Add(room_name);

                TotalAreaToAdd.Add(totalArea);

                AreaZElevationToAdd.Add(elevation);

                BuildingToAdd.Add(building);
                PhaseToAdd.Add(phase);

                LayerToAdd.Add(layerName);

            }

            // Each row begins with CRLF instead of ending with one, so the header needs no newline
            // of its own.
            for (int i = 0; i < ProgramCatToAdd.Count; i++)
            {
                rst += "\r\n";
                rst += ProgramCatToAdd[i];
                rst += "\t";
                rst += RoomNameToAdd[i];
                rst += "\t";
                // Area is written with default double formatting for the current culture and is
                // not rounded.
                rst += TotalAreaToAdd[i].ToString();
                rst += "\t";
                rst += AreaZElevationToAdd[i].ToString();
                rst += "\t";
                rst += BuildingToAdd[i];
                rst += "\t";
                rst += PhaseToAdd[i];
                rst += "\t";
                rst += FilenameToAdd[i];
                rst += "\t";
                rst += LayerToAdd[i];
                rst += "\t";
                rst += updatedDate;
            }

            return rst;
        }

       
    }
    
}
