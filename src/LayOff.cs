namespace Corgi
{
    using System;
    using System.Linq;
    using Rhino;
    using Rhino.Commands;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;

    /// <summary>
    /// LayOff command.
    /// </summary>
    public class LayOff : Command
    {
        public LayOff()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the LayOff command.
        /// </summary>
        public static LayOff Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "LayOff"; }
        }


        /// <summary>
        /// Hides every layer except the current one, which must stay visible.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            int i = 0;
            while (i < doc.Layers.Count)
            {
                if (i != doc.Layers.CurrentLayerIndex)
                {
                    Layer l = doc.Layers.FindIndex(i);
                    l.IsVisible = false;
                    // The third argument runs the change in quiet mode.
                    doc.Layers.Modify(l, i, true);
                }

                ++i;
            }


            doc.Views.Redraw();


            return Result.Success;
        }
    }
}
