// Stand-in of RhinoCommon for Corgi: Rhino's own dialogs in plain form. File dialogs ask for the
// path on the command line; messages and progress are printed.
using System;

namespace Rhino.UI
{
  public enum ShowMessageButton { OK = 0, OKCancel = 1, AbortRetryIgnore = 2, YesNoCancel = 3, YesNo = 4, RetryCancel = 5 }
  public enum ShowMessageIcon { None = 0, Error = 0x10, Question = 0x20, Warning = 0x30, Information = 0x40 }
  public enum ShowMessageResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

  public abstract partial class FileDialogBase
  {
    public string Title { get; set; }
    public string Filter { get; set; }
    public string InitialDirectory { get; set; }
    public string FileName { get; set; }
    public string DefaultExt { get; set; }
    protected bool Ask(string what)
    {
      var answer = CommandLine.ReadLine((Title ?? what) + (string.IsNullOrEmpty(FileName) ? "" : " <" + FileName + ">"));
      if (answer == null) return false;
      if (answer.Length == 0) return !string.IsNullOrEmpty(FileName);
      FileName = answer.Trim('"');
      return true;
    }
  }

  public partial class OpenFileDialog : FileDialogBase
  {
    public bool MultiSelect { get; set; }
    public string[] FileNames => FileName == null ? new string[0] : FileName.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
    public bool ShowOpenDialog() => Ask("File to open");
  }

  public partial class SaveFileDialog : FileDialogBase
  {
    public bool ShowSaveDialog() => Ask("File to save");
  }

  public static partial class Dialogs
  {
    public static ShowMessageResult ShowMessage(string message, string title)
    {
      Console.WriteLine($"[{title}] {message}");
      return ShowMessageResult.OK;
    }
    /// <summary>
    /// Buttons and icon are ignored here, and the result is always OK, whereas Rhino shows a dialog
    /// with those buttons and returns the one pressed.
    /// </summary>
    public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) => ShowMessage(message, title);
  }

  public static partial class StatusBar
  {
    static int lower, upper;
    public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
    {
      lower = lowerLimit; upper = upperLimit;
      Console.WriteLine($"{label} ({lowerLimit}..{upperLimit})");
      return 1;
    }
    /// <summary>
    /// This stub displays nothing and does not check the position against the limits, whereas Rhino
    /// moves its status-bar meter.
    /// </summary>
    public static int UpdateProgressMeter(int position, bool absolute) => position;
    public static void HideProgressMeter() { }
  }
}

namespace Rhino.UI.Gumball
{
  public enum GumballMode { None = 0, Menu = 1, TranslateFree = 2 }
}

namespace Rhino.Runtime
{
  public static partial class HostUtils
  {
    public static bool RunningOnWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;
    public static bool RunningInMono => Type.GetType("Mono.Runtime") != null;
  }
}

namespace Rhino.Runtime.InProcess
{
  public enum WindowStyle { Hidden = 0, Normal = 1, Minimized = 2, Maximized = 3, NoWindow = -1 }
}
