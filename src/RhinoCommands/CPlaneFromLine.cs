/*
 * Asks for one curve and turns the active viewport into a plan view of a plane that starts at the
 * curve's start point and follows the straight chord from its start to its end. A vertical chord
 * uses world X as the plane's X axis and the chord as its Y axis. Any other chord becomes the X
 * axis, and its cross product with world Z becomes the Y axis, so the view looks at a vertical
 * plane containing the chord.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Corgi
{
    public class CPlaneFromLine : Command
    {
        public CPlaneFromLine()
        {
            Instance = this;
        }

        public static CPlaneFromLine Instance { get; private set; }

        public override string EnglishName => "CPlaneFromLine";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("The {0} command will set cPlane", EnglishName);

            var go = new GetObject();
            go.SetCommandPrompt("select a curve");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Curve;
            go.GroupSelect = false;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            GetResult get_rc = go.Get();
            if (get_rc != GetResult.Object)
                return go.CommandResult();

            Rhino.DocObjects.RhinoObject objrefLine = go.Object(0).Object();

            Curve line = (Curve)objrefLine.Geometry;

            // Only the end points are used, so a curved input is treated as the straight chord
            // between them.
            Vector3d dirVec = line.PointAtEnd - line.PointAtStart;
            dirVec.Unitize();

            bool alongZ = true;

            // For a unit vector, the dot product with Z is the cosine of its angle to Z. alongZ
            // stays true only when that magnitude is not below 1, that is, when the chord points
            // straight up or down. For example, (0,0,1) gives 1 and keeps alongZ, while
            // (0.6,0,0.8) gives 0.8 and takes the other branch.
            if (Math.Abs(dirVec * Vector3d.ZAxis) < 1)
            { alongZ = false; }

            Vector3d zCross;
            Plane cPlane;

            if (alongZ)
            {
                zCross = Vector3d.XAxis;
                cPlane = new Plane(line.PointAtStart, zCross, dirVec);
            }
            else
            {
                // The cross product with Z is horizontal and perpendicular to the chord, so the
                // plane is vertical. For example, chord (1,0,0) gives (1,0,0)×(0,0,1) = (0,-1,0)
                // as the Y direction.
                zCross = Vector3d.CrossProduct(dirVec, Vector3d.ZAxis);
                cPlane = new Plane(line.PointAtStart, dirVec, zCross);
            }

            Rhino.Display.RhinoView view = doc.Views.ActiveView;
            view.MainViewport.SetToPlanView(cPlane.Origin, cPlane.XAxis, cPlane.YAxis, true);

            return Result.Success;
        }
    }
}
