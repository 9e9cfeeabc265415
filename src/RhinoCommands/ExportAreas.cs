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
            ObjRef[] crvs = null;
            RhinoObject[] ocrvs = null;
            if (mode == RunMode.Interactive)
            {
                Result resultCrvs = RhinoGet.GetMultipleObjects("select surfaces for area export", true, ObjectType.Brep, out crvs);
                if (resultCrvs == Result.Cancel)
                {
                    return Result.Cancel;
                }
                else if (resultCrvs == Result.Nothing)
                {
                    return Result.Nothing;
                }
            }

            if (crvs == null)
            {
                LayerTable lt = doc.Layers;

                ObjectEnumeratorSettings get = new ObjectEnumeratorSettings();
                get.ObjectTypeFilter = ObjectType.Brep;
                get.ReferenceObjects = true;
                get.HiddenObjects = true;
                get.VisibleFilter = false;
                get.LockedObjects = true;

                ocrvs = doc.Objects.FindByFilter(get);
            }
            else
            {
                ocrvs = new RhinoObject[crvs.Length];
                for(int i = 0; i < crvs.Length; ++i)
                {
                    ocrvs[i] = crvs[i].Object();
                }
            }

            string fileName = "";
            string path = doc.Path == null ? "" : doc.Path.Remove(doc.Path.Length - doc.Name.Length) + "tsv" + Path.DirectorySeparatorChar;
            
            SaveFileDialog sfd = new SaveFileDialog { Filter = "*.tsv", InitialDirectory = path, FileName = doc.Name == null ? "" : doc.Name.Remove(doc.Name.Length-4) };

            if(mode == RunMode.Scripted)
            {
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
                if (sfd.ShowSaveDialog())
                {
                    fileName = sfd.FileName;
                }
            }

            if (fileName != "")
            {
                if (!fileName.EndsWith(".tsv"))
                {
                    fileName += ".tsv";
                }
                string excel = exportAreas(doc, ocrvs);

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

            List<string> levelname = new List<string>();
            List<string> elevations = new List<string>();
            List<string> buildings = new List<string>();
            List<string> phasenames = new List<string>();
            List<string> layernames = new List<string>();
            List<string> filenames = new List<string>();

            levelname.Clear();
            progcats.Clear();
            elevations.Clear();

            string unitSystemName = doc.GetUnitSystemName(true, true, true, true);

            levelname.Add("Program Category");
            levelname.Add("Room Name");
            levelname.Add("Area (" + unitSystemName + ")");
            levelname.Add("Elevation");
            levelname.Add("Building");
            levelname.Add("Phase");
            levelname.Add("Filename");
            levelname.Add("Layer");
            levelname.Add("Date Updated");
            

            string excel = "";
           
            for (int i = 0; i < levelname.Count; ++i)
            {
                excel += levelname[i];
                if (i < levelname.Count - 1)
                {
                    excel += "\t";
                }
            }
            
            string docName = "Untitled.tsv";
            if (doc.Path != null)
            {
                docName = Path.GetFileName(doc.Name).Remove(doc.Name.Length - 4);
            }

            DateTime dt = DateTime.Now;
            string today = dt.Year.ToString("0000") + dt.Month.ToString("00") + dt.Day.ToString("00");

            for (int i = 0; i < rhobjs.Length; ++i)
            {
                ActiveSpace aspace = rhobjs[i].Attributes.Space;

                if (aspace != ActiveSpace.ModelSpace) continue;

                Layer ly = doc.Layers.FindIndex(rhobjs[i].Attributes.LayerIndex);

                Layer parentLayer = ly;
                
                #region get layer origin file
                
                if (parentLayer.IsReference)
                {
                    string nnn = Path.GetFileName(doc.Worksession.ModelPathFromSerialNumber(((ModelComponent)ly).ReferenceModelSerialNumber));
                    nnn = nnn.Remove(nnn.Length - 4);
                    filenames.Add(nnn);
                }
                else
                {
                    filenames.Add(docName);
                }
                #endregion
                
                string fy = ((ModelComponent)ly).Name;

                double z = 0;
                double area2 = 0;
                if(rhobjs[i].ObjectType == ObjectType.Brep)
                {
                    Brep br = rhobjs[i].Geometry as Brep;
                    AreaMassProperties amass = AreaMassProperties.Compute(br);
                    z = amass.Centroid.Z;
                    area2 = amass.Area;
                }
                else if(rhobjs[i].ObjectType == ObjectType.Hatch)
                {

                    Hatch hatch = (Hatch)rhobjs[i].Geometry;
                    AreaMassProperties aass;

                    Brep br = rhobjs[i].Geometry as Brep;
                    aass = AreaMassProperties.Compute(hatch);

                    z = aass.Centroid.Z;
                    area2 = aass.Area;
                } 
                
                string name = " ";
                if (((ModelComponent)rhobjs[i]).Name != null)
                {
                    name = ((ModelComponent)rhobjs[i]).Name;
                }
                
                string progcat = rhobjs[i].Attributes.GetUserString("Program Category");
                string roomname = rhobjs[i].Attributes.GetUserString("Room Name");
                string eevv = string.Format("{0:0}", z);

                string bloog = rhobjs[i].Attributes.GetUserString("Building");
                string phased = rhobjs[i].Attributes.GetUserString("Phase");

                progcats.Add(progcat);
                roomnames.Add(roomname);
                areas.Add(area2);
                elevations.Add(eevv);
                buildings.Add(bloog);

                phasenames.Add(phased);
                layernames.Add(fy);
            }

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
