/*
 * Selects every object whose user string "Name" equals "Arrow", then redraws the views.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects.Tables;
using Rhino.DocObjects;
using System;
using Rhino.Geometry;

namespace Corgi
{
    public class SelArrow : Command
    {
        public SelArrow()
        {
            Instance = this;
        }

        public static SelArrow Instance { get; private set; }
        public override string EnglishName => "SelArrow";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            string key = "Name";
            string value = "Arrow";


            // The true argument makes the value match case-sensitive.
            RhinoObject[] objects = doc.Objects.FindByUserString(key, value, true);
            Guid[] guids = new Guid[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                guids[i] = objects[i].Id;
            }

            // The ids are gathered first so that all matches are selected in one call.
            doc.Objects.Select(guids);




            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
