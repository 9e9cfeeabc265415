using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;

namespace Corgi
{
    /// <summary>
    /// Sets the selected objects to take their display color from their material, and repeats this
    /// inside block definitions.
    /// </summary>
    public class DisplayColorByMaterial : Rhino.Commands.Command
    {
        public DisplayColorByMaterial()
        {
            Instance = this;
        }
        ///<summary>The only instance of the DisplayColorByMaterial command.</summary>
        public static DisplayColorByMaterial Instance { get; private set; }

        public override string EnglishName => "DisplayColorByMaterial";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("The {0} command will change to display color By Material.", EnglishName);
            Rhino.Input.Custom.GetObject getObjects = new Rhino.Input.Custom.GetObject();
            getObjects.SetCommandPrompt("Select objects");
            getObjects.EnablePreSelect(true, false);
            getObjects.ReferenceObjectSelect = true;
            getObjects.SubObjectSelect = false;
            getObjects.GroupSelect = true;
            getObjects.GeometryFilter = ObjectType.AnyObject;
            // At least one object is required, with no upper limit.
            getObjects.GetMultiple(1, 0);
            if (getObjects.CommandResult() != Rhino.Commands.Result.Success)
                return getObjects.CommandResult();

            ObjRef[] objRefs = getObjects.Objects();
            foreach (ObjRef objRef in objRefs)
            {
                RhinoObject rhinoObject = objRef.Object();
                displayColorByMaterial(doc, rhinoObject);
            }
            doc.Views.Redraw();
            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Recursive so that nested blocks are reached as well. Changing a definition's objects
        /// affects every instance of that block, and a definition is processed again for each
        /// selected reference to it. Always returns true.
        /// </summary>
        private bool displayColorByMaterial(Rhino.RhinoDoc doc, RhinoObject obj)
        {
            // CommitChanges is needed for the attribute change to reach the document object.
            obj.Attributes.ColorSource = ObjectColorSource.ColorFromMaterial;
            obj.CommitChanges();
            // blocks pass the setting on to their contents
            if (obj.ObjectType == ObjectType.InstanceReference)
            {
                InstanceReferenceGeometry instanceReference = obj.Geometry as InstanceReferenceGeometry;
                Guid definitionId = instanceReference.ParentIdefId;
                InstanceDefinition definition = doc.InstanceDefinitions.FindId(definitionId);
                RhinoObject[] definitionObjects = definition.GetObjects();
                for (int i = 0; i < definitionObjects.Length; i++)
                {
                    displayColorByMaterial(doc, definitionObjects[i]);
                }
            }
            return true;
        }
    }
}
