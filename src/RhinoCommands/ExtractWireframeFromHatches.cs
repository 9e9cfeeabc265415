/*
 * Copies the boundary curves of hatches into the document as separate curve objects. Interactively
 * the user picks hatches. When scripted, or when the pick gives no references, the document's
 * hatches are searched, with reference, hidden and locked ones included. For each hatch, its outer
 * boundary curves and then its inner ones are added using the hatch's own attributes, and the
 * hatches themselves are left in place.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input.Custom;

namespace Corgi
{
    public class ExtractWireframeFromHatches : Command
    {
        public ExtractWireframeFromHatches()
        {
            Instance = this;
        }

        ///<summary>The only instance of the ExtractWireframeFromHatches command.</summary>
        public static ExtractWireframeFromHatches Instance
        {
            get; private set;
        }

        public override string EnglishName => nameof(ExtractWireframeFromHatches);

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            //select hatches

            ObjRef[] hatchRefs = null;
            RhinoObject[] hatchObjects = null;
            if (mode == RunMode.Interactive)
            {
                // An empty selection is accepted and ends the command with Nothing. Without
                // references, the hatches are gathered by the search below.
                Result resultHatches = RhinoGet.GetMultipleObjects("select hatches", true, ObjectType.Hatch, out hatchRefs);
                if (resultHatches == Result.Cancel)
                {
                    return Result.Cancel;
                }
                else  if (resultHatches == Result.Nothing)
                {
                    return Result.Nothing;
                }

            }

            if (hatchRefs == null)
            {
                LayerTable lt = doc.Layers;

                ObjectEnumeratorSettings get = new ObjectEnumeratorSettings();
                get.ObjectTypeFilter = ObjectType.Hatch;
                get.ReferenceObjects = true;
                get.HiddenObjects = true;
                get.VisibleFilter = false;
                get.LockedObjects = true;

                hatchObjects = doc.Objects.FindByFilter(get);
            }
            else
            {
                hatchObjects = new RhinoObject[hatchRefs.Length];
                for (int i = 0; i < hatchRefs.Length; ++i)
                {
                    hatchObjects[i] = hatchRefs[i].Object();
                }
            }

            for (int i = 0; i < hatchObjects.Length; ++i)
            {
                Hatch hatch = hatchObjects[i].Geometry as Hatch;

                GeometryBase[] hh = hatch.Explode();
                // Get3dCurves(true) returns the outer boundary curves and Get3dCurves(false) the
                // inner ones, so the two calls together cover both kinds of boundary.
                Rhino.Geometry.Curve[] curves = hatch.Get3dCurves(true);

                // The new curves reuse the hatch's attributes, so they get the same layer and the
                // same object properties.
                ObjectAttributes attr = hatchObjects[i].Attributes;

                for (int j = 0; j < curves.Length; ++j)
                {
                    doc.Objects.AddCurve(curves[j], attr);
                }

                Rhino.Geometry.Curve[] curves2 = hatch.Get3dCurves(false);
                for (int j = 0; j < curves2.Length; ++j)
                {
                    doc.Objects.AddCurve(curves2[j], attr);
                }

                
            }

            return Result.Success;
        }
    }
}
