namespace Corgi
{
    using System.Drawing;
    using Rhino;
    using Rhino.Commands;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;

    /// <summary>
    /// LightMode command.
    /// </summary>
    public class LightMode : Command
    {
        public LightMode()
        {
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the LightMode command.
        /// </summary>
        public static LightMode Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "LightMode"; }
        }

        /// <summary>
        /// Sets a white viewport background. This is an application setting rather than a document
        /// one, so it applies to all documents.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Color bgColor = Color.FromArgb(255, 255, 255);
            ApplicationSettings.AppearanceSettings.ViewportBackgroundColor = bgColor;

            // Redraw is re-enabled in case an earlier command left it off.
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
