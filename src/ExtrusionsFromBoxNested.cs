/*
 * A Rhino command that asks the user for objects and swaps breps for box extrusions wherever the
 * swap keeps the volume. Selected breps are replaced in the document, while selected block
 * references have their definitions rebuilt, recursing into nested blocks first. For each brep, a
 * box is fitted in the plane of its first face. It is used only when its volume is within 0.1% of
 * the brep's. Non-planar first faces or failed extrusions leave the brep as it was.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;

namespace Corgi
{
    public class ExtrusionsFromBoxNested : Command
    {
        public ExtrusionsFromBoxNested()
        {
            Instance = this;
        }

        ///<summary>The only instance of the ExtrusionsFromBoxNested command.</summary>
        public static ExtrusionsFromBoxNested Instance { get; private set; }
        public override string EnglishName => "ExtrusionsFromBoxNested";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("replace Breps with Extrusions");

            var go = new GetObject();
            go.SetCommandPrompt("Select objects");
            go.ReferenceObjectSelect = true;
            go.SubObjectSelect = false;
            go.GroupSelect = true;
            go.GeometryFilter = ObjectType.AnyObject;
            // At least one object is required, and zero as the maximum puts no upper limit on the
            // count.
            go.GetMultiple(1, 0);

            // A cancelled or failed pick returns its own result before anything is changed.
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            var rhObjRefs = go.Objects();

            foreach (var rhObjRef in rhObjRefs)
            {
                var rhObj = rhObjRef.Object();
                // first convert boxes to extrusions in blocks
                if (rhObj.ObjectType == ObjectType.InstanceReference)
                {
                    // An object has one type, so at most one of these two branches runs per
                    // selection.
                    boxExtrusionFromBlock(doc, rhObj);
                }

                if (rhObj.ObjectType == ObjectType.Brep)
                {
                    boxExtrusionFromBrep(doc, rhObj);
                }

            }
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Result.Success;
        }

        /// <summary>
        /// Rebuilds the whole definition from two parallel lists, with one geometry and one
        /// attribute entry per definition object in GetObjects order, so ModifyGeometry pairs them
        /// correctly.
        /// </summary>
        bool boxExtrusionFromBlock(RhinoDoc doc, RhinoObject obj)
        {
            // check if the contained breps can be converted to box extrusions
            var ref_geo = obj.Geometry as InstanceReferenceGeometry;

            // get the definition of the block
            var guid = ref_geo.ParentIdefId;
            var idef = doc.InstanceDefinitions.FindId(guid);
            var geos = idef.GetObjects();
            var idx = idef.Index;

            List<GeometryBase> geoList = new List<GeometryBase>();
            List<ObjectAttributes> attrList = new List<ObjectAttributes>();

            for (int i = 0; i < geos.Length; i++)
            {
                // recursion
                if (geos[i].ObjectType == ObjectType.InstanceReference)
                {
                    // The nested definition is rewritten first. The reference itself then falls
                    // through and is kept unchanged below.
                    boxExtrusionFromBlock(doc, geos[i]);
                }

                if (geos[i].ObjectType == ObjectType.Brep)
                {
                    GeometryBase geo;
                    ObjectAttributes attr;

                    // The return value is ignored because the outputs already hold the original
                    // brep when conversion fails.
                    boxExtrusionFromBrepBlock(doc, geos[i], out geo, out attr);
                    geoList.Add(geo);
                    attrList.Add(attr);
                    // Skips the default add so each object contributes exactly one entry.
                    continue;
                }
                
                geoList.Add(geos[i].Geometry);
                attrList.Add(geos[i].Attributes);
            }

            doc.InstanceDefinitions.ModifyGeometry(idef.Index, geoList, attrList);
            
            return true;
        }

        // just return the box extrusion
        bool boxExtrusionFromBrepBlock(RhinoDoc doc, RhinoObject obj, out GeometryBase geo, out ObjectAttributes attr)
        {
            // Outputs default to the original geometry before any early return, so callers always
            // get something to store.
            geo = obj.Geometry;
            attr = obj.Attributes;

            var brep = obj.Geometry as Brep;

            Plane pl;
            bool success = brep.Faces[0].TryGetPlane(out pl);
            if (!success)
            {
                return false;
            }
            // need a bounding box in the right plane
            Box box;
            // Measuring in the face plane gives a tight, rotated box for a brep whose edges do not
            // follow the world axes.
            var bb = brep.GetBoundingBox(pl, out box);

            // make a box
            var boxEx = Extrusion.CreateBoxExtrusion(box, true);
            if (boxEx == null)
            {
                return false;
            }

            // check the delta vol
            var vol0 = brep.GetVolume();
            var vol1 = boxEx.ToBrep().GetVolume();
            // The 0.001 offsets keep the ratio defined for zero volume. For example, vol0 = 1000
            // and vol1 = 1000.5 give a delta of about 0.0005, which passes.
            var delta = Math.Abs((vol1 + 0.001) / (vol0 + 0.001) - 1);

            // threshold
            if (delta < 0.001)
            {
                geo = boxEx;
                attr = obj.Attributes;
            }

            return true;
        }

        bool boxExtrusionFromBrep(RhinoDoc doc, RhinoObject obj)
        {
            var brep = obj.Geometry as Brep;

            Plane pl;
            bool success = brep.Faces[0].TryGetPlane(out pl);
            if (!success)
            {
                return false;
            }
            // need a bounding box in the right plane
            Box box;
            var bb = brep.GetBoundingBox(pl, out box);

            // make a box
            var boxEx = Extrusion.CreateBoxExtrusion(box, true);
            if (boxEx == null)
            {
                return false;
            }
            
            // check the delta vol
            var vol0 = brep.GetVolume();
            var vol1 = boxEx.ToBrep().GetVolume();
            var delta = Math.Abs((vol1 + 0.001) / (vol0 + 0.001) - 1);

            // threshold
            if (delta < 0.001)
            {
                // Replace keeps the object's id and attributes, and its result is not checked.
                var repSuccess = doc.Objects.Replace(obj.Id, boxEx);
            }

            // True means a box could be built, not that the brep was replaced.
            return true;
        }

    }
}
