// Stand-in of the Rhino command line for Corgi: loads the plug-in, runs commands by name, and
// feeds prompts the lines a person types (or the words of a script). See ../shared/DESIGN.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino
{
  /// <summary>On a static method Result (RhinoDoc, RunMode): a Rhino command in its plain form.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  internal sealed class BuiltInCommandAttribute : Attribute
  {
    public BuiltInCommandAttribute(string name) { Name = name; }
    public string Name { get; }
  }

  public static partial class CommandLine
  {
    static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
    static Dictionary<string, MethodInfo> builtIns;
    static readonly LinkedList<string> pending = new LinkedList<string>();
    static readonly string EndOfScript = new string('\0', 1);
    static readonly HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    static TextReader input = TextReader.Null;
    internal static int ScriptDepth, CommandDepth;
    internal static bool ExitRequested;
    /// <summary>Objects picked by a prompt: unselected when the command ends, unless the command selected them.</summary>
    internal static readonly HashSet<DocObjects.RhinoObject> PostSelected = new HashSet<DocObjects.RhinoObject>();

    public static PlugIn PlugIn => PlugIn.Loaded;
    public static LoadReturnCode PlugInLoadResult { get; private set; }
    public static IReadOnlyDictionary<string, Command> Commands => commands;
    /// <summary>Where prompts read their answers.</summary>
    public static TextReader Input { get => input; set { input = value ?? TextReader.Null; pending.Clear(); ExitRequested = false; } }

    /// <summary>Loads the plug-in as Rhino does: creates its PlugIn, calls OnLoad, creates every command.</summary>
    public static LoadReturnCode LoadPlugIn(string path)
    {
      var asm = Assembly.LoadFrom(path);
      if (!loaded.Add(asm.FullName)) return PlugInLoadResult;
      var plugInType = asm.GetTypes().FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract);
      if (plugInType != null)
      {
        var plugIn = (PlugIn)Activator.CreateInstance(plugInType);
        PlugIn.Loaded = plugIn;
        PlugInLoadResult = plugIn.Load(out string message);
        Console.WriteLine(PlugInLoadResult == LoadReturnCode.Success ? $"{plugIn.Name} plug-in loaded." : $"{plugIn.Name} failed to load: {message}");
        if (PlugInLoadResult != LoadReturnCode.Success) return PlugInLoadResult;
      }
      foreach (var t in asm.GetTypes().Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
      {
        var c = (Command)Activator.CreateInstance(t);
        commands[c.EnglishName] = c;
      }
      return PlugInLoadResult;
    }

    /// <summary>Reads commands from the input until it ends or Exit is run.</summary>
    public static void Run(RhinoDoc doc, TextReader reader)
    {
      Input = reader;
      RhinoDoc.ActiveDoc = doc;
      while (!ExitRequested)
      {
        Console.Write("Command: ");
        var line = ReadRaw();
        if (line == null) break;
        Console.WriteLine(line);
        if (line.Trim().Length > 0) RunCommand(line.Trim());
      }
    }

    /// <summary>Runs one command by name (leading _ ! ignored; a leading - runs it scripted).</summary>
    public static Result RunCommand(string name)
    {
      // The ! and ' prefixes are only stripped here; in Rhino, ! cancels any running command first
      // and ' runs the command transparently.
      var bare = name.TrimStart('_', '!', '\'');
      var mode = bare.StartsWith("-") ? RunMode.Scripted : RunMode.Interactive;
      bare = bare.TrimStart('-', '_');
      var doc = RhinoDoc.ActiveDoc;
      if (FindBuiltIn(bare) is MethodInfo builtIn) return Command.LastCommandResult = (Result)builtIn.Invoke(null, new object[] { doc, mode });
      if (!commands.TryGetValue(bare, out var command))
      {
        Console.WriteLine($"Unknown command: {name}");
        return Result.UnknownCommand;
      }
      uint undo = doc.BeginUndoRecord(command.EnglishName);
      CommandDepth++;
      try
      {
        var result = Command.LastCommandResult = command.Execute(doc, mode);
        if (result == Result.Cancel) Console.WriteLine("Command canceled.");
        else if (result == Result.Failure) Console.WriteLine($"{command.EnglishName} failed.");
        return result;
      }
      catch (Exception e)
      {
        while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
        Console.WriteLine($"{command.EnglishName}: {e.GetType().Name}: {e.Message}");
        return Result.Failure;
      }
      finally
      {
        if (--CommandDepth == 0) DocObjects.RhinoObject.DropEdits();
        doc.EndUndoRecord(undo);
        foreach (var o in PostSelected) o.Selected = false;
        PostSelected.Clear();
      }
    }

    static MethodInfo FindBuiltIn(string name)
    {
      if (builtIns == null)
      {
        builtIns = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var t in typeof(CommandLine).Assembly.GetTypes())
          foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            if (m.GetCustomAttribute<BuiltInCommandAttribute>() is BuiltInCommandAttribute a) builtIns[a.Name] = m;
      }
      return builtIns.TryGetValue(name, out var found) ? found : null;
    }

    /// <summary>Runs a script: its words are read before the typed lines, as commands and answers.</summary>
    internal static bool RunScript(string script)
    {
      var words = Words(script);
      var node = pending.First;
      foreach (var w in words)
        if (node == null) pending.AddLast(w); else pending.AddBefore(node, w);
      var end = node == null ? pending.AddLast(EndOfScript) : pending.AddBefore(node, EndOfScript);
      ScriptDepth++;
      try
      {
        bool ok = true;
        while (end.List != null && end.Previous != null && !ExitRequested)
        {
          var word = pending.First.Value;
          pending.RemoveFirst();
          if (word == EndOfScript) continue;
          if (word.Length > 0) ok &= RunCommand(word) == Result.Success;
        }
        if (end.List != null) pending.Remove(end);
        return ok;
      }
      finally { ScriptDepth--; }
    }

    /// <summary>Splits a script into words: spaces separate them, double quotes keep one together.</summary>
    static List<string> Words(string script)
    {
      var words = new List<string>();
      var sb = new StringBuilder();
      bool quoted = false, any = false;
      foreach (char c in script)
      {
        if (c == '"') { quoted = !quoted; any = true; continue; }
        if (!quoted && (c == ' ' || c == '\n' || c == '\r' || c == '\t'))
        {
          if (any) words.Add(Enter(sb.ToString()));
          sb.Clear(); any = false;
          continue;
        }
        sb.Append(c); any = true;
      }
      if (any) words.Add(Enter(sb.ToString()));
      return words;
    }
    static string Enter(string word) =>
      new[] { "_Enter", "Enter", "_EnterEnd", "EnterEnd", "_EnterEnd", "_Enter_" }.Contains(word) ? "" : word;

    static string ReadRaw()
    {
      while (pending.Count > 0)
      {
        var w = pending.First.Value;
        if (w == EndOfScript) break;
        pending.RemoveFirst();
        return w;
      }
      return input.ReadLine();
    }

    /// <summary>Shows the prompt and reads the answer; null when the input has ended or says Cancel.</summary>
    public static string ReadLine(string prompt)
    {
      Console.Write((prompt ?? "") + ": ");
      var line = ExitRequested ? null : ReadRaw();
      Console.WriteLine(line ?? "(end of input)");
      if (line == null || line.Trim().Equals("Cancel", StringComparison.OrdinalIgnoreCase) || line.Trim() == "_Cancel") return null;
      return line.Trim();
    }

    [BuiltInCommand("Exit")]
    static Result Exit(RhinoDoc doc, RunMode mode) { ExitRequested = true; return Result.Success; }

    [BuiltInCommand("Save")]
    static Result Save(RhinoDoc doc, RunMode mode)
    {
      if (doc.Path == null) return SaveAs(doc, mode);
      doc.Save();
      Console.WriteLine("Saved " + doc.Path);
      return Result.Success;
    }

    [BuiltInCommand("SaveAs")]
    static Result SaveAs(RhinoDoc doc, RunMode mode)
    {
      // This prompt always reads a typed name, even in interactive mode, where Rhino's SaveAs
      // shows a file dialog.
      var path = ReadLine("File name to save");
      if (string.IsNullOrEmpty(path)) return Result.Cancel;
      doc.SaveAs(path);
      Console.WriteLine("Saved " + doc.Path);
      return Result.Success;
    }

    [BuiltInCommand("WebBrowser")]
    static Result WebBrowser(RhinoDoc doc, RunMode mode)
    {
      var option = ReadLine("WebBrowser option (Navigate)");
      if (option == null || !option.TrimStart('_').Equals("Navigate", StringComparison.OrdinalIgnoreCase)) return Result.Cancel;
      var url = ReadLine("Address");
      if (url == null) return Result.Cancel;
      // Only prints the address; Rhino's WebBrowser command opens the page in a browser.
      Console.WriteLine("Web browser would open: " + url);
      return Result.Success;
    }
  }
}
