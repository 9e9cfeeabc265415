// Stand-in of RhinoCommon for Corgi: the application (RhinoApp, settings, math helpers),
// commands and plug-ins.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Rhino.Commands;

namespace Rhino
{
  public static partial class RhinoApp
  {
    /// <summary>
    /// These overloads print to the console, unlike Rhino, where RhinoApp.WriteLine and Write print
    /// to the command-line history.
    /// </summary>
    public static void WriteLine() => Console.WriteLine();
    public static void WriteLine(string message) => Console.WriteLine(message);
    public static void WriteLine(string format, object arg0) => Console.WriteLine(format, arg0);
    public static void WriteLine(string format, object arg0, object arg1) => Console.WriteLine(format, arg0, arg1);
    public static void WriteLine(string format, object arg0, object arg1, object arg2) => Console.WriteLine(format, arg0, arg1, arg2);
    public static void WriteLine(string format, params object[] args) => Console.WriteLine(format, args);
    public static void Write(string message) => Console.Write(message);
    public static void Write(string format, object arg0) => Console.Write(format, arg0);
    /// <summary>Feeds the script's words to the command line: commands and their answers.</summary>
    public static bool RunScript(string script, bool echo) => CommandLine.RunScript(script);
    /// <summary>
    /// Both RunScript overloads ignore echo, and this one also ignores mruDisplayString; in Rhino,
    /// echo decides whether the script's commands show on the command line.
    /// </summary>
    public static bool RunScript(string script, string mruDisplayString, bool echo) => CommandLine.RunScript(script);
    /// <summary>
    /// Does nothing in this stub, unlike Rhino, where Wait lets pending window messages be
    /// processed.
    /// </summary>
    public static void Wait() { }
    public static void Exit() => CommandLine.ExitRequested = true;
    /// <summary>
    /// Always zero here, unlike Rhino, which returns the handle of its main window.
    /// </summary>
    public static IntPtr MainWindowHandle() => IntPtr.Zero;
    /// <summary>
    /// A fixed value here; Rhino reports the version of the running executable.
    /// </summary>
    public static Version ExeVersion => new Version(7, 0);
    public static string Name => "Rhinoceros (stand-in)";
  }

  public static partial class ApplicationSettings
  {
    public static partial class AppearanceSettings
    {
      public static Color ViewportBackgroundColor { get; set; } = Color.FromArgb(160, 160, 160);
    }
  }

  public static partial class RhinoMath
  {
    public const double UnsetValue = -1.23432101234321E+308;
    public const double ZeroTolerance = 2.3283064365386963e-10;
    public const double SqrtEpsilon = 1.490116119385000000e-8;
    public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
    public static double Clamp(double v, double min, double max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    static readonly Dictionary<UnitSystem, double> Meters = new Dictionary<UnitSystem, double>
    {
      { UnitSystem.None, 1 }, { UnitSystem.Angstroms, 1e-10 }, { UnitSystem.Nanometers, 1e-9 }, { UnitSystem.Microns, 1e-6 },
      { UnitSystem.Millimeters, 1e-3 }, { UnitSystem.Centimeters, 1e-2 }, { UnitSystem.Decimeters, 1e-1 }, { UnitSystem.Meters, 1 },
      { UnitSystem.Dekameters, 10 }, { UnitSystem.Hectometers, 100 }, { UnitSystem.Kilometers, 1000 }, { UnitSystem.Microinches, 2.54e-8 },
      { UnitSystem.Mils, 2.54e-5 }, { UnitSystem.Inches, 0.0254 }, { UnitSystem.Feet, 0.3048 }, { UnitSystem.Yards, 0.9144 },
      { UnitSystem.Miles, 1609.344 }, { UnitSystem.Megameters, 1e6 }, { UnitSystem.Gigameters, 1e9 }
    };
    /// <summary>The factor that turns a length in 'from' units into 'to' units.</summary>
    public static double UnitScale(UnitSystem from, UnitSystem to) => Meters[from] / Meters[to];
  }

