/*
 * Selects every visible, unlocked curve object, reference objects included, whose geometry is an
 * arc.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using System.Linq;


namespace Corgi
{
    public class SelArc : Command
    {
        public SelArc()
        {
            Instance = this;
        }

        public static SelArc Instance { get; private set; }
        public override string EnglishName => "SelArc";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {


            RhinoObject[] objects = null;

            var os = new ObjectEnumeratorSettings();
            os.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Curve;
            os.ReferenceObjects = true;
            os.HiddenObjects = false;
            os.VisibleFilter = true;
            os.LockedObjects = false;

            // The filter limits results to curve objects, so each geometry cast to Curve below
            // matches the requested type.
            objects = doc.Objects.FindByFilter(os);



            for (int i = 0; i < objects.Length; i++)
            {

                Curve crv = objects[i].Geometry as Curve;
                // Only arcs are added to the selection; other curves keep whatever selection state
                // they already had, and nothing is deselected.
                if (crv.IsArc())
                {
                    objects[i].Select(true);
                }
            }


            return Result.Success;
        }
    }
}
