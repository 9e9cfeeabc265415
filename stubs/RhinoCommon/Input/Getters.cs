// Stand-in of RhinoCommon for Corgi: prompts for objects, points, numbers, strings and options,
// answered on the stand-in command line (see CommandLine and ../shared/DESIGN.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
  public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Color = 5, Undo = 6, Miss = 7, Point = 8, Point2d = 9, Line2d = 10, Rectangle2d = 11, Object = 12, String = 13, CustomMessage = 14, Timeout = 15, Circle = 16, Plane = 17, Cylinder = 18, Sphere = 19, Angle = 20, Distance = 21, Direction = 22, Frame = 23 }

  public static partial class RhinoGet
  {
    public static Result GetPoint(string prompt, bool acceptNothing, out Point3d point)
    {
      var gp = new GetPoint();
      gp.SetCommandPrompt(prompt);
      gp.AcceptNothing(acceptNothing);
      var r = gp.Get();
      point = r == GetResult.Point ? gp.Point() : Point3d.Unset;
      return r == GetResult.Point ? Result.Success : r == GetResult.Nothing ? Result.Nothing : Result.Cancel;
    }
    public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
    {
      var go = new GetObject { GeometryFilter = filter };
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      go.Get();
      rhObject = go.CommandResult() == Result.Success ? go.Object(0) : null;
      return go.CommandResult();
    }
    public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
    {
      var go = new GetObject { GeometryFilter = filter };
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      go.GetMultiple(1, 0);
      rhObjects = go.CommandResult() == Result.Success ? go.Objects() : null;
      return go.CommandResult();
    }
    public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber) => GetNumber(prompt, acceptNothing, ref outputNumber, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber, double lowerLimit, double upperLimit)
    {
      var gn = new GetNumber();
      gn.SetCommandPrompt(prompt);
      gn.SetDefaultNumber(outputNumber);
      gn.AcceptNothing(acceptNothing);
      if (lowerLimit != RhinoMath.UnsetValue) gn.SetLowerLimit(lowerLimit, false);
      if (upperLimit != RhinoMath.UnsetValue) gn.SetUpperLimit(upperLimit, false);
      var r = gn.Get();
      if (r == GetResult.Number) outputNumber = gn.Number();
      return gn.CommandResult();
    }
    public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
    {
      var gs = new GetString();
      gs.SetCommandPrompt(prompt);
      if (outputString != null) gs.SetDefaultString(outputString);
      gs.AcceptNothing(acceptNothing);
      var r = gs.Get();
      if (r == GetResult.String) outputString = gs.StringResult();
      return gs.CommandResult();
    }
    public static Result GetBool(string prompt, bool acceptNothing, string offPrompt, string onPrompt, ref bool boolValue)
    {
      var gs = new GetString();
      gs.SetCommandPrompt($"{prompt} ({offPrompt}/{onPrompt})");
      gs.SetDefaultString(boolValue ? onPrompt : offPrompt);
      gs.AcceptNothing(true);
      var r = gs.Get();
      if (r == GetResult.Cancel) return Result.Cancel;
      var s = gs.StringResult();
      if (s.Equals(onPrompt, StringComparison.OrdinalIgnoreCase) || s.Equals("Yes", StringComparison.OrdinalIgnoreCase)) boolValue = true;
      else if (s.Equals(offPrompt, StringComparison.OrdinalIgnoreCase) || s.Equals("No", StringComparison.OrdinalIgnoreCase)) boolValue = false;
      return Result.Success;
    }
  }
}

namespace Rhino.Input.Custom
{
  public partial class OptionToggle
  {
    public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
    public bool CurrentValue { get; set; }
    internal string OffValue, OnValue;
  }
  public partial class OptionDouble
  {
    public OptionDouble(double initialValue) { CurrentValue = initialValue; }
    public OptionDouble(double initialValue, double lowerLimit, double upperLimit) : this(initialValue) { Min = lowerLimit; Max = upperLimit; }
    public OptionDouble(double initialValue, bool setLowerLimit, double limit) : this(initialValue) { if (setLowerLimit) Min = limit; }
    public double CurrentValue { get; set; }
    internal double Min = double.MinValue, Max = double.MaxValue;
  }
  public partial class OptionInteger
  {
    public OptionInteger(int initialValue) { CurrentValue = initialValue; }
    public OptionInteger(int initialValue, int lowerLimit, int upperLimit) : this(initialValue) { Min = lowerLimit; Max = upperLimit; }
    public OptionInteger(int initialValue, bool setLowerLimit, int limit) : this(initialValue) { if (setLowerLimit) Min = limit; }
    public int CurrentValue { get; set; }
    internal int Min = int.MinValue, Max = int.MaxValue;
  }

