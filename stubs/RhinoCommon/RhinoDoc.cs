// Stand-in of RhinoCommon for Corgi: the document (RhinoDoc), its files and undo records.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
  public enum UnitSystem
  {
    None = 0, Angstroms = 12, Nanometers = 13, Microns = 1, Millimeters = 2, Centimeters = 3, Decimeters = 14, Meters = 4,
    Dekameters = 15, Hectometers = 16, Kilometers = 5, Megameters = 17, Gigameters = 18, Microinches = 6, Mils = 7, Inches = 8, Feet = 9, Yards = 19, Miles = 10,
    CustomUnits = 11, Unset = 255
  }

  public partial class RhinoDoc
  {
    static readonly List<RhinoDoc> open = new List<RhinoDoc>();
    static uint serials;
    public static RhinoDoc ActiveDoc { get; internal set; }

    RhinoDoc()
    {
      Objects = new ObjectTable(this);
      Layers = new LayerTable(this);
      Groups = new GroupTable(this);
      InstanceDefinitions = new InstanceDefinitionTable(this);
      Views = new ViewTable(this);
      Strings = new StringTable();
      RuntimeSerialNumber = ++serials;
    }

    public uint RuntimeSerialNumber { get; }
    public ObjectTable Objects { get; }
    public LayerTable Layers { get; }
    public GroupTable Groups { get; }
    public InstanceDefinitionTable InstanceDefinitions { get; }
    public ViewTable Views { get; }
    public StringTable Strings { get; }
    public string Path { get; internal set; }
    public string Name => Path == null ? null : System.IO.Path.GetFileName(Path);
    public string Notes { get; set; } = "";
    public bool Modified { get; set; }
    public bool IsHeadless { get; internal set; }
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180;
    public double ModelAngleToleranceDegrees { get => ModelAngleToleranceRadians * 180 / Math.PI; set => ModelAngleToleranceRadians = value * Math.PI / 180; }
    public double ModelRelativeTolerance { get; set; } = 0;
    public double PageAbsoluteTolerance { get; set; } = 0.01;
    public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;

    /// <summary>A new document with one layer, "Default", current.</summary>
    public static RhinoDoc Create(string modelTemplateFileName)
    {
      // The template file name is ignored here: the new document always starts empty with one
      // "Default" layer, whereas Rhino builds a new document from the given template.
      var doc = new RhinoDoc();
      doc.Layers.Add(new Layer { Name = "Default" });
      open.Add(doc);
      if (ActiveDoc == null) ActiveDoc = doc;
      return doc;
    }
    public static RhinoDoc CreateHeadless(string modelTemplateFileName)
    {
      var doc = new RhinoDoc { IsHeadless = true };
      doc.Layers.Add(new Layer { Name = "Default" });
      headlessSeen.Add(doc);
      return doc;
    }
    /// <summary>Opens a stand-in document and makes it the active one.</summary>
    public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
    {
      var already = open.FirstOrDefault(d => d.Path == System.IO.Path.GetFullPath(filePath));
      if (wasAlreadyOpen = already != null) return ActiveDoc = already;
      var doc = new RhinoDoc { Path = System.IO.Path.GetFullPath(filePath) };
      if (File.Exists(filePath)) TextForm.Read(doc, File.ReadAllLines(filePath));
      else doc.Layers.Add(new Layer { Name = "Default" });
      open.Add(doc);
      ActiveDoc = doc;
      return doc;
    }
    public static RhinoDoc OpenHeadless(string filePath)
    {
      if (!File.Exists(filePath)) return null;
      var doc = new RhinoDoc { Path = System.IO.Path.GetFullPath(filePath), IsHeadless = true };
      headlessSeen.Add(doc);
      TextForm.Read(doc, File.ReadAllLines(filePath));
      return doc;
    }
    public static RhinoDoc FromRuntimeSerialNumber(uint serial) => open.FirstOrDefault(d => d.RuntimeSerialNumber == serial);
    public static IEnumerable<RhinoDoc> OpenDocuments() => open.ToArray();
    /// <summary>Closes the document; as in Rhino, its named view table reads nothing afterwards.</summary>
    public void Dispose() { open.Remove(this); headlessSeen.Remove(this); namedViews?.All.Clear(); }

    /// <summary>Writes the document in the stand-in's text form; false when the file can't be written, as in Rhino.</summary>
    public bool WriteFile(string path, FileIO.FileWriteOptions options)
    {
      var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
      // Writes the text form as well; of the write options only WriteSelectedObjectsOnly and
      // UpdateDocumentPath are used, while Rhino also applies the others, such as FileVersion and
      // IncludeRenderMeshes.
      try { Directory.CreateDirectory(dir); File.WriteAllLines(path, TextForm.Write(this, options?.WriteSelectedObjectsOnly == true)); }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
      if (options == null || options.UpdateDocumentPath) { Path = System.IO.Path.GetFullPath(path); Modified = false; }
      return true;
    }
    public bool Write3dmFile(string path, FileIO.FileWriteOptions options) => WriteFile(path, options ?? new FileIO.FileWriteOptions { UpdateDocumentPath = false });
    public bool SaveAs(string path) => WriteFile(path, new FileIO.FileWriteOptions { UpdateDocumentPath = true });
    public bool Save() => Path != null && SaveAs(Path);
    /// <summary>Reads another stand-in document's objects and layers into this one.</summary>
    public bool Import(string path)
    {
      if (!File.Exists(path)) return false;
      Objects.UnselectAll();
      int before = Objects.All.Count;
      TextForm.Read(this, File.ReadAllLines(path), true);
      foreach (var o in Objects.All.Skip(before)) o.Selected = true;
      return true;
    }
    public bool ExportSelected(string path) => WriteFile(path, new FileIO.FileWriteOptions { WriteSelectedObjectsOnly = true, UpdateDocumentPath = false });

    internal static InstanceDefinition FindInstanceDefinition(Guid id)
    {
      foreach (var d in open.Concat(headlessSeen))
      {
        var idef = d.InstanceDefinitions.All.FirstOrDefault(i => i.Id == id);
        if (idef != null) return idef;
      }
      return null;
    }
    /// <summary>Headless documents, whose block definitions their instances look up too.</summary>
    internal static readonly List<RhinoDoc> headlessSeen = new List<RhinoDoc>();

    // Undo records: each is a list of actions that put things back.
    readonly Stack<List<Action>> undo = new Stack<List<Action>>();
    List<Action> currentUndo;
    public uint BeginUndoRecord(string description) { currentUndo = new List<Action>(); undo.Push(currentUndo); return (uint)undo.Count; }
    public bool EndUndoRecord(uint undoRecordSerialNumber) { currentUndo = null; return true; }
    /// <summary>
    /// This property is only stored: AddUndo records actions whether it is true or false, whereas
    /// Rhino records no undo while recording is disabled.
    /// </summary>
    public bool UndoRecordingEnabled { get; set; } = true;
    internal void AddUndo(Action a) { Modified = true; currentUndo?.Insert(0, a); }
    public bool Undo()
    {
      if (undo.Count == 0) return false;
      foreach (var a in undo.Pop()) a();
      return true;
    }
  }

  public partial class StringTable
  {
    internal readonly NameValueCollection Values = new NameValueCollection();
    public int Count => Values.Count;
    public string GetValue(string key) => Values[key];
    public string GetValue(string section, string entry) => Values[section + "\\" + entry];
    public string SetString(string key, string value) { var old = Values[key]; Values[key] = value; return old; }
    public string SetString(string section, string entry, string value) => SetString(section + "\\" + entry, value);
    public string GetKey(int i) => Values.GetKey(i);
    public string GetValue(int i) => Values[i];
    public void Delete(string key) => Values.Remove(key);
  }
}

namespace Rhino.FileIO
{
  public partial class FileWriteOptions
  {
    public bool WriteSelectedObjectsOnly { get; set; }
    public bool UpdateDocumentPath { get; set; }
    public bool IncludeRenderMeshes { get; set; } = true;
    public bool IncludePreviewImage { get; set; } = true;
    public bool SuppressAllInput { get; set; }
    public bool SuppressDialogBoxes { get; set; }
    public int FileVersion { get; set; } = 7;
    public bool WriteGeometryOnly { get; set; }
    public bool WriteUserData { get; set; } = true;
  }
  public partial class FileReadOptions
  {
    public bool ImportMode { get; set; }
    public bool OpenMode { get; set; }
  }
}
