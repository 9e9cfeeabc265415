/*
 * Builds a tab-separated area schedule of hatches from several Rhino files the user picks, and
 * writes it next to the active document. RunCommand writes the header row first, then opens each
 * chosen file headless, collects its hatches and appends the rows that exportAreas returns.
 * exportAreas converts each hatch's area and centroid height into the active document's units and
 * reads its user strings and up to three parent layer names. It fills one list per column and then
 * joins them into rows. writeExcel would build an Excel workbook with a pivot table from such a
 * file through COM interop.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input;

using Corgi;

namespace Corgi
{
    public class ExportAreaScheduleFromFiles : Command
    {
        public ExportAreaScheduleFromFiles()
        {
            // The static Instance points at whichever object this constructor last ran for.
            Instance = this;
        }

        ///<summary>The only instance of the ExportAreaScheduleFromFiles command.</summary>
        public static ExportAreaScheduleFromFiles Instance
        {
            get; private set;
        }

        public override string EnglishName { get { return "ExportAreaScheduleFromFiles"; } }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Rows from every target file are scaled into this unit system, so figures from files
            // in different units line up in one schedule.
            Rhino.UnitSystem docUnit = doc.ModelUnitSystem;

            // create file contents
            string fileContents = "";
            // The header row carries no line break; each data row from exportAreas begins with one
            // instead.
            fileContents += headers(doc);


            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Title = "Select Files to Calc Hatch Areas";
            dialog.Filter = "Rhino Files|*.3dm";


            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {

                for(int f=0; f<dialog.FileNames.Length;f++)
                {
                    string fileName = dialog.FileNames[f];

                    // Each file gets its own headless document, which is disposed after its rows
                    // are built so files are not kept open across the loop.
                    RhinoDoc targetDoc = RhinoDoc.OpenHeadless(fileName);

                    RhinoObject[] rhobjs = null;

                    // Hatches are gathered even when hidden, locked or coming from reference
                    // layers, so the schedule covers every hatch in the file.
                    ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
                    settings.ObjectTypeFilter = ObjectType.Hatch;
                    settings.ReferenceObjects = true;
                    settings.HiddenObjects = true; 
                    settings.VisibleFilter = false; 
                    settings.LockedObjects = true;



                    rhobjs = targetDoc.Objects.FindByFilter(settings);


                    fileContents += exportAreas(targetDoc, rhobjs, docUnit);

                    targetDoc.Dispose();
                }
            }
            else
            {
                // On cancel nothing is written, even though the header text was already built.
                return Result.Cancel;
            }


            string myFilePath = doc.Path;
            // If the active document was never saved it has no path, so the first selected file's
            // path is used to place the output.
            if (myFilePath is null) myFilePath = dialog.FileNames[0];
            // Drops the last four characters, the ".3dm" extension, before adding ".tsv"; for
            // example "C:\p\plan.3dm" becomes "C:\p\plan.tsv".
            myFilePath = myFilePath.Remove(myFilePath.Length - 4);
            myFilePath += ".tsv";

            // WriteAllText replaces any existing file at that path.
            File.WriteAllText(myFilePath, fileContents);
            RhinoApp.WriteLine("file saved at "+ myFilePath);

            return Result.Success;
        }

        private string headers(RhinoDoc doc)
        {
            string headers = "";
            // The unit name in the area header comes from the active document, matching the units
            // that exportAreas converts every area into.
            string unit = doc.GetUnitSystemName(true, true, true, true);
            List<string> heads_ = new List<string>();
            heads_.Clear();
            heads_.Add("Program Category");
            heads_.Add("Room Name");
            heads_.Add("Area (" + unit + ")");
            heads_.Add("Elevation");
            heads_.Add("Building");
            heads_.Add("Phase");
            heads_.Add("Filename");
            heads_.Add("Layer");
            heads_.Add("Date Updated");
            heads_.Add("LayerParent1");
            heads_.Add("LayerParent2");
            heads_.Add("LayerParent3");
            // Tabs go only between names, so the header has no trailing tab; the column order here
            // must match the order in which exportAreas writes each row.
            for (int i = 0; i < heads_.Count; i++)
            {
                headers += heads_[i];
                if (i < heads_.Count - 1)
                {
                    headers += "\t";
                }
            }
            return headers;
        }

        /// <summary>
        /// Each kept object adds exactly one entry to every list, so index i in all of them
        /// describes the same object.
        /// </summary>
        private string exportAreas(RhinoDoc doc, RhinoObject[] rhobjs, UnitSystem docUnit)
        {
            List<string> cats_ = new List<string>();
            List<string> names_ = new List<string>();
            List<double> areas_ = new List<double>();
            List<string> elevs_ = new List<string>();
            List<string> blds_ = new List<string>();
            List<string> phases_ = new List<string>();
            List<string> layers_ = new List<string>();
            List<string> files_ = new List<string>();
            List<string> layParents1 = new List<string>();
            List<string> layParents2 = new List<string>();
            List<string> layParents3 = new List<string>();

            cats_.Clear();
            areas_.Clear();

            string docOutput = "";

            string filename = "Untitled.tsv";
            // Takes the name without its last four characters (".3dm") as the Filename column;
            // unsaved documents keep the "Untitled.tsv" default.
            if (doc.Path != null) { filename = Path.GetFileName(doc.Name).Remove(doc.Name.Length - 4); }


            DateTime aDate = DateTime.Now;  // get current date and time
            // Builds yyyymmdd, for example 2 March of year 2024 gives "20240302"; every row in
            // this call shares this stamp.
            string dateString = aDate.Year.ToString("0000") + aDate.Month.ToString("00") + aDate.Day.ToString("00"); // get date in yyyymmdd string
            
            
            for (int i = 0; i < rhobjs.Length; i++)
            {
                var rhspace = rhobjs[i].Attributes.Space;

                // Objects in a layout space are skipped, so only model-space hatches reach the
                // schedule.
                if (rhspace != ActiveSpace.ModelSpace) { continue; }

                Layer lay = doc.Layers.FindIndex(rhobjs[i].Attributes.LayerIndex);
                string layName, parentLayer, parentLayer2, parentLayer3;
                

                // Layers from a referenced worksession model report that model's file name rather
                // than the opened file's name.
                if (lay.IsReference)
                {
                    var referencePath = doc.Worksession.ModelPathFromSerialNumber(lay.ReferenceModelSerialNumber);

                    string referenceFileName = Path.GetFileName(referencePath);
                    referenceFileName = referenceFileName.Remove(referenceFileName.Length - 4);
                    files_.Add(referenceFileName);
                }
                else
                {
                    files_.Add(filename);
                }   


                layName = lay.Name;

                parentLayer = "";
                // Walks up to three ancestors; each level is an empty string when the chain ends
                // earlier.
                Layer parent1 = doc.Layers.FindId(lay.ParentLayerId);
                if (parent1 != null) parentLayer = parent1.Name;

                parentLayer2 = "";
                Layer parent2 = parent1 != null ? doc.Layers.FindId(parent1.ParentLayerId) : null;
                if (parent2 != null) parentLayer2 = parent2.Name;

                parentLayer3 = "";
                Layer parent3 = parent2 != null ? doc.Layers.FindId(parent2.ParentLayerId) : null;
                if (parent3 != null) parentLayer3 = parent3.Name;


                double outelev = 0;
                double outArea = 0;
                // Factor from the target file's units to the active document's units; for example
                // millimetres into metres gives 0.001, so an area of 2,000,000 mm² becomes 2 m²
                // after scaling twice.
                var scale = RhinoMath.UnitScale(doc.ModelUnitSystem, docUnit);


                if (rhobjs[i].ObjectType == ObjectType.Brep)
                {
                    Brep brep = rhobjs[i].Geometry as Brep;


                    AreaMassProperties amp = AreaMassProperties.Compute(brep);

                    // get elevation at center
                    outelev = amp.Centroid.Z * scale;


                    // get area of brep anyway
                    outArea = amp.Area * scale * scale;
                }
                else if (rhobjs[i].ObjectType == ObjectType.Hatch)
                {
                    Hatch hatch = (Hatch)rhobjs[i].Geometry;

                    AreaMassProperties amp;

                    amp = AreaMassProperties.Compute(hatch);

                    // get elevation at center
                    outelev = amp.Centroid.Z * scale;

                    // get area
                    outArea = amp.Area * scale * scale;
                }


                // A missing user string comes back as null and becomes an empty cell when the row
                // is concatenated.
                string cat = rhobjs[i].Attributes.GetUserString("Program Category");
                string name_ = rhobjs[i].Attributes.GetUserString("Room Name");
                // The elevation is rounded to a whole number, for example 12.6 becomes "13".
                string elevation = string.Format("{0:0}", outelev); // Elevation
                string bld = rhobjs[i].Attributes.GetUserString("Building");
                string phase = rhobjs[i].Attributes.GetUserString("Phase");


                cats_.Add(cat);
                names_.Add(name_);
                areas_.Add(outArea);
                elevs_.Add(elevation);
                blds_.Add(bld);
                phases_.Add(phase);
                layers_.Add(layName);
                layParents1.Add(parentLayer);
                layParents2.Add(parentLayer2);
                layParents3.Add(parentLayer3);
            }

            for (int i = 0; i < cats_.Count; i++)
            {
                // Each row starts with CRLF, so the previous row or the header needs no trailing
                // break.
                docOutput += "\r\n";
                docOutput += cats_[i];
                docOutput += "\t";

                docOutput += names_[i];
                docOutput += "\t";

                // The area goes in with the default double formatting, so it is not rounded like
                // the elevation.
                docOutput += areas_[i];
                docOutput += "\t";

                docOutput += elevs_[i];
                docOutput += "\t";

                docOutput += blds_[i];
                docOutput += "\t";

                docOutput += phases_[i];
                docOutput += "\t";

                docOutput += files_[i];
                docOutput += "\t";

                docOutput += layers_[i];
                docOutput += "\t";

                // The date column comes before the three parent-layer columns, following the
                // header order.
                docOutput += dateString;
                docOutput += "\t";

                docOutput += layParents1[i];
                docOutput += "\t";

                docOutput += layParents2[i];
                docOutput += "\t";

                docOutput += layParents3[i];
            }

            return docOutput;
        }


        // Not currently in use.
        private void writeExcel(string tsvFileName, string xlFileName)
        {
            // Create a new instance of Excel

            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            Workbook workbook = excelApp.Workbooks.Add();
            Worksheet worksheet = workbook.Worksheets[1];

            try
            {
                // Add a data connection from the TSV file
                WorkbookConnection tsvReader = workbook.Connections.AddFromFile2(tsvFileName, true, true);

                // where the pivot table goes
                Range destPivotTableRange = worksheet.UsedRange;

                // Create pivot table and save in workbook
                workbook.PivotTableWizard(Type.Missing, destPivotTableRange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, tsvReader, Type.Missing, Type.Missing, Type.Missing);

                // Save the workbook
                workbook.SaveAs(xlFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                Console.WriteLine("Workbook created successfully with PivotTable.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                workbook.Close(false);
                Marshal.ReleaseComObject(workbook);
                excelApp.Quit();
                Marshal.ReleaseComObject(excelApp);
            }
        }
    }
}