  public partial class CommandLineOption
  {
    public int Index { get; internal set; }
    public string EnglishName { get; internal set; }
    /// <summary>
    /// Always the English name here, with no localized name as Rhino gives.
    /// </summary>
    public string LocalName => EnglishName;
    public int CurrentListOptionIndex { get; internal set; } = -1;
    internal string[] ListValues;
    internal OptionToggle Toggle;
    internal OptionDouble Double;
    internal OptionInteger Integer;
  }

  /// <summary>What all prompts share: the prompt, options, and reading an answer.</summary>
  public abstract partial class GetBaseClass
  {
    readonly List<CommandLineOption> options = new List<CommandLineOption>();
    string prompt = "";
    bool acceptNothing, acceptNumber, acceptString;
    CommandLineOption chosen;
    protected GetResult result = GetResult.NoResult;
    protected double number = RhinoMath.UnsetValue;
    protected string text;
    protected Point3d point = Point3d.Unset;

    public void SetCommandPrompt(string prompt) { this.prompt = prompt; }
    public void SetCommandPromptDefault(string defaultValue) { PromptDefault = defaultValue; }
    internal string PromptDefault;
    public void AcceptNothing(bool enable) { acceptNothing = enable; }
    /// <summary>
    /// The acceptZero argument is ignored here, so a typed 0 is taken even where Rhino would refuse
    /// it.
    /// </summary>
    public void AcceptNumber(bool enable, bool acceptZero) { acceptNumber = enable; }
    public void AcceptString(bool enable) { acceptString = enable; }
    public void AcceptEnterWhenDone(bool enable) { acceptNothing = enable; }
    /// <summary>
    /// Does nothing here, so Undo is never a result, unlike Rhino when undo is accepted.
    /// </summary>
    public void AcceptUndo(bool enable) { }
    public void EnableTransparentCommands(bool enable) { }
    public void ClearCommandOptions() { options.Clear(); }
    /// <summary>
    /// Empty in this stub, whereas Rhino's Dispose releases the native object behind the get.
    /// </summary>
    public void Dispose() { }

    int Add(CommandLineOption o) { o.Index = options.Count + 1; options.Add(o); return o.Index; }
    public int AddOption(string englishName) => Add(new CommandLineOption { EnglishName = englishName });
    /// <summary>
    /// The value is dropped here, so the prompt lists only the name, while Rhino shows it as
    /// Name=Value.
    /// </summary>
    public int AddOption(string englishName, string englishValue) => Add(new CommandLineOption { EnglishName = englishName });
    public int AddOption(string englishName, string englishValue, bool hiddenIfNotCurrent) => AddOption(englishName, englishValue);
    public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
      Add(new CommandLineOption { EnglishName = englishOptionName, ListValues = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex });
    public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => Add(new CommandLineOption { EnglishName = englishName, Toggle = toggleValue });
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => Add(new CommandLineOption { EnglishName = englishName, Double = numberValue });
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) => AddOptionDouble(englishName, ref numberValue);
    public int AddOptionInteger(string englishName, ref OptionInteger intValue) => Add(new CommandLineOption { EnglishName = englishName, Integer = intValue });
    public int AddOptionInteger(string englishName, ref OptionInteger intValue, string prompt) => AddOptionInteger(englishName, ref intValue);

    public CommandLineOption Option() => chosen;
    public int OptionIndex() => chosen?.Index ?? -1;
    public GetResult Result() => result;
    public double Number() => number;
    public string StringResult() => text ?? "";
    public Point3d Point() => point;
    public Result CommandResult()
    {
      switch (result)
      {
        case GetResult.Cancel: case GetResult.NoResult: return Commands.Result.Cancel;
        case GetResult.Nothing: return Commands.Result.Nothing;
        default: return Commands.Result.Success;
      }
    }

