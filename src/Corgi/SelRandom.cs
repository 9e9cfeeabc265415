/*
 * Lets the user pick any objects, including sub-objects and whole groups, then hands the document
 * and the completed GetObject to a Form1 window.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using System.Windows.Forms;

namespace Corgi
{
    public class SelRandom : Rhino.Commands.Command
    {
        public SelRandom()
        {
            Instance = this;
        }

        ///<summary>The only instance of the SelRandom command.</summary>
        public static SelRandom Instance
        {
            get;private set;
        }

        public override string EnglishName => "SelRandom";


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            GetObject go = new GetObject();
            go.SetCommandPrompt("select objects");
            go.GeometryFilter = Rhino.DocObjects.ObjectType.AnyObject;
            go.GroupSelect = true;
            go.SubObjectSelect = true;
            go.EnableClearObjectsOnEntry(false);
            go.DeselectAllBeforePostSelect = false;
            go.GetMultiple(1, 0);

            if (go.CommandResult() != Result.Success)
            {
                return go.CommandResult();
            }

            // Application.Run starts a Windows Forms message loop for the form and returns only
            // after the form closes, so the command reports Success afterwards whatever the form
            // did.
            Application.Run(new Form1(doc, go));

            return Result.Success;
        }




    }
}
