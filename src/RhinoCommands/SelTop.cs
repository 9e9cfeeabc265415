/*
 * Replaces each selected brep with a new brep made from its single largest face by area, keeping
 * the source object's attributes, and deletes the source unless the user switches the toggle to
 * Keep. Area is measured per face, and the face with the greatest value is rebuilt on its
 * underlying surface with its own trims.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Input;

namespace RhinoCommands
{
    public class SelTop : Command
    {
        public SelTop()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        private static SelTop _instance;
        /// <summary>The only instance of this command.</summary>
        public static SelTop Instance
        {
            get
            {
                return _instance;
            }
        }


        ///// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "SelTop"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Initial value true maps to the "Delete" label, so removal is the default.
            OptionToggle toggleDelete = new OptionToggle(true, "Keep", "Delete");
            var go = new GetObject();
            go.SetCommandPrompt("select top surfaces");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
            go.GroupSelect = true;
            go.SubObjectSelect = false;
            // Keeps objects picked before the prompt in the selection rather than clearing them on
            // entry.
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            go.AddOptionToggle("Delete Input Surfaces", ref toggleDelete);
            go.GetMultiple(1, 0);
            go.SetCommandPrompt("Select Surfaces");


            if (go.CommandResult() != Result.Success)
            {
                return go.CommandResult();
            }
            else
            {
                int current_layer_index = doc.Layers.CurrentLayerIndex;

                for (int i = 0; i < go.ObjectCount; i++)
                {
                    var obj = go.Object(i).Object();
                    ObjectAttributes attr = new ObjectAttributes();
                    // Using the source's attributes puts the new brep on the same layer with the
                    // same display properties.
                    attr = obj.Attributes;
                    var b = (Brep)obj.Geometry;

                    BrepFace common_face = b.Faces[0];
                    double max_area = 0;
                    BrepFace max_face = null;

                    // Strictly greater keeps the earliest face on ties; e.g. areas 4, 9, 9 pick
                    // the face at index 1.
                    for (int fi = 0; fi < b.Faces.Count; fi++)
                    {
                        BrepFace f = b.Faces[fi];
                        double fArea = Rhino.Geometry.AreaMassProperties.Compute(b.Faces[fi]).Area;
                        if (fArea > max_area)
                        {
                            max_area = fArea;
                            max_face = f;
                        }
                    }
                    var udsrf = max_face.UnderlyingSurface();
                    // Builds a one-face brep from the untrimmed underlying surface plus the face's
                    // trim curves, within model tolerance.
                    var b2 = Brep.CopyTrimCurves(max_face, udsrf, doc.ModelAbsoluteTolerance);
                    doc.Objects.AddBrep(b2, attr);

                    // Deletion comes after the replacement has been added; the second argument is
                    // quiet mode.
                    if (toggleDelete.CurrentValue)
                    {
                        doc.Objects.Delete(obj, true);
                    }
                }

                return Result.Success;
            }
        }
    }
}