    string OptionsText()
    {
      if (options.Count == 0) return "";
      return " (" + string.Join(" ", options.Select(o => o.EnglishName.Replace(" ", "") +
        (o.Toggle != null ? "=" + (o.Toggle.CurrentValue ? o.Toggle.OnValue : o.Toggle.OffValue)
        : o.Double != null ? "=" + o.Double.CurrentValue.ToString(CultureInfo.InvariantCulture)
        : o.Integer != null ? "=" + o.Integer.CurrentValue
        : o.ListValues != null && o.CurrentListOptionIndex >= 0 && o.CurrentListOptionIndex < o.ListValues.Length ? "=" + o.ListValues[o.CurrentListOptionIndex] : ""))) + ")";
    }

    /// <summary>
    /// Reads a line for this prompt. Options with a value (toggle, number) are set and the prompt repeats;
    /// plain and list options end the get with GetResult.Option. Returns the line, or null when the get ended.
    /// </summary>
    protected string ReadAnswer()
    {
      chosen = null;
      while (true)
      {
        var line = CommandLine.ReadLine(prompt + (PromptDefault != null ? " <" + PromptDefault + ">" : "") + OptionsText());
        if (line == null) { result = GetResult.Cancel; return null; }
        var opt = MatchOption(line, out string value);
        if (opt == null) return line;
        if (opt.Toggle != null)
        {
          if (value == null) opt.Toggle.CurrentValue = !opt.Toggle.CurrentValue;
          else opt.Toggle.CurrentValue = value.Equals(opt.Toggle.OnValue.Replace(" ", ""), StringComparison.OrdinalIgnoreCase) || value.Equals(opt.Toggle.OnValue, StringComparison.OrdinalIgnoreCase)
            || value.Equals("Yes", StringComparison.OrdinalIgnoreCase) || value.Equals("True", StringComparison.OrdinalIgnoreCase);
          continue;
        }
        if (opt.Double != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
        {
          opt.Double.CurrentValue = Math.Max(opt.Double.Min, Math.Min(opt.Double.Max, d));
          continue;
        }
        if (opt.Integer != null && int.TryParse(value, out var i))
        {
          opt.Integer.CurrentValue = Math.Max(opt.Integer.Min, Math.Min(opt.Integer.Max, i));
          continue;
        }
        if (opt.ListValues != null && value != null)
        {
          int li = Array.FindIndex(opt.ListValues, v => v.Equals(value, StringComparison.OrdinalIgnoreCase));
          if (li < 0) { Console.WriteLine($"{value} is not one of {string.Join(", ", opt.ListValues)}"); continue; }
          opt.CurrentListOptionIndex = li;
        }
        chosen = opt;
        result = GetResult.Option;
        return null;
      }
    }

    CommandLineOption MatchOption(string line, out string value)
    {
      value = null;
      var name = line;
      int eq = line.IndexOf('=');
      if (eq > 0) { name = line.Substring(0, eq); value = line.Substring(eq + 1).Trim(); }
      name = name.Trim().TrimStart('_').Replace(" ", "");
      return options.FirstOrDefault(o => o.EnglishName.Replace(" ", "").Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Empty line: Nothing when accepted; numbers and strings when accepted.</summary>
    protected bool TakeCommon(string line)
    {
      if (line.Length == 0 && acceptNothing) { result = GetResult.Nothing; return true; }
      if (acceptNumber && double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) { result = GetResult.Number; return true; }
      if (acceptString && line.Length > 0) { text = line; result = GetResult.String; return true; }
      return false;
    }
  }

  public partial class GetPoint : GetBaseClass
  {
    Point3d basePoint = Point3d.Unset;
    public void SetBasePoint(Point3d p, bool showDistanceInStatusBar) { basePoint = p; }
    public bool DrawLineFromPoint(Point3d p, bool showDistanceInStatusBar) { basePoint = p; return true; }
    public void ConstrainToConstructionPlane(bool throughBasePoint) { }
    /// <summary>
    /// Applies no constraint here and only returns true, unlike Rhino, which keeps picked points on
    /// the plane.
    /// </summary>
    public bool Constrain(Plane plane, bool allowElevator) => true;
    public bool PermitObjectSnap(bool permit) => true;
    /// <summary>
    /// Handlers are thrown away, so none is ever called, unlike Rhino, which raises this event as
    /// the mouse moves.
    /// </summary>
    public event EventHandler<GetPointDrawEventArgs> DynamicDraw { add { } remove { } }
    public GetResult Get() => Get(false);
    public GetResult Get(bool onMouseUp)
    {
      while (true)
      {
        var line = ReadAnswer();
        if (line == null) return result;
        if (TakeCommon(line)) return result;
        if (Point3d.TryParse(line, out point)) { result = GetResult.Point; return result; }
        Console.WriteLine("A point is x,y,z.");
      }
    }
  }
  public partial class GetPointDrawEventArgs : EventArgs { }

  public partial class GetNumber : GetBaseClass
  {
    double lower = double.MinValue, upper = double.MaxValue;
    bool lowerStrict, upperStrict, integerOnly;
    double? defaultNumber;
    public void SetDefaultNumber(double defaultNumber) { this.defaultNumber = defaultNumber; number = defaultNumber; PromptDefault = defaultNumber.ToString(CultureInfo.InvariantCulture); }
    public void SetLowerLimit(double lowerLimit, bool strictlyGreaterThan) { lower = lowerLimit; lowerStrict = strictlyGreaterThan; }
    public void SetUpperLimit(double upperLimit, bool strictlyLessThan) { upper = upperLimit; upperStrict = strictlyLessThan; }
    /// <summary>
    /// Does nothing here, so 0 is taken, unlike Rhino, which refuses it when disabled.
    /// </summary>
    public void AcceptZero(bool enable) { }
    public void SetIntegerNumberOnly() => integerOnly = true;
    public GetResult Get()
    {
      while (true)
      {
        var line = ReadAnswer();
        if (line == null) return result;
        if (line.Length == 0 && defaultNumber.HasValue) { number = defaultNumber.Value; result = GetResult.Number; return result; }
        if (line.Length > 0 && double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
        {
          if (n < lower || (lowerStrict && n == lower)) { Console.WriteLine($"Number must be {(lowerStrict ? "greater than" : "at least")} {lower}."); continue; }
          if (n > upper || (upperStrict && n == upper)) { Console.WriteLine($"Number must be {(upperStrict ? "less than" : "at most")} {upper}."); continue; }
          if (integerOnly && n != Math.Round(n)) { Console.WriteLine("Number must be an integer."); continue; }
          number = n; result = GetResult.Number; return result;
        }
        if (TakeCommon(line)) return result;
        Console.WriteLine("A number is needed.");
      }
    }
  }

  public partial class GetString : GetBaseClass
  {
    string defaultString;
    public void SetDefaultString(string defaultValue) { defaultString = defaultValue; PromptDefault = defaultValue; }
    public GetResult Get() => GetLiteralString();
    public GetResult GetLiteralString()
    {
      var line = ReadAnswer();
      if (line == null) return result;
      if (line.Length == 0 && defaultString != null) { text = defaultString; result = GetResult.String; return result; }
      if (line.Length == 0) { AcceptNothing(true); TakeCommon(line); return result; }
      text = line; result = GetResult.String;
      return result;
    }
  }

  public partial class GetOption : GetBaseClass
  {
    public GetResult Get()
    {
      while (true)
      {
        var line = ReadAnswer();
        if (line == null) return result;
        if (TakeCommon(line)) return result;
        Console.WriteLine("Choose an option.");
      }
    }
  }

  public partial class GetLine : GetBaseClass
  {
    public string FirstPointPrompt { get; set; } = "Start of line";
    public string SecondPointPrompt { get; set; } = "End of line";
    public bool AcceptZeroLengthLine { get; set; }
    public GetResult Get(out Line line)
    {
      line = default(Line);
      var gp = new GetPoint();
      gp.SetCommandPrompt(FirstPointPrompt);
      gp.AcceptNothing(true);
      var r = gp.Get();
      if (r != GetResult.Point) return result = r;
      var from = gp.Point();
      var gp2 = new GetPoint();
      gp2.SetCommandPrompt(SecondPointPrompt);
      r = gp2.Get();
      if (r != GetResult.Point) return result = r;
      line = new Line(from, gp2.Point());
      if (line.Length == 0 && !AcceptZeroLengthLine) return result = GetResult.Cancel;
      return result = GetResult.Line2d;
    }
  }
}
