/*
 * Removes the active viewport from the clip list of each selected clipping plane. A plane that
 * belongs to the current document is changed directly. A plane that comes from a
 * worksession-attached model is changed inside that model instead: the model is opened headless,
 * edited and written back to its own file. When at least one attached plane was edited, the
 * current document is reopened from its path and a scripted Worksession command is run.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input.Custom;

namespace Corgi
{
    [CommandStyle(Style.ScriptRunner)]
    public class DisableAttachedClippingPlane : Command
    {
        public DisableAttachedClippingPlane()
        {
            Instance = this;
        }

        ///<summary>The only instance of the DisableAttachedClippingPlane command.</summary>
        public static DisableAttachedClippingPlane Instance
        {
            get; private set;
        }

        public override string EnglishName => nameof(DisableAttachedClippingPlane);

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            var view = doc.Views.ActiveView;

            ObjRef[] clobjects;
            // Only clipping planes can be picked, and an empty pick is not accepted. Any result
            // other than success ends the command with that same result.
            Result ResultGetClippingPlane = RhinoGet.GetMultipleObjects("select geometry", false, ObjectType.ClipPlane, out clobjects);
            if (ResultGetClippingPlane != Result.Success || clobjects == null)
            {
                return ResultGetClippingPlane;
            }

            Worksession worksession = null;
            for (int i = 0; i < clobjects.Length; ++i)
            {
                if (clobjects[i].Object().IsReference)
                {
                    uint modelSerialNumber = ((ModelComponent)clobjects[i].Object()).ReferenceModelSerialNumber;
                    // The worksession is fetched only once an attached plane is found. A non-null
                    // value afterwards tells the code below that the reopen step must run.
                    if (worksession == null) worksession = doc.Worksession;
                    string[] modelPaths = worksession.ModelPaths;

                    string strRef = doc.Worksession.ModelPathFromSerialNumber(modelSerialNumber);
                    // The attached model is opened as a separate headless document, and the plane
                    // is looked up there by the same object id it has in the current document.
                    RhinoDoc rhdoc = RhinoDoc.OpenHeadless(strRef);

                    RhinoObject rhobj = rhdoc.Objects.FindId(clobjects[i].ObjectId);

                    Rhino.Geometry.ClippingPlaneSurface clpl = rhobj.Geometry as Rhino.Geometry.ClippingPlaneSurface;

                    var rhView = rhdoc.Views.Find(view.MainViewport.Id);
                    var rhActiveView = rhdoc.Views.Find(view.ActiveViewportID);
                    var rhViews = rhdoc.Views.GetViewList(true, false);


                    // Views of the headless document are matched to the current active viewport by
                    // name, and each match is removed from the plane's clip list.
                    for (int j = 0; j < rhViews.Length; ++j)
                    {
                        if (rhViews[j].MainViewport.Name == view.ActiveViewport.Name)
                        {
                            clpl.RemoveClipViewportId(rhViews[j].MainViewport.Id);
                        }
                    }

                    // The current document's active viewport id is also removed directly, for the
                    // case where that id is listed.
                    bool resultClip = clpl.RemoveClipViewportId(view.ActiveViewportID);
                    rhobj.CommitChanges();

                    Rhino.FileIO.FileWriteOptions writeOptions = new Rhino.FileIO.FileWriteOptions();
                    writeOptions.SuppressDialogBoxes = true;
                    // Dialogs are suppressed so writing back to the attached file needs no user
                    // input. The headless document is disposed right after the write.
                    bool ok = rhdoc.Write3dmFile(strRef, writeOptions);
                    rhdoc.Dispose();
                }
                else
                {
                    ((ClippingPlaneObject)clobjects[i].Object()).RemoveClipViewport(view.ActiveViewport, true);
                }
                
            }

            if (worksession != null)
            {
                bool abort = false;
                // The current document is reopened from its own path only after every attached
                // file in the selection has been written.
                RhinoDoc.Open(doc.Path, out abort);

                worksession = doc.Worksession;
                string strSub = string.Format("_-Worksession R Enter Enter");
                Rhino.RhinoApp.RunScript(strSub, false);
            }

            // Redraw is re-enabled and forced so the changed clipping shows in the views.
            doc.Views.RedrawEnabled = true;
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