  public partial class PersistentSettings
  {
    readonly Dictionary<string, object> values = new Dictionary<string, object>();
    T Get<T>(string key, T fallback) => values.TryGetValue(key, out var v) && v is T t ? t : fallback;
    bool TryGet<T>(string key, out T value) { value = Get(key, default(T)); return values.TryGetValue(key, out var v) && v is T; }
    public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    public string GetString(string key) => Get<string>(key, null) ?? throw new KeyNotFoundException(key);
    public void SetString(string key, string value) => values[key] = value;
    public bool TryGetString(string key, out string value) => TryGet(key, out value);
    public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
    public double GetDouble(string key) => TryGet(key, out double d) ? d : throw new KeyNotFoundException(key);
    public void SetDouble(string key, double value) => values[key] = value;
    public bool TryGetDouble(string key, out double value) => TryGet(key, out value);
    public int GetInteger(string key, int defaultValue) => Get(key, defaultValue);
    public int GetInteger(string key) => TryGet(key, out int d) ? d : throw new KeyNotFoundException(key);
    public void SetInteger(string key, int value) => values[key] = value;
    public bool TryGetInteger(string key, out int value) => TryGet(key, out value);
    public bool GetBool(string key, bool defaultValue) => Get(key, defaultValue);
    public bool GetBool(string key) => TryGet(key, out bool d) ? d : throw new KeyNotFoundException(key);
    public void SetBool(string key, bool value) => values[key] = value;
    public bool TryGetBool(string key, out bool value) => TryGet(key, out value);
  }
}

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0FFFFFFF }
  public enum RunMode { Interactive = 0, Scripted = 1 }
  [Flags] public enum Style { None = 0, Hidden = 1, Scripted = 2, DoNotRepeat = 4, Transparent = 8, ScriptRunner = 16, NotUndoable = 32 }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CommandStyleAttribute : Attribute
  {
    public CommandStyleAttribute(Style styles) { Styles = styles; }
    public Style Styles { get; }
  }

  public abstract partial class Command
  {
    protected Command() { }
    public abstract string EnglishName { get; }
    public virtual string LocalName => EnglishName;
    public virtual Guid Id => GetType().GUID;
    /// <summary>Settings kept for the session.</summary>
    public PersistentSettings Settings { get; } = new PersistentSettings();
    public PlugIns.PlugIn PlugIn => PlugIns.PlugIn.Loaded;
    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    internal virtual Result Execute(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    public static bool InScriptRunnerCommand() => CommandLine.ScriptDepth > 0;
    public static bool InCommand() => CommandLine.CommandDepth > 0;
    public override string ToString() => EnglishName;
  }

  /// <summary>A selection command: after RunCommand, selects every object that SelFilter accepts.</summary>
  public abstract partial class SelCommand : Command
  {
    protected abstract bool SelFilter(DocObjects.RhinoObject rhObj);
    protected virtual bool ReferenceObjectSelect => true;
    internal override Result Execute(RhinoDoc doc, RunMode mode)
    {
      var r = RunCommand(doc, mode);
      if (r != Result.Success) return r;
      int n = 0;
      foreach (var o in doc.Objects)
        if (o.IsSelectable() && (ReferenceObjectSelect || !o.IsReference) && SelFilter(o)) { o.Select(true); n++; }
      RhinoApp.WriteLine(n == 1 ? "1 object added to selection." : n + " objects added to selection.");
      return Result.Success;
    }
  }
}

namespace Rhino.PlugIns
{
  public enum PlugInLoadTime { Disabled = 0, AtStartup = 1, WhenNeeded = 2, WhenNeededIgnoreDockingBars = 6, WhenNeededOrOptionsDialog = 10, WhenNeededOrTabbedDockBar = 18 }
  public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

  public abstract partial class PlugIn
  {
    internal static PlugIn Loaded;
    public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
    protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
    protected virtual void OnShutdown() { }
    protected virtual bool ShouldCallWriteDocument(FileIO.FileWriteOptions options) => false;
    internal LoadReturnCode Load(out string errorMessage)
    {
      errorMessage = "";
      return OnLoad(ref errorMessage);
    }
    public string Name => GetType().Assembly.GetName().Name;
    public Guid Id => GetType().GUID;
    public PersistentSettings Settings { get; } = new PersistentSettings();
  }
}
