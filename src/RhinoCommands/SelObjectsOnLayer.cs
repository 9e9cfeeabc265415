/*
 * Selects every object on any layer that holds at least one picked object, then passes those
 * objects' Ids to the Corgi_HiddenSelectByID command through its static SelObjects queue and runs
 * that command by name. The layer indexes are collected into a set first, so each layer is
 * searched once however many picked objects share it. The queue must be filled before RunScript,
 * since the scripted command starts right away.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.Display;

namespace RhinoCommands
{
    public class SelObjectsOnLayer : Command
    {
        public SelObjectsOnLayer()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        private static SelObjectsOnLayer _instance;
        /// <summary>The only instance of this command.</summary>
        public static SelObjectsOnLayer Instance
        {
            get
            {
                return _instance;
            }
        }

        ///// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "SelObjectsOnLayer"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var go = new GetObject();
            go.SetCommandPrompt("Select objects");
            // Objects already selected before the command count as the pick, and the prompt can
            // still add more.
            go.EnablePreSelect(true, true);
            go.ReferenceObjectSelect = true;
            go.SubObjectSelect = true;
            go.GroupSelect = false;
            go.GeometryFilter = Rhino.DocObjects.ObjectType.AnyObject;
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Rhino.Commands.Result.Success) return go.CommandResult();

            // The set drops repeats; e.g. five picks spread over two layers leave two indexes.
            HashSet<int> layer_indexes = new HashSet<int>();
            foreach (var objref in go.Objects())
            {
                int layerIndex = objref.Object().Attributes.LayerIndex;
                if (!layer_indexes.Contains(layerIndex))
                {
                    layer_indexes.Add(layerIndex);
                }
            }

            foreach (int layer_index in layer_indexes)
            {
                // A layer may hold no objects, so empty or null results are skipped.
                var objs = doc.Objects.FindByLayer(doc.Layers[layer_index]);
                if (objs == null || objs.Length < 1)
                {
                    continue;
                }
                for (int i = 0; i < objs.Length; i++) objs[i].Select(true);
            }

            // A second pass over the same layers gathers the Ids of all their objects, in layer
            // order, for the queue.
            List<Guid> IDList = new List<Guid>();

            foreach (int layer_index in  layer_indexes)
            {
                var objs = doc.Objects.FindByLayer(doc.Layers[layer_index]);
                if (objs == null || objs.Length < 1)
                {
                    continue;
                }
                foreach(RhinoObject rObj in objs)
                {
                    IDList.Add(rObj.Id);
                }
            }

            Corgi_HiddenSelectByID.SelObjects = new ConcurrentQueue<Guid>(IDList);

            // False turns off echo of the scripted command on the command line.
            RhinoApp.RunScript("Corgi_HiddenSelectByID", false);

            // Redraw so the new selection shows in every view.
            doc.Views.Redraw();
            return Rhino.Commands.Result.Success;
        }
    }
}
