/*
 * Converts each face of the selected breps into solid hatches outlined by the face's trim loops.
 * Each hatch copies the source object's attributes, and the source objects are then deleted if the
 * user chose to. The delete choice is stored in plugin settings and becomes the default on the
 * next run.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Corgi
{
    public class SrfToHatch : Command
    {
        public SrfToHatch()
        {
            Instance = this;
        }
        public static SrfToHatch Instance { get; private set; }
        public override string EnglishName => "SrfToHatch";
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            bool deleteInputSurfaces = Settings.GetBool("SrfToHatchDeleteInput", true);
            // true means the inputs will be deleted. The starting value comes from the stored
            // setting.
            OptionToggle toggle = new OptionToggle(deleteInputSurfaces, "Keep", "Delete");
            var gs = new GetObject();
            gs.SetCommandPrompt("select planar surfaces to hatch");
            gs.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            gs.GroupSelect = true;
            gs.SubObjectSelect = false;
            gs.EnableClearObjectsOnEntry(false);
            gs.DeselectAllBeforePostSelect = false;
            gs.AddOptionToggle("Delete Input Surfaces", ref toggle);
            gs.GetMultiple(1, 0);
            gs.SetCommandPrompt("Select Surfaces");
            // Saved before the result is checked, so a cancelled run still remembers the toggle
            // state.
            Settings.SetBool("SrfToHatchDeleteInput", toggle.CurrentValue);
            if (gs.CommandResult() != Result.Success)
                return gs.CommandResult();

            int index = doc.Layers.CurrentLayerIndex;
            for (int i = 0; i < gs.ObjectCount; i++)
            {
                Rhino.DocObjects.RhinoObject obj = gs.Object(i).Object();

                Rhino.DocObjects.ObjectAttributes attributes = new Rhino.DocObjects.ObjectAttributes();
                attributes = obj.Attributes;
                Brep srfBrep = (Brep)obj.Geometry;
                for (int f = 0; f < srfBrep.Faces.Count; f++)
                {
                    BrepFace srfFace = srfBrep.Faces[f];

                    List<Curve> boundaryCurve = new List<Curve>();
                    // Every loop of the face, both the outer boundary and any holes, becomes a 3D
                    // curve. They are passed together so inner loops can cut openings in the
                    // hatch.
                    for (int j = 0; j < srfFace.Loops.Count; j++)
                    {
                        Curve loopCurve = srfFace.Loops[j].To3dCurve();
                        boundaryCurve.Add(loopCurve);
                    }
                    // Looks up the pattern named "Solid" in the document's hatch pattern table for
                    // every face.
                    int index_hatch = doc.HatchPatterns.FindName("Solid").Index;
                    // Uses rotation 0 and scale 1. Create can return several hatches, and each one
                    // gets the source's attributes, so properties such as its layer follow the
                    // original.
                    var result = Hatch.Create(boundaryCurve, index_hatch, 0, 1, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                    for (int j = 0; j < result.Length; j++)
                    {
                        doc.Objects.AddHatch(result[j], attributes);
                    }
                }
                Guid ObjectId = gs.Object(i).ObjectId;

                if (toggle.CurrentValue)
                {
                    // true runs the delete quietly.
                    doc.Objects.Delete(obj, true);
                }

            }

            return Result.Success;
        }
    }
}
