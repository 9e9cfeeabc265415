using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace RhinoCommands
{
  public class ExtrudePt : Command
  {
    public ExtrudePt()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
        _instance=this;
    }
    private static ExtrudePt _instance;

        ///// <summary>The only instance of this command.</summary>
        public static ExtrudePt Instance
        {
            get { return _instance; }
        }

    ///// <returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get { return "ExtrudePt"; }
    }

    /// <summary>
    /// Adds one line per selected point. All lines share the same direction and length.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var go = new GetObject();
        go.SetCommandPrompt("Select points");
        go.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
        go.SubObjectSelect = true;
        go.GroupSelect = true;
        go.GetMultiple(1, 0);
        if (go.CommandResult() != Rhino.Commands.Result.Success)
            return go.CommandResult();

        Point3d[] pts = new Point3d[go.ObjectCount];
        for (int i = 0; i < pts.Length; i++)
        {
            pts[i] = go.Object(i).Point().Location;
        }
        GetLine gl = new GetLine();
        // A zero-length pick, such as pressing Enter, falls back to the world Z axis below.
        gl.AcceptZeroLengthLine = true;
        gl.FirstPointPrompt = "direction... press Enter for Z axis.";
        Line line;
        gl.Get(out line);
        Vector3d extrudeUp = line.Direction;
        if (extrudeUp.Length == 0.0) extrudeUp = Vector3d.ZAxis;
        var gn = new GetNumber();
        gn.SetCommandPrompt("set length");
        // The bound is exclusive, so the length must be greater than the model absolute tolerance.
        gn.SetLowerLimit(doc.ModelAbsoluteTolerance, true);
        if (gn.Get() != Rhino.Input.GetResult.Number)
            return gn.CommandResult();
        double length = gn.Number();
        // Only the picked direction is kept, and the typed number sets the size. For example, a
        // 3-unit pick with length 10 gives 10-unit lines.
        extrudeUp.Unitize();
        extrudeUp *= length;
        for(int i=0; i<pts.Length; i++)
        {
            // This Line constructor runs from the point along the vector, so each line starts at
            // its point.
            doc.Objects.AddLine(new Line(pts[i], extrudeUp));
        }

        return Result.Success;
    }
  }
}
