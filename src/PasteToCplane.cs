/*
 * Runs Rhino's Paste and collects the pasted objects by runtime serial number. They are then
 * mapped as a group from a world-aligned plane at their bounding box's minimum corner onto the
 * active construction plane. A marker point added at the origin before pasting fixes the serial
 * number from which new objects are collected, and the command ends by starting Move through a
 * script.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Corgi
{
    /// <summary>
    /// PasteToCplane command.
    /// </summary>
    [System.Runtime.InteropServices.Guid("8027F680-3645-4EFA-A3C1-34768C386BA6")]
    [CommandStyle(Style.ScriptRunner)]
    public class PasteToCplane : Command
    {
        public PasteToCplane()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the PasteToCplane command.
        /// </summary>
        public static PasteToCplane Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "PasteToCplane"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            uint start = RhinoObject.NextRuntimeSerialNumber;
            // The marker point takes the next serial number, so AllObjectsSince(start) later
            // returns it along with everything Paste added. Its position at the origin is part of
            // the combined box.
            doc.Objects.AddPoint(Point3d.Origin);
            RhinoObject firstpoint = doc.Objects.Find(start);


            string strScript = string.Format("_Paste");
            RhinoApp.RunScript(strScript, true);
            // If Paste did not succeed, the command ends with Nothing before any transform, and
            // the marker point is left in the document.
            if (Command.LastCommandResult != Result.Success)
            {
                RhinoApp.WriteLine("last command result error");
                return Rhino.Commands.Result.Nothing;
            }

            uint max_val = RhinoObject.NextRuntimeSerialNumber;
            RhinoObject[] new_objs = doc.Objects.AllObjectsSince(start);
            BoundingBox master_bb = BoundingBox.Empty;

            for (int i = 0; i < new_objs.Length; i++) {
                BoundingBox bb = new_objs[i].Geometry.GetBoundingBox(false);
                master_bb = BoundingBox.Union(master_bb, bb);
            }

            Point3d basePt = master_bb.GetCorners()[0];
            var cp = master_bb.GetCorners();

            RhinoView view = doc.Views.ActiveView;
            Point2d mouseClientCoordinates = MouseCursor.Location;
            Point2d mousePlaneCoordinates = view.ScreenToClient(mouseClientCoordinates);

            var activeViewport = view.ActiveViewport;
            Transform xformY = activeViewport.GetTransform(Rhino.DocObjects.CoordinateSystem.Screen,
                                                      Rhino.DocObjects.CoordinateSystem.World);

            var plane = view.MainViewport.ConstructionPlane();

            //planeFromCorners
            Plane plane1 = new Plane(cp[0], cp[1], cp[3]);
            Transform xform = Transform.PlaneToPlane(plane1, plane);

            for (int i = 0; i < new_objs.Length; i++)
            {
                Guid id = doc.Objects.Transform(new_objs[i], xform, true);
            }

        
            doc.Objects.Delete(firstpoint);

            // The script passes 0,0,0 as the first point that Move asks for.
            strScript = "_Move 0,0,0 ";
            RhinoApp.RunScript(strScript, true);


            doc.Views.RedrawEnabled = true;

            return Result.Success;
        }
    }
}
