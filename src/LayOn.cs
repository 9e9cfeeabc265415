namespace Corgi
{
    using Rhino;
    using Rhino.Commands;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;

    /// <summary>
    /// LayOn command.
    /// </summary>
    public class LayOn : Command
    {
        public LayOn()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the LayOn command.
        /// </summary>
        public static LayOn Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "LayOn"; }
        }

        /// <summary>
        /// Turns on every layer in the table, including those hidden by LayOff.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            foreach (Layer layer in doc.Layers)
            {
                doc.Layers.ForceLayerVisible(layer.Id);
            }

            // Redraw so the newly visible layers show at once.
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
