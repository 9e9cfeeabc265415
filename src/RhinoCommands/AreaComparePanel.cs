/*
 * Builds an Eto panel listing hatch areas per layer of the active Rhino document.
 * calculateHatchAreas searches each non-deleted layer for hatches, sums the areas of those in
 * model space, takes room, building, phase and elevation from the first hatch found, and appends a
 * Grand Total row. generateLayout binds that collection to a six-column grid under a Refresh
 * button and rebuilds the whole content each time it runs. ImportOnClick reads rows from the first
 * sheet of an Excel workbook through COM interop and appends them to the same collection, while
 * the IPanel callbacks compare incoming document serial numbers against the one given at
 * construction.
 */
using Rhino;
using Rhino.UI;
using Eto.Forms;
using Eto.Drawing;
using System;
using System.Globalization;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using System.Collections.ObjectModel;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using FuzzySharp;

namespace Corgi
{
    /// <summary>
    /// This GUID is the panel's identity: panelID reads it back through typeof(...).GUID, and
    /// AreaCompare opens the panel with it.
    /// </summary>
    [System.Runtime.InteropServices.Guid("D6E3A743-5832-4BCE-9E5A-69B26A192238")]
    /// <summary>Represents a Rhino panel implemented with Eto.Forms.</summary>
    public class AreaComparePanel : Panel, Rhino.UI.IPanel
    {
        /// <summary>
        /// Replaced by a new collection on every generateLayout call; it is also the grid's
        /// DataStore, and ImportOnClick adds to whichever instance is current.
        /// </summary>
        public ObservableCollection<HatchData> collection;
        /// <summary>
        /// Serial number of the document this panel was created for; the IPanel callbacks act only
        /// when their argument matches it.
        /// </summary>
        private readonly uint documentSN;
        public AreaComparePanel(uint documentSerialNumber)
        {
            documentSN = documentSerialNumber;
            Title = this.GetType().Name;
            generateLayout();
        }
        /// <summary>
        /// Recomputes the data, builds a new grid bound to it and replaces Content, so each call
        /// discards the previous grid along with any rows added to the old collection.
        /// </summary>
        private void generateLayout()
        {
            var refreshButton = new Eto.Forms.Button { Text = "Refresh" };
            // The handler calls generateLayout, so each click recreates this button as well as the
            // grid.
            refreshButton.Click += (sender, e) => OnRefreshButton();

            GridView rhinoGrid = null;
            collection = calculateHatchAreas();
            rhinoGrid = new GridView { DataStore = collection };
            rhinoGrid.CellFormatting += (sender, e) =>
            {
            };
            // Area and Elevation use "N0" in invariant culture: whole numbers with comma group
            // separators, e.g. 12345.6 shows as 12,346.
            rhinoGrid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.area.ToString("N0", CultureInfo.InvariantCulture)) },
                HeaderText = "Area"
            });
            rhinoGrid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.layerName.ToString()) }, // Format as needed
                HeaderText = "Layer Name"
            });
            // Room Name, Building and Phase show the user text read from the first hatch on each
            // layer; the Grand Total row sets them to empty strings.
            rhinoGrid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.roomName) },
                HeaderText = "Room Name"
            });
            rhinoGrid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.building) },
                HeaderText = "Building"
            });
            rhinoGrid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.phase) },
                HeaderText = "Phase"
            });
            rhinoGrid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.elevation.ToString("N0", CultureInfo.InvariantCulture)) },
                    HeaderText = "Elevation"
            });

            var dynamicLayout = new DynamicLayout
            {
                DefaultSpacing = new Size(5, 5),
                Padding = new Padding(10)
            };

            dynamicLayout.BeginVertical();
            dynamicLayout.AddRow(refreshButton);
            dynamicLayout.EndVertical();

            dynamicLayout.BeginVertical();
            dynamicLayout.Add(rhinoGrid);
            dynamicLayout.EndVertical();
            // The null entry acts as a spacer that takes up leftover height, keeping the button
            // and grid at the top.
            dynamicLayout.Add(null);

            // Wrapping the layout in a Scrollable lets its content scroll when the panel is
            // smaller than the layout.
            var scrollable = new Scrollable
            {
                Content = dynamicLayout
            };

            Content = scrollable;

        }

        /// <summary>
        /// Lets the user pick an Excel file, then adds one HatchData per used row of its first
        /// sheet, taking column 1 as target area, column 2 as program category and column 3 as room
        /// name.
        /// </summary>
        private void ImportOnClick()
        {
            string selectedFile = "";

            var openFileDialog = new Rhino.UI.OpenFileDialog
            {
                Title = "Import Program Areas",
                Filter = "Excel Files|*.xls;*.xlsx;*.xlsm",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            if (openFileDialog.ShowOpenDialog()) { selectedFile = openFileDialog.FileName; }
            // Returns before starting Excel when no file was chosen.
            if (selectedFile == "") { return; }

            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            Microsoft.Office.Interop.Excel.Workbook workbook = excelApp.Workbooks.Open(selectedFile);
            // Interop collections are 1-based, so Sheets[1] is the first worksheet and Cells[row,
            // 1] is column A.
            Worksheet worksheet = workbook.Sheets[1];
            Microsoft.Office.Interop.Excel.Range range = worksheet.UsedRange;
            // Starts at row 2 to skip a header row and stops at the used range's row count.
            for (int row = 2; row <= range.Rows.Count; row++)
            {
                HatchData hatchData = new HatchData
                {
                    targetArea = (double)range.Cells[row, 1],
                    programCategory = range.Cells[row, 2].ToString(),
                    roomName = range.Cells[row, 3].ToString()
                };
                collection.Add(hatchData);
            }

            // Cleanup
            GC.Collect();
            // Runs a full collection and waits for finalizers so that unreferenced interop
            // wrappers created in the loop are released along with the named ones below.
            GC.WaitForPendingFinalizers();

            // Released from innermost to outermost: range and worksheet, then the workbook after
            // Close, then the application after Quit.
            Marshal.ReleaseComObject(range);
            Marshal.ReleaseComObject(worksheet);

            // Quit Excel and release the ExcelApp object
            workbook.Close();
            Marshal.ReleaseComObject(workbook);
            excelApp.Quit();
            Marshal.ReleaseComObject(excelApp);
            string fileExtension = selectedFile.Substring(selectedFile.Length-3, 3);
        }

        /// <summary>
        /// Refresh reruns generateLayout, so every row is recomputed from the document.
        /// </summary>
        protected void OnRefreshButton()
        {
            generateLayout();
        }
        /// <summary>
        /// Produces one row per layer with model-space hatch area, plus a final Grand Total row.
        /// For example, layer A with hatches of 20 and 30 and layer B with one of 50 give rows of
        /// 50 and 50 and a Grand Total of 100.
        /// </summary>
        private ObservableCollection<HatchData> calculateHatchAreas()
        {
            ObservableCollection<HatchData> dataCollection = new ObservableCollection<HatchData>();
            DateTime now = DateTime.Now;
            string currentDate = now.Year.ToString("0000") + now.Month.ToString("00") + now.Day.ToString("00");
            // Uses RhinoDoc.ActiveDoc rather than the document matching documentSN, so the data
            // follows whichever document is active when the layout is built.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
            // Hidden, locked and reference hatches are included and visibility is not filtered, so
            // every hatch on the layer is counted regardless of display state.
            settings.ObjectTypeFilter = ObjectType.Hatch;
            settings.ReferenceObjects = true;
            settings.HiddenObjects = true;
            settings.VisibleFilter = false;
            settings.LockedObjects = true;
            double totalArea = 0;
            // Loops by layer index so LayerIndexFilter can restrict each search to one layer;
            // deleted layers still hold an index and are skipped.
            for (int i = 0; i < doc.Layers.Count; i++)
            {
                if (doc.Layers[i].IsDeleted) { continue; }
                settings.LayerIndexFilter = i;
                var objArray = doc.Objects.FindByFilter(settings);
                Layer l = doc.Layers[i];
                string layerName = l.Name;
                double layerArea = 0;
                for (int j = 0; j < objArray.Length; j++)
                {
                    ActiveSpace space = objArray[j].Attributes.Space;
                    // Only calculate areas in model space.
                    if (ActiveSpace.ModelSpace != space) { continue; }

                    // The cast holds because ObjectTypeFilter admits only hatches.
                    Rhino.Geometry.Hatch h = (Rhino.Geometry.Hatch)objArray[j].Geometry;
                    AreaMassProperties props = AreaMassProperties.Compute(h);
                    layerArea += props.Area;
                }

                // Skip the rest if nothing was in modelspace.
                if (layerArea == 0) { continue; }

                // Row attributes come from the first object the filter returned on this layer;
                // other hatches on the layer contribute area only.
                if (objArray.Length > 0)
                {
                    int iHatch = 0;
                    string hatchName = " ";
                    if (objArray[iHatch].Name != null)
                    {
                        hatchName = objArray[iHatch].Name;
                    }
                    Rhino.Geometry.Hatch h = (Rhino.Geometry.Hatch)objArray[iHatch].Geometry;
                    AreaMassProperties props = AreaMassProperties.Compute(h);
                    // Elevation is the Z of the first hatch's area centroid, e.g. a hatch lying on
                    // a plane at Z = 3000 gives 3000.
                    double elevation = props.Centroid.Z;
                    string roomName = objArray[iHatch].Attributes.GetUserString("Room Name");
                    // "{0:0}" rounds to a whole number without separators, e.g. 2999.6 becomes
                    // "3000".
                    string elevationTxt =  string.Format("{0:0}", elevation);
                    string building = objArray[iHatch].Attributes.GetUserString("Building");
                    string phase = objArray[iHatch].Attributes.GetUserString("Phasing");  
                    dataCollection.Add(new HatchData
                    {
                        area = layerArea,
                        layerName = layerName,
                        roomName = roomName,
                        elevationTxt = elevationTxt,
                        elevation = elevation,
                        building = building,
                        phase = phase
                    });
                }
                // Only layers that passed the nonzero-area check reach here, so the grand total
                // equals the sum of the listed row areas.
                totalArea += layerArea;
            }
            // Appended last, so it is always the final grid row, with area 0 when no layer has
            // model-space hatches.
            HatchData grandTotal = new HatchData
            {
                area = totalArea,
                layerName = "Grand Total",
                roomName = "",
                elevationTxt = "",
                building = "",
                phase = ""
            };
            dataCollection.Add(grandTotal);
            return dataCollection;
        }
        /// <summary>
        /// Set once in the constructor to the class name.
        /// </summary>
        public string Title { get; }

        #region IPanel methods
        /// <summary>
        /// Each IPanel callback ignores notifications for other documents by comparing serial
        /// numbers; the matching branches hold no statements.
        /// </summary>
        public void PanelShown(uint documentSerialNumber, Rhino.UI.ShowPanelReason reason)
        {
            if (documentSerialNumber == documentSN)
            {
                // Ready to do something now that the panel is shown for this document
            }
        }

        public void PanelHidden(uint documentSerialNumber, Rhino.UI.ShowPanelReason reason)
        {
            if (documentSerialNumber == documentSN)
            {
                // The panel is now hidden for this document
            }
        }

        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
            if (documentSerialNumber == documentSN)
            {
                // The panel is closing for this document
            }
        }
        #endregion
        /// <summary>
        /// Reads the Guid attribute on this class; AreaCompare opens the panel with it.
        /// </summary>
        public static Guid panelID => typeof(AreaComparePanel).GUID;
    }
}
