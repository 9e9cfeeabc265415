/*
 * Registers a Rhino command named ApplyBlock that switches view redrawing back on, repaints the
 * views at once, and always reports success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;


namespace Corgi
{
    public class ApplyBlock : Rhino.Commands.Command
    {
        public ApplyBlock()
        {
            // Each construction overwrites Instance, so it holds the most recently created command
            // object.
            Instance = this;
        }
		
		public static ApplyBlock Instance { get; private set; }

        public override string EnglishName
        {
            get
            {
                return "ApplyBlock"; 
            }
        }
		
		protected override Result RunCommand(RhinoDoc doc, RunMode mode) 
       	{
           // Enable the RedrawEnabled
           doc.Views.RedrawEnabled = true;
           // Repaints the views now, so changes made while redrawing was off become visible.
           doc.Views.Redraw();
		   return Result.Success;
       	}
    }
}
