/*
 * Prints a slope for one picked curve: its end-to-end rise divided by a horizontal run derived
 * from its arc length.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Corgi
{
    public class SlopeCommand : Rhino.Commands.Command
    {
        public SlopeCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of the Slope command.</summary>
        public static SlopeCommand Instance
        {
            get;private set;
        }

        public override string EnglishName => "Slope";


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("The {0} command will calculate very basic Vertical slope of a curve.", EnglishName);

            GetObject go = new GetObject();
            go.SetCommandPrompt("select a curve");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            go.GroupSelect = false;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;


            GetResult res = go.Get();
            // If the pick is cancelled or fails, the GetObject's own command result is returned.
            if (res != GetResult.Object)
            {
                return go.CommandResult();
            }
            RhinoObject o = go.Object(0).Object();
            Curve crv = (Curve)(o.Geometry);
            double height = crv.PointAtEnd.Z - crv.PointAtStart.Z;
            // Run is taken as sqrt(length² − rise²), which is exact for a straight line: from
            // (0,0,0) to (4,0,3), length 5 and rise 3 give run 4 and slope 0.75; a falling curve
            // gives a negative slope.
            double flatLength = Math.Sqrt(Math.Pow(crv.GetLength(),2)-Math.Pow(height,2));
            // A vertical straight line has a run of 0, so the command prints a message and returns
            // Nothing instead of dividing.
            if (flatLength == 0)
            {
                RhinoApp.WriteLine("zero length = error");
                return Result.Nothing;
            }
            double slope = height / flatLength;

            RhinoApp.WriteLine("Slope = "+slope.ToString());

            return Result.Success;

        }


    }
}
