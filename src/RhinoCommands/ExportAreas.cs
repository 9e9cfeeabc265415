/*
 * Writes a tab-separated table of area data for breps. The table has one header row, then one row
 * per model-space object giving its program category, room name, area, rounded centroid elevation,
 * building, phase, source file name, layer and today's date; category, room, building and phase
 * come from user strings. Interactively the user picks breps and chooses a target file in a save
 * dialog. When scripted, the document's breps are exported to a file named after the document in a
 * tsv subfolder beside it. RunCommand gathers the objects and the target path, and exportAreas
 * builds the whole text, which is then written in one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    public class ExportAreas : Command
    {
        public ExportAreas()
        {
            Instance = this;
        }

        ///<summary>The only instance of the ExportAreas command.</summary>
        public static ExportAreas Instance
        {
            get; private set;
        }

        public override string EnglishName => nameof(ExportAreas);

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            //select breps
            ObjRef[] brepRefs = null;
            RhinoObject[] brepObjects = null;
            if (mode == RunMode.Interactive)
            {
                // An empty selection is accepted and ends with Nothing. Any other non-success
                // result leaves brepRefs null, so the document-wide search below is used, as in
                // scripted mode.
                Result result = RhinoGet.GetMultipleObjects("select surfaces for area export", true, ObjectType.Brep, out brepRefs);
                if (result == Result.Cancel)
                {
                    return Result.Cancel;
                }
                else if (result == Result.Nothing)
                {
                    return Result.Nothing;
                }
            }

            if (brepRefs == null)
            {
                // The search includes reference, hidden and locked breps, and the visibility
                // filter is switched off.
                ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                settings.ObjectTypeFilter = ObjectType.Brep;
                settings.ReferenceObjects = true;
                settings.HiddenObjects = true;
                settings.VisibleFilter = false;
                settings.LockedObjects = true;

                brepObjects = doc.Objects.FindByFilter(settings);
            }
            else
            {
                brepObjects = new RhinoObject[brepRefs.Length];
                for(int i = 0; i < brepRefs.Length; ++i)
                {
                    brepObjects[i] = brepRefs[i].Object();
                }
            }

            string fileName = "";
            // The folder is found by cutting the file name off the full path and adding a tsv
            // subfolder, so a document at folder/plan.3dm exports to folder/tsv/. An unsaved
            // document gives an empty folder.
            string path = doc.Path == null ? "" : doc.Path.Remove(doc.Path.Length - doc.Name.Length) + "tsv" + Path.DirectorySeparatorChar;
            
            // The suggested file name drops the last four characters of the document name, i.e. a
            // four-character extension such as .3dm.
            SaveFileDialog sfd = new SaveFileDialog { Filter = "*.tsv", InitialDirectory = path, FileName = doc.Name == null ? "" : doc.Name.Remove(doc.Name.Length-4) };

            if(mode == RunMode.Scripted)
            {
                // Scripted runs need a saved document, because the output path is built from its
                // folder and name. The tsv folder is created when it is missing.
                if (doc.Path == null)
                {
                    RhinoApp.WriteLine("the document is not saved: there is no folder to export to");
                    return Result.Failure;
                }
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                fileName = path + doc.Name.Remove(doc.Name.Length - 4) + ".tsv";
            }
            else
            {
                // A cancelled dialog leaves fileName empty, so nothing is written but the command
                // still reports success.
                if (sfd.ShowSaveDialog())
                {
                    fileName = sfd.FileName;
                }
            }

            if (fileName != "")
            {
                // The extension is appended when the dialog returns a name without it.
                if (!fileName.EndsWith(".tsv"))
                {
                    fileName += ".tsv";
                }
                string excel = exportAreas(doc, brepObjects);

                File.WriteAllText(fileName, excel);

                RhinoApp.WriteLine("file saved at " + fileName);
            }

            return Result.Success;
        }

        private string exportAreas(RhinoDoc doc, RhinoObject[] rhobjs)
        {
            List<string> progcats = new List<string>();
            List<string> roomnames = new List<string>();
            
            List<double> areas = new List<double>();

            List<string> columnNames = new List<string>();
            List<string> elevations = new List<string>();
            List<string> buildings = new List<string>();
            List<string> phasenames = new List<string>();
            List<string> layernames = new List<string>();
            List<string> filenames = new List<string>();

            columnNames.Clear();
            progcats.Clear();
            elevations.Clear();

            // The unit system name labels the area column header.
            string unitSystemName = doc.GetUnitSystemName(true, true, true, true);

            columnNames.Add("Program Category");
            columnNames.Add("Room Name");
            columnNames.Add("Area (" + unitSystemName + ")");
            columnNames.Add("Elevation");
            columnNames.Add("Building");
            columnNames.Add("Phase");
            columnNames.Add("Filename");
            columnNames.Add("Layer");
            columnNames.Add("Date Updated");
            

            string excel = "";
           
            // The header row joins the column names with tabs and has no trailing tab. The data
            // rows built below must keep this same column order.
            for (int i = 0; i < columnNames.Count; ++i)
            {
                excel += columnNames[i];
                if (i < columnNames.Count - 1)
                {
                    excel += "\t";
                }
            }
            
            // This is the source file name for objects on the document's own layers, with its
            // four-character extension stripped. An unsaved document uses the fixed text instead.
            string docName = "Untitled.tsv";
            if (doc.Path != null)
            {
                docName = Path.GetFileName(doc.Name).Remove(doc.Name.Length - 4);
            }

            DateTime dt = DateTime.Now;
            // The date is written as fixed-width year, month and day digits, eight in all, and the
            // same value is shared by every row of this export.
            string today = dt.Year.ToString("0000") + dt.Month.ToString("00") + dt.Day.ToString("00");

            for (int i = 0; i < rhobjs.Length; ++i)
            {
                ActiveSpace aspace = rhobjs[i].Attributes.Space;

                // Objects in layout space are skipped before anything is recorded, so they get no
                // entry in any of the parallel lists.
                if (aspace != ActiveSpace.ModelSpace) continue;

                Layer layer = doc.Layers.FindIndex(rhobjs[i].Attributes.LayerIndex);

                #region get layer origin file
                
                // Objects on a reference layer are attributed to the attached model file. Its path
                // is looked up in the worksession by the layer's serial number and cut down to the
                // file name without its four-character extension.
                if (layer.IsReference)
                {
                    string referenceFileName = Path.GetFileName(doc.Worksession.ModelPathFromSerialNumber(layer.ReferenceModelSerialNumber));
                    referenceFileName = referenceFileName.Remove(referenceFileName.Length - 4);
                    filenames.Add(referenceFileName);
                }
                else
                {
                    filenames.Add(docName);
                }
                #endregion
                
                string layerName = layer.Name;

                double z = 0;
                double area = 0;
                if(rhobjs[i].ObjectType == ObjectType.Brep)
                {
                    Brep br = rhobjs[i].Geometry as Brep;
                    // Area and centroid come from one mass-properties computation, and the
                    // centroid's Z becomes the elevation.
                    AreaMassProperties amass = AreaMassProperties.Compute(br);
                    z = amass.Centroid.Z;
                    area = amass.Area;
                }
                else if(rhobjs[i].ObjectType == ObjectType.Hatch)
                {

                    Hatch hatch = (Hatch)rhobjs[i].Geometry;
                    AreaMassProperties aass;

                    aass = AreaMassProperties.Compute(hatch);

                    z = aass.Centroid.Z;
                    area = aass.Area;
                } 
                
                string name = " ";
                if (rhobjs[i].Name != null)
                {
                    name = rhobjs[i].Name;
                }
                
                // A null user string appends nothing when the row is concatenated, which leaves an
                // empty cell.
                string progcat = rhobjs[i].Attributes.GetUserString("Program Category");
                string roomname = rhobjs[i].Attributes.GetUserString("Room Name");
                // Elevation is formatted with no decimals, so a centroid Z of 12.6 becomes 13.
                string elevation = string.Format("{0:0}", z);

                string building = rhobjs[i].Attributes.GetUserString("Building");
                string phase = rhobjs[i].Attributes.GetUserString("Phase");

                // These lists and filenames above are filled in step in the same iteration, so
                // index i refers to the same object in each one.
                progcats.Add(progcat);
                roomnames.Add(roomname);
                areas.Add(area);
                elevations.Add(elevation);
                buildings.Add(building);

                phasenames.Add(phase);
                layernames.Add(layerName);
            }

            // Each row starts with a line break, so the text has no trailing newline. The columns
            // follow the header order: category, room, area, elevation, building, phase, file,
            // layer, date.
            for (int i = 0; i < progcats.Count; ++i)
            {
                excel += "\r\n";
                excel += progcats[i];
                excel += "\t";
                excel += roomnames[i];
                excel += "\t";
                excel += areas[i].ToString();
                excel += "\t";
                
               
                excel += elevations[i].ToString();
                excel += "\t";
                excel += buildings[i];
                excel += "\t";
                excel += phasenames[i];
                excel += "\t";
                excel += filenames[i];
                excel += "\t";
                excel += layernames[i];
                excel += "\t";

                excel += today;
            }

            return excel;
        }
    }
}
