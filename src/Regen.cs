using Rhino;
using Rhino.Commands;

namespace Corgi
{
  /// <summary>
  /// Do not use... It was added to save a little typing on occasion to just see what you have done.
  /// </summary>
  public class Regen : Command
  {
    public Regen()
    {
      // The most recently constructed command object is kept here.
      Instance = this;
    }

    ///<summary>The only instance of the Regen command.</summary>
    public static Regen Instance { get; private set; }

    public override string EnglishName => "Regen";

    /// <summary>
    /// Redraw the views after a command or script.  User also has the same environment.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="mode"></param>
    /// <returns></returns>

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // A script may have turned redrawing off; it must be enabled again before Redraw, or the
      // views stay frozen.
      doc.Views.RedrawEnabled = true;
      doc.Views.Redraw();

      return Result.Success;
    }
  }
}
