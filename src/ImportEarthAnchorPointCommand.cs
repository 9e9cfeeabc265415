using Rhino.Commands;

namespace Corgi
{
    /// <summary>
    /// Copies the earth anchor point from another 3dm file into the current document.
    /// </summary>
    public class ImportEarthAnchorPointCommand : Rhino.Commands.Command
    {
        public ImportEarthAnchorPointCommand()
        {
            Instance = this;
        }
        ///<summary>The only instance of the ImportEarthAnchorPoint command.</summary>
        public static ImportEarthAnchorPointCommand Instance { get; private set; }

        public override string EnglishName => "ImportEarthAnchorPoint";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("select 3dm file");
            string fileName = "";
            Rhino.UI.OpenFileDialog dialog = new Rhino.UI.OpenFileDialog
            {
                Title = "Select Central File",
                Filter = "Rhino Files|*.3dm"
            };
            if (dialog.ShowOpenDialog())
            {
                fileName = dialog.FileName;
                // The source file is opened without a view and disposed once its anchor point is
                // copied. A cancelled dialog changes nothing but still returns Success.
                Rhino.RhinoDoc sourceDoc = Rhino.RhinoDoc.OpenHeadless(fileName);
                doc.EarthAnchorPoint = sourceDoc.EarthAnchorPoint;
                sourceDoc.Dispose();
                Rhino.RhinoApp.WriteLine("earth anchor point imported");
            }
            return Rhino.Commands.Result.Success;
        }
    }
}
