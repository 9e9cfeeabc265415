/*
 * Sweeps profile curves stored in another .3dm file along each selected path curve. The user first
 * picks the paths and then the file. Every curve in the file, including hidden and locked ones, is
 * copied out before the file is closed. For each path, every profile is moved from world XY onto
 * the perpendicular frame at the path's start, added, and swept with one rail. The sweep is capped
 * when the path is open and grouped with the path and the profiles.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Input.Custom;

namespace Corgi
{
    public class SweepProfile : Command
    {
        public SweepProfile()
        {
            Instance = this;
        }

        public static SweepProfile Instance { get; private set; }

        public override string EnglishName => "SweepProfile";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //Get Curves on Path
            ObjRef[] pathObj;
            Result rc = RhinoGet.GetMultipleObjects(
              "select edge curves", false, ObjectType.Curve, out pathObj);
            if (rc != Result.Success)
                return Rhino.Commands.Result.Failure;

            //Import 3dm
            string RhinoDocString = Settings.GetString("SweepProfileDocString", doc.Path);
            System.Windows.Forms.OpenFileDialog userOpen = new System.Windows.Forms.OpenFileDialog();
            userOpen.Multiselect = false;
            userOpen.Title = "Select Profile to Sweep";
            userOpen.Filter = "Rhino Files|*.3dm";
            userOpen.FileName = RhinoDocString;
            var userOpenResult = userOpen.ShowDialog();
            if (userOpenResult == System.Windows.Forms.DialogResult.OK)
            {
                RhinoDocString = userOpen.FileName;
                Settings.SetString("SweepProfileDocString", RhinoDocString);
            }
            else
            {
                return Rhino.Commands.Result.Cancel;
            }

            // Opens the profile file without showing it in the user interface.
            RhinoDoc rhDoc = RhinoDoc.OpenHeadless(RhinoDocString);

            RhinoObject[] RhObj = null;
            Rhino.DocObjects.Tables.LayerTable layers = rhDoc.Layers;
            Rhino.DocObjects.ObjectEnumeratorSettings enumSettings = new Rhino.DocObjects.ObjectEnumeratorSettings();
            enumSettings.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Curve; ;
            // Filters are set so hidden and locked curves are collected along with visible ones.
            enumSettings.ReferenceObjects = false;
            enumSettings.HiddenObjects = true;
            enumSettings.VisibleFilter = false;
            enumSettings.LockedObjects = true;
            RhObj = rhDoc.Objects.FindByFilter(enumSettings);

            List<GeometryBase> Curves = new List<GeometryBase>();
            foreach (var obj in RhObj)
                Curves.Add(obj.DuplicateGeometry());

            // exits if the file held no curves

            if (RhObj == null || RhObj.Length == 0)
            {
                // Provides info to users if the file is empty
                RhinoApp.WriteLine("File contained zero curves");
                return Rhino.Commands.Result.Nothing;
            }
            rhDoc.Dispose();


            //Sweep the profiles along each path curve
            for (int i = 0; i < pathObj.Length; i++)
            {
                // Creates one group per path and puts the path itself in it first.
                int index = doc.Groups.Add();
                doc.Groups.AddToGroup(index, pathObj[i].ObjectId);
                Curve path = pathObj[i].Curve();
                Plane plane;
                // The frame's XY plane is perpendicular to the path at its start, and PlaneToPlane
                // moves world XY onto it. For example, a profile point at (1,0,0) lands one unit
                // along the frame's X axis from the path's start. Profiles are therefore meant to
                // be drawn around the world origin.
                path.PerpendicularFrameAt(path.Domain.Min, out plane);

                Transform xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                for (int j = 0; j < Curves.Count; j++)
                {
                    // Uses a fresh copy for each path so the loaded curves stay at the origin for
                    // the next path.
                    Curve TransCrv = Curves[j].Duplicate() as Curve;

                    TransCrv.Transform(xform);
                    Guid id = doc.Objects.AddCurve(TransCrv);
                    doc.Groups.AddToGroup(index, id);
                    var sweep = new SweepOneRail();
                    sweep.AngleToleranceRadians = doc.ModelAngleToleranceRadians;
                    // A closed path gives a closed sweep, and only open sweeps get capped below.
                    sweep.ClosedSweep = path.IsClosed;
                    sweep.SweepTolerance = doc.ModelAbsoluteTolerance;
                    sweep.MiterType = 1;

                    Brep[] breps = sweep.PerformSweep(path, TransCrv);


                    if (!sweep.ClosedSweep)
                    {
                        for (int k = 0; k < breps.Length; k++)
                        {
                            // When capping returns null, the uncapped brep is kept instead.
                            breps[k] = breps[k].CapPlanarHoles(doc.ModelAbsoluteTolerance) ?? breps[k];
                        }
                    }
                    for (int k = 0; k < breps.Length; k++)
                    {
                        Guid brepId = doc.Objects.AddBrep(breps[k]);
                        doc.Groups.AddToGroup(index, brepId);
                    }
                }

            }

            // Redrawing is turned on before the final redraw so the new geometry appears.
            doc.Views.RedrawEnabled = true;

            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
