/*
 * Builds a Rhino panel that totals the area of hatch objects in the active document and shows the
 * totals in an Eto grid, with a button that copies them to the clipboard. The string in sortID
 * picks one of five aggregation methods: per layer, per object name, per "building" user string,
 * per "phase" user string, or per rounded centroid elevation. Each method walks model-space
 * hatches, sums their AreaMassProperties areas into rows and appends a "Grand Total" row.
 * generateLayout rebuilds the whole panel each time it runs, so the Update button and a column
 * header click both recompute the collection and replace Content. Copy serializes whatever the
 * collection field holds at that moment, and every computation reads RhinoDoc.ActiveDoc when it
 * runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime;
using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using Eto.Drawing;
using Eto.Forms;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;


namespace Corgi
{
    /// <summary>
    /// panelID reads this fixed GUID through reflection, so it is the identity the panel type is
    /// registered under; changing it gives the panel a different identity.
    /// </summary>
    [Guid("1F0056CB-6DF9-4F03-A80F-46836A5D1A18")]
    public class AreaSchedulePanel : Panel, IPanel
    {
        /// <summary />Used to display data in the gridview
        public ObservableCollection<HatchData> collection;
        /// <summary />The rhino document in which the panel sits
        private readonly uint documentSN;
        /// <summary />The ID that represents the panel is sorting by. This is also the order the calculations are made in
        public string sortID = "area";
        
        /**********************************************************************/
        
        /// <summary />The panel ID is required by Rhino
        public static Guid panelID => typeof(AreaSchedulePanel).GUID;
        /// <summary />Title of the panel. The name appears as a tab with the layout on the underside
        public string Title { get; }
        
        /// <summary />Primary constructor. Generates content for the panel
        public AreaSchedulePanel(uint documentSerialNumber)
        {
            documentSN = documentSerialNumber;
            // The title is the class name, so the tab reads "AreaSchedulePanel".
            Title = GetType().Name;
            // Content is built at construction, with the default sortID "area", which groups by
            // layer.
            generateLayout(sortID);
        }
        /// <summary>
        /// Rebuilds the panel from scratch on every call. It creates new buttons, a freshly
        /// computed collection and a new grid, then assigns Content, so the previous grid and its
        /// scroll or selection state are discarded. The parameter shadows the sortID field.
        /// </summary>
        private void generateLayout(string sortID) 
        {

            var buttonUpdate = new Button {Text="Update"};
            buttonUpdate.Click += (sender,e) => OnUpdateButton();
            

            var buttonCopy = new Button {Text="Copy"};
            buttonCopy.Click += (sender,e) => OnCopyButton();

            GridView grid = null;
            // The collection field is reassigned here, and copyClipboard reads this field, so Copy
            // always exports the rows of the most recent build.
            collection = calculateHatchAreas(sortID);
            grid = new GridView {DataStore = collection};

            // The unit name is read at build time for the Area header only, and copyClipboard asks
            // again for its own header.
            string unitStr = RhinoDoc.ActiveDoc.GetUnitSystemName(true, true, true, true);

            // The columns for the gridview
            {
                // "N0" with the invariant culture rounds to whole units and groups thousands with
                // commas, so an area of 1234.56 shows as "1,235".
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Area ("+unitStr+")", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.area.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)) },
                    Sortable = true,
                    ID = "area",
                });

                // The bindings call ToString on each string field, which works because the
                // calculate methods set every text field of their rows to an empty string rather
                // than leaving it null.
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Layer Name", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.layerName.ToString()) },
                    Sortable = true,
                    ID = "layer",
                });
                // The three parent columns are not sortable, and each holds one ancestor name
                // found by walking up the layer tree in calculateHatchAreasByLayer.
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Layer Parent 1", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.layerParent1.ToString()) },
                    Sortable = false,
                    ID = "layerParent1",
                });
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Layer Parent 2", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.layerParent2.ToString()) },
                    Sortable = false,
                    ID = "layerParent2",
                });
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Layer Parent 3", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.layerParent3.ToString()) },
                    Sortable = false,
                    ID = "layerParent3",
                });
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Room Name", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.roomName.ToString()) },
                    Sortable = true,
                    ID = "roomName",
                });
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Building", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.building.ToString()) },
                    Sortable = true,
                    ID = "building",
                });
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Phase", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.phase.ToString()) },
                    Sortable = true,
                    ID = "phase",
                });
                // Shows elevationTxt, which only the elevation grouping fills with the rounded
                // centroid Z of its group.
                grid.Columns.Add(new GridColumn
                {
                    HeaderText = "Elevation", DataCell = new TextBoxCell { Binding = Binding.Property<HatchData, string>(r => r.elevationTxt.ToString()) },
                    Sortable = true,
                    ID = "elevation",
                });
                // The clicked column's ID becomes the new sortID, and the handler rebuilds the
                // panel, so the header click regroups the data rather than reordering the existing
                // rows.
                grid.ColumnHeaderClick += Grid_ColumnHeaderClick;
            }
            
            // The table on the panel that populates the panel
            var layout = new DynamicLayout { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };

            // The vertical Panel
            {
                // The two buttons are stacked in their own vertical section above the grid.
                layout.BeginVertical();
                layout.AddRow(buttonUpdate);
                layout.AddRow(buttonCopy);
                layout.EndVertical();
            }
            // The columns in the layout view
            {
                layout.BeginVertical();
                layout.Add(grid);
                layout.EndVertical();
            }
            // The null entry adds an expanding spacer below the grid, which keeps the buttons and
            // grid pinned to the top of the panel.
            layout.Add(null);

            // The layout is wrapped in a Scrollable so a long table can scroll inside the docked
            // panel.
            var scroll = new Scrollable()
            {
                Content = layout
            };
            Content = scroll;
        }
        /// <summary>
        /// Produces one row per layer whose model-space hatches have a non-zero summed area,
        /// filling the layer name and up to three ancestor names, and appends a Grand Total row.
        /// </summary>
        private ObservableCollection<HatchData> calculateHatchAreasByLayer()
        {
            var collection = new ObservableCollection<HatchData>();           
            DateTime date = DateTime.Now;
            var dt = date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00");

            var doc = RhinoDoc.ActiveDoc;
            
            // The filter keeps only hatches but also includes reference, hidden and locked
            // objects. Setting VisibleFilter to false stops invisible objects from being excluded,
            // so the totals do not depend on what is currently displayed.
            ObjectEnumeratorSettings oes = new ObjectEnumeratorSettings();
            oes.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Hatch;
            oes.ReferenceObjects = true;
            oes.HiddenObjects = true;
            oes.VisibleFilter = false;
            oes.LockedObjects = true;
            double grandTotal = 0;
            // The loop walks the layer table by index, and deleted layer entries are skipped
            // below.
            for(int i = 0; i < doc.Layers.Count; i++)
            {
                if(doc.Layers[i].IsDeleted == true)
                {
                    continue;
                }
                // The search is narrowed to objects on layer i, so each layer's sum is computed
                // separately.
                oes.LayerIndexFilter = i;
                Rhino.DocObjects.RhinoObject[] hatches = doc.Objects.FindByFilter(oes);
                Layer layer = doc.Layers[i];
                string layerName = layer.Name;
                string layerParent1 = "";
                string layerParent2 = "";
                string layerParent3 = "";
                
                // Walks up to three levels of parents, and FindId yields null once there is no
                // parent. For example, a layer "Rooms" under "Level1" under "Site" gives parent1
                // "Level1", parent2 "Site" and parent3 "". Ancestors above the third level are not
                // reported.
                if (doc.Layers.FindId(layer.ParentLayerId) == null) {
                    layerParent1 = "";
                }
                else {
                    layerParent1 = doc.Layers.FindId(layer.ParentLayerId).Name;
                    if (doc.Layers.FindId(doc.Layers.FindId(layer.ParentLayerId).ParentLayerId) == null) {
                        layerParent2 = "";
                    }
                    else {
                        layerParent2 = doc.Layers.FindId(doc.Layers.FindId(layer.ParentLayerId).ParentLayerId).Name;
                        if (doc.Layers.FindId(doc.Layers.FindId(doc.Layers.FindId(layer.ParentLayerId).ParentLayerId).ParentLayerId) == null) {
                            layerParent3 = "";
                        }
                        else {
                            layerParent3 = doc.Layers.FindId(doc.Layers.FindId(doc.Layers.FindId(layer.ParentLayerId).ParentLayerId).ParentLayerId).Name;
                        }
                    }
                }


                double areaSum = 0;
                for (int j = 0; j < hatches.Length; j++)
                {
                    // Hatches outside model space, such as those on layout pages, are left out of
                    // every total.
                    ActiveSpace space = hatches[j].Attributes.Space;
                    if (space != ActiveSpace.ModelSpace)
                    {
                        continue;
                    }
                    // The cast relies on the Hatch object-type filter set above.
                    Rhino.Geometry.Hatch hat = (Rhino.Geometry.Hatch)hatches[j].Geometry;
                    var mp = Rhino.Geometry.AreaMassProperties.Compute(hat);

                    areaSum = areaSum + mp.Area;

                }

                // A layer is omitted when its hatch areas sum to exactly zero, which includes
                // every layer with no model-space hatches.
                if (areaSum == 0) continue;

                HatchData data = new HatchData();
                data.area = areaSum;
                data.layerName = layerName;
                data.layerParent1 = layerParent1;
                data.layerParent2 = layerParent2;
                data.layerParent3 = layerParent3;
                data.roomName = "";
                data.elevationTxt = "";
                data.building = "";
                data.phase = "";
                collection.Add(data);
                // The grand total accumulates only the layer sums that produced rows.
                grandTotal = grandTotal + areaSum;
            }
            // The Grand Total row goes into the same collection as the data rows, so it appears
            // last in the grid and is also copied to the clipboard. Its label is carried in
            // layerName.
            HatchData grandTotalData = new HatchData();
            grandTotalData.area = grandTotal;
            grandTotalData.layerName = "Grand Total";
            grandTotalData.layerParent1 = "";
            grandTotalData.layerParent2 = "";
            grandTotalData.layerParent3 = "";
            grandTotalData.roomName = "";
            grandTotalData.elevationTxt = "";
            grandTotalData.building = "";
            grandTotalData.phase = "";
            collection.Add(grandTotalData);

            return collection;
        }
        /// <summary>
        /// Groups hatch areas by object name, and a hatch whose Name is null is counted under
        /// "blank". For example, hatches named "Kitchen" with areas 12 and 8 plus an unnamed hatch
        /// of area 5 give the rows Kitchen 20, blank 5 and Grand Total 25.
        /// </summary>
        private ObservableCollection<HatchData> calculateHatchAreasByRoomName()
        {
            var collection = new ObservableCollection<HatchData>();
            var dict = new Dictionary<string, double>();
            double grandTotal = 0;
           
            DateTime date = DateTime.Now;
            var dt = date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00");
            var doc = RhinoDoc.ActiveDoc;
            ObjectEnumeratorSettings oes = new ObjectEnumeratorSettings();
            oes.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Hatch;
            oes.ReferenceObjects = true;
            oes.HiddenObjects = true;
            oes.VisibleFilter = false;
            oes.LockedObjects = true;
            // With no layer filter set, one query returns the matching hatches from every layer.
            var hatches = doc.Objects.FindByFilter(oes);
            
            for (int j = 0; j < hatches.Length; j++)
            {
                        
                ActiveSpace space = hatches[j].Attributes.Space;
                if (space != ActiveSpace.ModelSpace)
                {
                    continue;
                }
                Rhino.Geometry.Hatch hat = (Rhino.Geometry.Hatch)hatches[j].Geometry;
                var mp = Rhino.Geometry.AreaMassProperties.Compute(hat);
                double area = mp.Area;
                var name = "";
                if (hatches[j].Name == null)
                {
                    name = "blank";
                }else{
                    name = hatches[j].Name;
                }

                // The first hatch with a given name creates the entry, and later hatches with the
                // same name add their area to it.
                if (dict.ContainsKey(name))
            {
                dict[name] += area;
            }else
            {
                dict.Add(name, area);
            }
            }
            // The rows follow the dictionary's enumeration order. They are not sorted by name or
            // by area.
            for (int j = 0; j < dict.Count; j++)
            {
                var name = dict.ElementAt(j).Key;
                var area = dict.ElementAt(j).Value;
                HatchData data = new HatchData();
                data.area = area;
                data.layerName = "";
                data.layerParent1 = "";
                data.layerParent2 = "";
                data.layerParent3 = "";
                data.roomName = name;
                data.elevationTxt = "";
                data.building = "";
                data.phase = "";
                collection.Add(data);
                grandTotal = grandTotal + area;
            }
            HatchData grandTotalData = new HatchData();
            grandTotalData.area = grandTotal;
            grandTotalData.layerName = "Grand Total";
            grandTotalData.layerParent1 = "";
            grandTotalData.layerParent2 = "";
            grandTotalData.layerParent3 = "";
            grandTotalData.roomName = "";
            grandTotalData.building = "";
            grandTotalData.phase = "";
            grandTotalData.elevationTxt = "";
            collection.Add(grandTotalData);
            return collection;
        }
        /// <summary>
        /// Groups hatch areas by the "building" user string on each object's attributes. A hatch
        /// without that key is counted under "blank", which merges it with any hatch whose value is
        /// literally "blank".
        /// </summary>
        private ObservableCollection<HatchData> calculateHatchAreasByBuilding()
        {
            var collection = new ObservableCollection<HatchData>();
            var dict = new Dictionary<string, double>();
            double grandTotal = 0;
           
            DateTime date = DateTime.Now;
            var dt = date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00");
            var doc = RhinoDoc.ActiveDoc;
            ObjectEnumeratorSettings oes = new ObjectEnumeratorSettings();
            oes.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Hatch;
            oes.ReferenceObjects = true;
            oes.HiddenObjects = true;
            oes.VisibleFilter = false;
            oes.LockedObjects = true;
            var hatches = doc.Objects.FindByFilter(oes);
            
            for (int j = 0; j < hatches.Length; j++)
            {
                        
                ActiveSpace space = hatches[j].Attributes.Space;
                if (space != ActiveSpace.ModelSpace)
                {
                    continue;
                }
                Rhino.Geometry.Hatch hat = (Rhino.Geometry.Hatch)hatches[j].Geometry;
                var mp = Rhino.Geometry.AreaMassProperties.Compute(hat);
                double area = mp.Area;
                var name = "";
                // GetUserString returns null when the key is absent, and null is the only value
                // mapped to "blank" here.
                if (hatches[j].Attributes.GetUserString("building") == null)
                {
                    name = "blank";
                }else{
                    name = hatches[j].Attributes.GetUserString("building");
                }

                if (dict.ContainsKey(name))
            {
                dict[name] += area;
            }else
            {
                dict.Add(name, area);
            }
            }
            // Each building total becomes one row with only the building column filled, and that
            // total is also added to the grand total.
            for (int j = 0; j < dict.Count; j++)
            {
                var name = dict.ElementAt(j).Key;
                var area = dict.ElementAt(j).Value;
                HatchData data = new HatchData();
                data.area = area;
                data.layerName = "";
                data.layerParent1 = "";
                data.layerParent2 = "";
                data.layerParent3 = "";
                data.roomName = "";
                data.elevationTxt = "";
                data.building = name;
                data.phase = "";
                collection.Add(data);
                grandTotal = grandTotal + area;
            }
            HatchData grandTotalData = new HatchData();
            grandTotalData.area = grandTotal;
            grandTotalData.layerName = "Grand Total";
            grandTotalData.layerParent1 = "";
            grandTotalData.layerParent2 = "";
            grandTotalData.layerParent3 = "";
            grandTotalData.roomName = "";
            grandTotalData.building = "";
            grandTotalData.phase = "";
            grandTotalData.elevationTxt = "";
            collection.Add(grandTotalData);
            return collection;
        }
        /// <summary>
        /// Groups hatch areas by the "phase" user string, mapping a missing key to "blank" in the
        /// same way as the building grouping.
        /// </summary>
        private ObservableCollection<HatchData> calculateHatchAreasByPhase()
        {
            var collection = new ObservableCollection<HatchData>();
            var dict = new Dictionary<string, double>();
            double grandTotal = 0;
           
            DateTime date = DateTime.Now;
            var dt = date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00");
            var doc = RhinoDoc.ActiveDoc;
            ObjectEnumeratorSettings oes = new ObjectEnumeratorSettings();
            oes.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Hatch;
            oes.ReferenceObjects = true;
            oes.HiddenObjects = true;
            oes.VisibleFilter = false;
            oes.LockedObjects = true;
            var hatches = doc.Objects.FindByFilter(oes);
            
            for (int j = 0; j < hatches.Length; j++)
            {
                        
                ActiveSpace space = hatches[j].Attributes.Space;
                if (space != ActiveSpace.ModelSpace)
                {
                    continue;
                }
                Rhino.Geometry.Hatch hat = (Rhino.Geometry.Hatch)hatches[j].Geometry;
                var mp = Rhino.Geometry.AreaMassProperties.Compute(hat);
                double area = mp.Area;
                var name = "";
                if (hatches[j].Attributes.GetUserString("phase") == null)
                {
                    name = "blank";
                }else{
                    name = hatches[j].Attributes.GetUserString("phase");
                }

                if (dict.ContainsKey(name))
            {
                dict[name] += area;
            }else
            {
                dict.Add(name, area);
            }
            }
            // Each phase total becomes one row with only the phase column filled.
            for (int j = 0; j < dict.Count; j++)
            {
                var name = dict.ElementAt(j).Key;
                var area = dict.ElementAt(j).Value;
                HatchData data = new HatchData();
                data.area = area;
                data.layerName = "";
                data.layerParent1 = "";
                data.layerParent2 = "";
                data.layerParent3 = "";
                data.roomName = "";
                data.elevationTxt = "";
                data.building = "";
                data.phase = name;
                collection.Add(data);
                grandTotal = grandTotal + area;
            }
            HatchData grandTotalData = new HatchData();
            grandTotalData.area = grandTotal;
            grandTotalData.layerName = "Grand Total";
            grandTotalData.layerParent1 = "";
            grandTotalData.layerParent2 = "";
            grandTotalData.layerParent3 = "";
            grandTotalData.roomName = "";
            grandTotalData.building = "";
            grandTotalData.phase = "";
            grandTotalData.elevationTxt = "";
            collection.Add(grandTotalData);
            return collection;
        }
        /// <summary>
        /// Groups hatch areas by the height of each hatch's area centroid, rounded to whole
        /// document units and used as a text key.
        /// </summary>
        private ObservableCollection<HatchData> calculateHatchAreasByElevation()
        {
            var collection = new ObservableCollection<HatchData>();
            var dict = new Dictionary<string, double>();
            double grandTotal = 0;
           
            DateTime date = DateTime.Now;
            var dt = date.Year.ToString("0000") + date.Month.ToString("00") + date.Day.ToString("00");
            var doc = RhinoDoc.ActiveDoc;
            ObjectEnumeratorSettings oes = new ObjectEnumeratorSettings();
            oes.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Hatch;
            oes.ReferenceObjects = true;
            oes.HiddenObjects = true;
            oes.VisibleFilter = false;
            oes.LockedObjects = true;
            var hatches = doc.Objects.FindByFilter(oes);
            
            for (int j = 0; j < hatches.Length; j++)
            {
                        
                ActiveSpace space = hatches[j].Attributes.Space;
                if (space != ActiveSpace.ModelSpace)
                {
                    continue;
                }
                Rhino.Geometry.Hatch hat = (Rhino.Geometry.Hatch)hatches[j].Geometry;
                var mp = Rhino.Geometry.AreaMassProperties.Compute(hat);
                double area = mp.Area;
                // The "{0:0}" format rounds Z to an integer string, so centroids at Z 2.6 and Z
                // 3.4 both fall under "3" and are summed together.
                var name = string.Format("{0:0}", mp.Centroid.Z);

                if (dict.ContainsKey(name))
            {
                dict[name] += area;
            }else
            {
                dict.Add(name, area);
            }
            }
            for (int j = 0; j < dict.Count; j++)
            {
                var name = dict.ElementAt(j).Key;
                var area = dict.ElementAt(j).Value;
                HatchData data = new HatchData();
                data.area = area;
                data.layerName = "";
                data.layerParent1 = "";
                data.layerParent2 = "";
                data.layerParent3 = "";
                data.roomName = "";
                // The elevation key is stored as text in elevationTxt, so the grid sorts and shows
                // it as a string.
                data.elevationTxt = name;
                data.building = "";
                data.phase = "";
                collection.Add(data);
                grandTotal = grandTotal + area;
            }
            HatchData grandTotalData = new HatchData();
            grandTotalData.area = grandTotal;
            grandTotalData.layerName = "Grand Total";
            grandTotalData.layerParent1 = "";
            grandTotalData.layerParent2 = "";
            grandTotalData.layerParent3 = "";
            grandTotalData.roomName = "";
            grandTotalData.building = "";
            grandTotalData.phase = "";
            grandTotalData.elevationTxt = "";
            collection.Add(grandTotalData);
            return collection;
        }
        /// <summary>
        /// Maps a column ID to its aggregation method. Both "area" and "layer" use the layer
        /// grouping, and any other ID matches no case, so the method returns null.
        /// </summary>
        private ObservableCollection<HatchData> calculateHatchAreas(string sortID)
        {
            ObservableCollection<HatchData> data = null;
            
            switch(sortID) {
                case "area": data = calculateHatchAreasByLayer();
                    break;
                case "layer": data = calculateHatchAreasByLayer();
                    break;
                case "roomName": data = calculateHatchAreasByRoomName();
                    break;
                case "building": data = calculateHatchAreasByBuilding();
                    break;
                case "phase": data = calculateHatchAreasByPhase();
                    break;
                case "elevation": data = calculateHatchAreasByElevation();
                    break;
            }
            return data;
        }
        /// <summary>
        /// Clicking a header stores the column ID in the field and then rebuilds the whole panel
        /// with it.
        /// </summary>
        private void Grid_ColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            sortID = e.Column.ID;
            generateLayout(sortID);
        }
        /// <summary>
        /// Lets the user pick an Excel file, opens it through COM interop and reads its first
        /// worksheet. It adds one row per spreadsheet row after the first, taking target area,
        /// program category and room name from columns one to three, then closes the workbook and
        /// quits Excel.
        /// </summary>
        private void ImportOnClick()
{
    string excel = "";
 // Create a dialog
    Rhino.UI.OpenFileDialog openFileDialog = new Rhino.UI.OpenFileDialog
    {
        Title = "Import Program Areas",
        Filter = "Excel Files|*.xls;*.xlsx;*.xlsm",
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
    };
    if (openFileDialog.ShowOpenDialog())
    {
        excel = openFileDialog.FileName;
    }
    // Cancelling the dialog leaves the path empty, and the method returns before any Excel
    // instance is started.
    if (excel == "") return;
    // Starts an Excel instance through COM, which must be quit and released below.
    var xlApp = new Excel.Application();
    Excel.Workbook xlWorkbook = xlApp.Workbooks.Open(excel);
    // Excel sheet indexes start at 1, so this is the first worksheet.
    Excel._Worksheet xlWorksheet = xlWorkbook.Sheets[1];
    Excel.Range xlRange = xlWorksheet.UsedRange;

    // Cells on a Range are indexed relative to the range's top-left corner, and the loop starts at
    // 2 to skip the range's first row as a header.
    for (int i = 2; i <= xlRange.Rows.Count; i++)
    {
        HatchData hatchData = new HatchData();
        // Value is dynamic, so the cell value is assigned to targetArea without any conversion
        // step.
        hatchData.targetArea = xlRange.Cells[i, 1].Value;
        hatchData.programCategory = xlRange.Cells[i, 2].Value.ToString();
        hatchData.roomName = xlRange.Cells[i, 3].Value.ToString();
        // Rows are appended to the collection currently shown, after its Grand Total row. The
        // ObservableCollection notifies the bound grid, but the next rebuild replaces the
        // collection and drops these rows.
        collection.Add(hatchData);
    }

    // https://stackoverflow.com/questions/17749903/missing-net-like-finalizers-in-c-sharp-com-interop
    //NOTE: When in release mode, this does the trick
    GC.Collect();
    // The COM wrappers are released from the innermost outward, so the range, the worksheet and
    // then the workbook go before Excel itself. The workbook is closed before its release and
    // Excel quits before its release.
    GC.WaitForPendingFinalizers();
    Marshal.ReleaseComObject(xlRange);
    Marshal.ReleaseComObject(xlWorksheet);
    xlWorkbook.Close();
    Marshal.ReleaseComObject(xlWorkbook);
    xlApp.Quit();
    Marshal.ReleaseComObject(xlApp);

    if (excel == "") return;
        string excelType = excel.Substring(excel.Length - 3, 3);
}
        /// <summary>
        /// Recomputes with the current sortID, so changes made to the document since the last build
        /// appear.
        /// </summary>
        protected void OnUpdateButton()
        {
            generateLayout(sortID);
        }

        protected void OnCopyButton()
        {
            copyClipboard();
        }
        /// <summary>
        /// Writes the current collection to the clipboard as tab-separated text with the same nine
        /// headers as the grid, one line per row including Grand Total. That format pastes into
        /// spreadsheet cells.
        /// </summary>
        public void copyClipboard()
        {
            string unitStr = RhinoDoc.ActiveDoc.GetUnitSystemName(true, true, true, true);

            // This is the Eto Clipboard, and setting its Text at the end puts the string on the
            // system clipboard.
            var clipboard = new Clipboard();
            string clipboardText = "";
            clipboardText = clipboardText + "Area ("+unitStr+")" + "\t";
            clipboardText = clipboardText + "Layer Name" + "\t";
            clipboardText = clipboardText + "Layer Parent 1" + "\t";
            clipboardText = clipboardText + "Layer Parent 2" + "\t";
            clipboardText = clipboardText + "Layer Parent 3" + "\t";
            clipboardText = clipboardText + "Room Name" + "\t";
            clipboardText = clipboardText + "Building" + "\t";
            clipboardText = clipboardText + "Phase" + "\t";
            clipboardText = clipboardText + "Elevation" + "\t";
            // Every header and field is followed by a tab, so each line ends with a trailing tab
            // before the newline.
            clipboardText = clipboardText + Environment.NewLine;
            for (int i = 0; i < collection.Count; i++)
            {
                // The area uses the default ToString rather than the grid's "N0" format, so full
                // precision is kept in the current culture's format. An area of 1234.5678 pastes
                // as "1234.5678" while the grid shows "1,235". A NaN area leaves the cell empty.
                if (!Double.IsNaN(collection[i].area))
                {
                    clipboardText = clipboardText + collection[i].area.ToString();
                }
                clipboardText = clipboardText + "\t" ;
                // A null field leaves an empty cell, but the tab after it is still written, so the
                // later columns stay aligned.
                if (collection[i].layerName != null)
                {
                    clipboardText = clipboardText + collection[i].layerName.ToString();
                }
                clipboardText = clipboardText + "\t" ;
                if (collection[i].layerParent1 != null)
                {
                    clipboardText = clipboardText + collection[i].layerParent1.ToString();
                }
                clipboardText = clipboardText + "\t" ;
                if (collection[i].layerParent2 != null)
                {
                    clipboardText = clipboardText + collection[i].layerParent2.ToString();
                }
                clipboardText = clipboardText + "\t" ;
                if (collection[i].layerParent3 != null)
                {
                    clipboardText = clipboardText + collection[i].layerParent3.ToString();
                }
                clipboardText = clipboardText + "\t" ;
                if (collection[i].roomName != null)
                {
                    clipboardText = clipboardText + collection[i].roomName.ToString();
                }
                clipboardText = clipboardText + "\t";
                if (collection[i].building != null)
                {
                    clipboardText = clipboardText + collection[i].building.ToString();
                }
                clipboardText = clipboardText + "\t";
                if (collection[i].phase != null)
                {
                    clipboardText = clipboardText + collection[i].phase.ToString();
                }
                clipboardText = clipboardText + "\t";
                if (collection[i].elevationTxt != null)
                {
                    clipboardText = clipboardText + collection[i].elevationTxt.ToString();
                }
                clipboardText = clipboardText + "\t" ;
                clipboardText = clipboardText + Environment.NewLine;
            }
            clipboard.Text = clipboardText;
        }


        /// <summary />This is how Rhino knows what to do when a document is switched or closed
        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason){}
        /// <summary>
        /// These IPanel callbacks do nothing, so showing, hiding or closing the panel does not
        /// refresh it. Its contents change only through Update or a column header click.
        /// </summary>
        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason){}
        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument){}
    }
}
