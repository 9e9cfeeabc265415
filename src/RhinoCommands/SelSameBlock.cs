/*
 * Selects every reference to each block definition used by the picked block instances. Definition
 * Ids are gathered first without repeats, so each definition is looked up and walked once.
 * Instance is set by the constructor through its private setter.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Collections.Generic;

namespace RhinoCommands
{
    public class SelSameBlock : Command
    {
        public SelSameBlock()
        {
            Instance = this;
        }

        public static SelSameBlock Instance
        {
            get; private set;
        }

        ///// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "SelSameBlock"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Select blocks");
            go.ReferenceObjectSelect = true;
            go.SubObjectSelect = false;
            go.GroupSelect = true;
            go.GeometryFilter = Rhino.DocObjects.ObjectType.InstanceReference;
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            List<Guid> block_guids = new List<Guid>();
            for(int i=0; i< go.ObjectCount; i++)
            {
                var ro = go.Object(i).Object();
                if (ro != null)
                {
                    // ParentIdefId names the definition this instance was placed from; e.g. three
                    // picked copies of one block add a single Id.
                    var iir = go.Object(i).Object().Geometry as InstanceReferenceGeometry;
                    Guid idefId = iir.ParentIdefId;
                    if (!block_guids.Contains(idefId))
                    {
                        block_guids.Add(idefId);
                    }
                }
                
            }

            for(int i=0; i<block_guids.Count; i++)
            {
                // Every reference found for each definition is selected, whether or not it was
                // among the picked objects.
                InstanceDefinition idef  = doc.InstanceDefinitions.FindId(block_guids[i]);
                InstanceObject[] block_refs = idef.GetReferences(1);
                for(int k=0; k < block_refs.Length; k++)
                {
                    block_refs[k].Select(true);
                }
            }

            // Redraw so the added selection becomes visible.
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
