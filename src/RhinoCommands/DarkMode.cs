/*
 * Sets the application-wide viewport background to a near-black grey and redraws the document's
 * views.
 */
using System.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace Corgi
{
    public class DarkMode : Command
    {
        public DarkMode()
        {
            Instance = this;
        }

        public static DarkMode Instance { get; private set; }

        public override string EnglishName => "DarkMode";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var background = Color.FromArgb(20, 20, 20);

            Rhino.ApplicationSettings.AppearanceSettings.ViewportBackgroundColor = background;

            // Turns redrawing back on first so the new colour appears even if drawing had been
            // left disabled.
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();
      
            return Result.Success;
        }
    }
}
