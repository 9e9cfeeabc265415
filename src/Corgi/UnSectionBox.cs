/*
 * Deletes clipping planes tagged as a section box: objects whose user string Name equals
 * SectionBox are looked up, and only those of clip-plane type are removed.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
namespace Corgi
{
    public class UnSectionBox : Rhino.Commands.Command
    {
        public UnSectionBox()
        {
            Instance = this;
        }

        ///<summary>The only instance of the UnSectionBox command.</summary>
        public static UnSectionBox Instance
        {
            get;private set;
        }

        public override string EnglishName => "UnSectionBox";


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string key = "Name";
            string value = "SectionBox";
            RhinoObject[] Objects = doc.Objects.FindByUserString(key, value, true);
            ObjectType clipPlaneType = Rhino.DocObjects.ObjectType.ClipPlane;
            foreach (RhinoObject rhObj in Objects)
            {
                if (rhObj.ObjectType == clipPlaneType)
                {
                    // Both flags are passed as true; other object types carrying the same tag are
                    // left in place.
                    doc.Objects.Delete(rhObj, true, true);
                }
            }
            return Rhino.Commands.Result.Success;
        }

    }
}
