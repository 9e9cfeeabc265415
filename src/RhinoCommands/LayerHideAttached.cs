using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.Display;

namespace RhinoCommands
{
    public class LayerHideAttached : Rhino.Commands.Command
    {
        public LayerHideAttached()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        private static LayerHideAttached _instance;
        /// <summary>The only instance of this command.</summary>
        public static LayerHideAttached Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "LayerHideAttached"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ObjRef obj_ref;
            Result rc = RhinoGet.GetOneObject("Select object", true, ObjectType.AnyObject, out obj_ref);
            if (rc != Result.Success)
                return rc;
            RhinoObject obj = obj_ref.Object();
            if (obj == null)
                return Result.Failure;
            int layer_index = obj.Attributes.LayerIndex;
            Layer layer = doc.Layers[layer_index];
            // Only reference layers are acted on. For a layer of the document's own model nothing
            // is hidden, yet the command still reports success.
            if(layer.IsReference)
            {
                Guid layerGuid = layer.Id;
                Guid parentGuid = getParent(layer);
                // Climb ParentLayerId until it is Guid.Empty, so the layer hidden is the top-level
                // ancestor. A reference layer with no parent hides itself.
                while (parentGuid != Guid.Empty)
                {
                    layerGuid = parentGuid;
                    layer = doc.Layers.FindId(layerGuid);
                    parentGuid = getParent(layer);
                }

                // Hiding the root layer hides the whole reference layer tree that holds the picked
                // object.
                doc.Layers.FindId(layerGuid).IsVisible = false;
            }
    
            return Result.Success;
        }

        private Guid getParent(Layer childLayer)
        {
            return childLayer.ParentLayerId;
        }

    }
}
