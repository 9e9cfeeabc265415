/*
 * Turns every face of the selected surfaces and polysurfaces into solid hatches built from that
 * face's boundary loops. Each new hatch copies the source object's attributes. A Keep/Delete
 * toggle, remembered in the command settings between runs, decides whether the source objects are
 * removed afterwards.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Corgi
{
    public class HatchFromSurface : Command
    {
        public HatchFromSurface()
        {
            Instance = this;
        }

        public static HatchFromSurface Instance
        {
            get; private set;
        }

        public override string EnglishName
        {
            get { return "HatchFromSurface";
            }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The first time the command runs the toggle defaults to true, which deletes the
            // input.
            bool delete = Settings.GetBool("HatchFromSurfaceDeleteInput", true);
            OptionToggle sw = new OptionToggle(delete, "Keep", "Delete");
            
            GetObject go = new GetObject();
            go.SetCommandPrompt("select planar surfaces to hatch");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            go.GroupSelect = true;
            go.SubObjectSelect = false;
            // These two calls keep objects selected before the command starts as part of the
            // selection.
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;

            go.AddOptionToggle("Delete Input Surfaces", ref sw);
            // Requires at least one object and sets no upper limit.
            go.GetMultiple(1, 0);

            go.SetCommandPrompt("Select Surfaces");
            // The toggle is saved before the result check, so a change persists even if the
            // selection is cancelled.
            Settings.SetBool("HatchFromSurfaceDeleteInput", sw.CurrentValue);
            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return go.CommandResult();

            int currentLayer = doc.Layers.CurrentLayerIndex;

            
                for (int i = 0; i < go.ObjectCount; i++)
                {
                    RhinoObject surfaceObj = go.Object(i).Object();
                    ObjectAttributes att = new ObjectAttributes();
                    att = surfaceObj.Attributes;


                    Brep s = ((Brep)surfaceObj.Geometry);
                    for (int f = 0; f < s.Faces.Count; f++)
                    {
                        BrepFace bf = s.Faces[f];
                    
                        System.Collections.Generic.List<Curve> crvs = new System.Collections.Generic.List<Curve>();
                        for(int j=0; j < bf.Loops.Count; j++)
                        {
                            // Outer and inner loops both go in, so holes in a face become holes in
                            // its hatch.
                            Curve loop = bf.Loops[j].To3dCurve();
                            crvs.Add(loop);
                        }

                        // This lookup needs the document to contain a hatch pattern named Solid.
                        int hatchPattern = doc.HatchPatterns.FindName("Solid").Index;

                        // Uses rotation 0 and scale 1, with the active document's tolerance. One
                        // face's loops can yield several hatches, and the loop below adds each
                        // one.
                        var solidHatches = Rhino.Geometry.Hatch.Create(crvs, hatchPattern, 0, 1.0, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                        for(int j=0;j<solidHatches.Length;j++) 
                        {
                            // Each hatch takes the source object's attributes, so its layer and
                            // colour carry over.
                            doc.Objects.AddHatch(solidHatches[j], att);
                        }
                    }

                    Guid guid = go.Object(i).ObjectId;

                    // Deletion happens only after every face of that object is hatched; the second
                    // argument asks for a quiet delete.
                    if (sw.CurrentValue)
                        doc.Objects.Delete(surfaceObj, true);
                }
            

            return Rhino.Commands.Result.Success;
        }
    }
}
