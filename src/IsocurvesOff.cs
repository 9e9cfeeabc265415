namespace Corgi
{
    using System;
    using Rhino;
    using Rhino.Commands;
    using Rhino.DocObjects;
    using Rhino.Input.Custom;
    using Rhino.Geometry;

    public class IsocurvesOff : Command
    {
        public IsocurvesOff()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the IsocurvesOff command.
        /// </summary>
        public static IsocurvesOff Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "IsocurvesOff"; }
        }

        /// <summary>
        /// Turns off isocurves on the picked objects and, for block instances, on the objects
        /// inside their definitions.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("The {0} command will turn off isocurve display.", EnglishName);

            GetObject go = new GetObject();
            go.SetCommandPrompt("Select objects");
            // Reference objects can be picked too, and picking one member of a group selects the
            // whole group.
            go.ReferenceObjectSelect = true;
            go.SubObjectSelect = false;
            go.GroupSelect = true;
            go.GeometryFilter = Rhino.DocObjects.ObjectType.AnyObject;
            // Requires at least one object, with no upper limit.
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Rhino.Commands.Result.Success)
                return go.CommandResult();

            ObjRef[] objrefs = go.Objects();
            foreach( ObjRef objref in objrefs)
            {
                RhinoObject rhinoobject = objref.Object();
                wireDensityOff(doc, rhinoobject);
            }

            doc.Views.Redraw();

            return Result.Success;
        }

        private bool wireDensityOff(RhinoDoc doc, RhinoObject obj)
        {
            // A wire density of -1 means no isocurves. CommitChanges makes the changed attributes
            // take effect on the object.
            obj.Attributes.WireDensity = -1;
            obj.CommitChanges();

            if (obj.ObjectType == ObjectType.InstanceReference)
            {
                InstanceReferenceGeometry iref = obj.Geometry as InstanceReferenceGeometry;
                Guid idefId = iref.ParentIdefId;
                // Changing definition objects affects every instance of that block. Nested blocks
                // are reached through the recursive call.
                InstanceDefinition idef = doc.InstanceDefinitions.FindId(idefId);
                RhinoObject[] idefObjects = idef.GetObjects();
                for (int i = 0; i < idefObjects.Length; ++i)
                {
                    wireDensityOff(doc, idefObjects[i]);
                }
            }

            return true;
        }
    }
}
