// Stand-in of RhinoCommon for Corgi: Rhino's panels and Eto helpers (Rhino.UI). A registered panel
// opens in a window of its own, drawn by the Eto replacement with Windows Forms; while a window is
// open, the command line keeps the Windows Forms loop going as it waits for the next line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using swf = System.Windows.Forms;

namespace Rhino.UI
{
  public enum ShowPanelReason { Show, Hide }

  public interface IPanel
  {
    void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
    void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
    void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
  }

  public static partial class Panels
  {
    static readonly Dictionary<Guid, (Type type, string caption, System.Drawing.Icon icon)> registered = new Dictionary<Guid, (Type, string, System.Drawing.Icon)>();
    static readonly Dictionary<Guid, swf.Form> open = new Dictionary<Guid, swf.Form>();

    /// <summary>
    /// The plug-in argument is ignored in this stub; Rhino keeps the panel with the plug-in that
    /// registers it.
    /// </summary>
    public static void RegisterPanel(PlugIns.PlugIn plugin, Type panelType, string caption, System.Drawing.Icon icon) => registered[panelType.GUID] = (panelType, caption, icon);

    /// <summary>Creates the panel for the active document and shows it in a window, or brings its open window to the front.</summary>
    public static void OpenPanel(Guid panelId)
    {
      if (open.TryGetValue(panelId, out var form)) { form.Activate(); return; }
      if (!registered.TryGetValue(panelId, out var r)) return;
      uint serial = RhinoDoc.ActiveDoc.RuntimeSerialNumber;
      var panel = (Eto.Forms.Control)Activator.CreateInstance(r.type, serial);
      var window = new Eto.Forms.Form { Title = r.caption, Content = panel };
      form = (swf.Form)window.ControlObject;
      form.Icon = r.icon;
      window.Closed += (s, e) => { open.Remove(panelId); (panel as IPanel)?.PanelClosing(serial, false); };
      open[panelId] = form;
      window.Show();
      (panel as IPanel)?.PanelShown(serial, ShowPanelReason.Show);
      CommandLine.KeepWindowsAlive();
    }
  }

  /// <summary>The stand-in Rhino has no main window: dialogs shown over it have no owner.</summary>
  public static partial class RhinoEtoApp
  {
    public static Eto.Forms.Window MainWindow => null;
  }

  public static partial class EtoExtensions
  {
    public static Eto.Drawing.Bitmap ToEto(this System.Drawing.Bitmap bitmap) => new Eto.Drawing.Bitmap(bitmap);
  }
}


namespace Rhino
{
  public static partial class CommandLine
  {
    /// <summary>From now on, reading a line runs the Windows Forms loop while windows are open.</summary>
    internal static void KeepWindowsAlive() { if (!(input is WindowPump)) input = new WindowPump(input); }

    sealed class WindowPump : TextReader
    {
      readonly TextReader reader;
      public WindowPump(TextReader reader) { this.reader = reader; }
      public override string ReadLine()
      {
        if (swf.Application.OpenForms.Count == 0) return reader.ReadLine();
        var line = Task.Run(() => reader.ReadLine());
        while (!line.Wait(20)) swf.Application.DoEvents();
        return line.Result;
      }
    }
  }
}
