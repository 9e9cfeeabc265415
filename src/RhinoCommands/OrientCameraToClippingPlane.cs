using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace RhinoCommands
{
  public class OrientCameraToClippingPlane : Command
  {
    public OrientCameraToClippingPlane()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      _instance = this;
    }

    private static OrientCameraToClippingPlane _instance;
    

    public static OrientCameraToClippingPlane Instance
    {
      get
      {
        return _instance;
      }
    }
     
    ///// <returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get { return "OrientCameraToClippingPlane"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go = new GetObject();
      go.SetCommandPrompt("Select clipping plane");
      go.ReferenceObjectSelect = true;
      go.SubObjectSelect = true;
      go.GroupSelect = false;
      go.GeometryFilter = Rhino.DocObjects.ObjectType.ClipPlane;
      // Exactly one clipping plane is required.
      go.GetMultiple(1, 1);
      if (go.CommandResult() != Rhino.Commands.Result.Success)
            return go.CommandResult();

      ClippingPlaneObject cpo = go.Object(0).Object() as ClippingPlaneObject;
      var cps = go.Object(0).ClippingPlaneSurface();
      var cplane = cps.Plane;
      var vp = doc.Views.ActiveView.ActiveViewport;
      // Turn on clipping for the active viewport first, so the plane cuts the view the camera is
      // moved in.
      cpo.AddClipViewport(vp, true);
      // The camera sits 700 model units along the plane's Z axis and aims at its origin. It looks
      // back along the plane normal.
      vp.SetCameraLocations(cplane.PointAt(0, 0, 700), cplane.Origin);
      return Result.Success;
    }
  }
}
