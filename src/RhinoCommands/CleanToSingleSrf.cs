/*
 * Replaces each selected polysurface with a single-face surface made from its largest-area face,
 * keeping that face's trims and the source object's attributes, and can delete the originals.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Geometry;
using Rhino.Collections;
using Rhino.Input.Custom;

namespace RhinoCommands
{
    public class CleanToSingleSrf : Command
    {
        public CleanToSingleSrf()
        {
            _instance = this;
        }

        static CleanToSingleSrf _instance;
        public static CleanToSingleSrf Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "CleanToSingleSrf"; }
        }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            // The initial value is true, which shows the "Delete" label, so inputs are deleted
            // unless the user switches to "Keep".
            OptionToggle toggleDelete = new OptionToggle(true, "Keep", "Delete");
            GetObject go = new GetObject();
            go.SetCommandPrompt("select Poly surfaces");
            go.GeometryFilter = ObjectType.Brep;
            go.GroupSelect = true;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            go.AddOptionToggle("Delete Input Surfaces", ref toggleDelete);
            // At least one brep is needed, with no upper limit.
            go.GetMultiple(1, 0);
            go.SetCommandPrompt("Select Surfaces");



            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            int currentLayer = doc.Layers.CurrentLayerIndex;


            for (int i = 0; i < go.ObjectCount; i++)
            {
                RhinoObject rhinoObject = go.Object(i).Object();
                ObjectAttributes objectAttributes = new ObjectAttributes();
                // The fresh attributes are replaced by the source object's attributes, so the new
                // surface keeps its layer, color and other properties.
                objectAttributes = rhinoObject.Attributes;


                Brep brep = (Brep)rhinoObject.Geometry;
                var biggestFace =  brep.Faces[0];

                // Because the search starts at zero, a face is chosen only when its area is
                // greater than zero; on equal areas the earlier face wins.
                double maxArea = 0.0;
                BrepFace uFace = null;


                for (int j = 0; j < brep.Faces.Count; j++)
                {
                    var face = brep.Faces[j];
                    var getArea = AreaMassProperties.Compute(brep.Faces[j]).Area;

                    if (getArea > maxArea)
                    {
                        maxArea = getArea;
                        uFace = face;
                    }
                        
                }

                var uSrf = uFace.UnderlyingSurface();

                // Places the chosen face's trim loops onto its untrimmed surface within model
                // tolerance, giving a one-face brep shaped like the face.
                var trimmedSrf = Brep.CopyTrimCurves(uFace, uSrf, doc.ModelAbsoluteTolerance);

                doc.Objects.AddBrep(trimmedSrf, objectAttributes);


                // The true argument deletes quietly, without a warning for each object.
                if (toggleDelete.CurrentValue)
                    doc.Objects.Delete(rhinoObject, true);




            }

            return Result.Success;
        }
    }

}
