/*
 * Builds a section box of clipping planes around picked geometry in the active view. The
 * selection's bounding box is computed aligned to the active construction plane, and its eight
 * corners are mapped back into world space. A plane is placed on each of the six faces, centred on
 * the face and pushed one millimetre outward. The six clipping planes are added as one named group
 * that clips only the active viewport, with redraw switched off during the work and restored at
 * the end.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Display;
using System;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Input;

namespace Corgi
{
  public class SectionBox : Command
  {
    public SectionBox()
    {
      Instance = this;
    }

    //<summary>The only instance of the SectionBox command.</summary>
    public static SectionBox Instance { get; private set; }

    public override string EnglishName => "SectionBox";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      RhinoView view = doc.Views.ActiveView;
      Plane draftingPlane = view.MainViewport.ConstructionPlane();
      ObjRef[] rhObjects;
      Result rc = RhinoGet.GetMultipleObjects("select geometry", false, ObjectType.AnyObject, out rhObjects);
      // Cancelling the pick returns before redraw is disabled, so redraw is left untouched.
      if (rc != Result.Success)
        return rc;
      doc.Views.RedrawEnabled = false;

      // oneMM is one millimetre in model units, for example 0.001 in a metre model or 1 in a
      // millimetre model.
      double oneMM = RhinoMath.UnitScale(UnitSystem.Millimeters, RhinoDoc.ActiveDoc.ModelUnitSystem);
      // Each box is computed in construction-plane coordinates, so the union is aligned to that
      // plane rather than to the world axes.
      BoundingBox bbox = rhObjects[0].Geometry().GetBoundingBox(draftingPlane);
      for (int i = 1; i < rhObjects.Length; i++)
      {
        BoundingBox lbbox = rhObjects[i].Geometry().GetBoundingBox(draftingPlane);
        bbox.Union(lbbox);
      }

      // Mapping WorldXY to the construction plane turns those plane coordinates back into world
      // points.
      Transform xform = Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, draftingPlane);
      Point3d[] corners = bbox.GetCorners();
      for (int i = 0; i < corners.Length; i++)
      {
          corners[i].Transform(xform);
      }

      // GetCorners numbers the bottom face 0 to 3 and the corners above them 4 to 7. These
      // distances are therefore the box's extents along the plane's x, y and z.
      double dx = corners[0].DistanceTo(corners[1]);
      double dy = corners[0].DistanceTo(corners[3]);
      double dz = corners[0].DistanceTo(corners[4]);
      // Each clipping plane is given u and v sizes of delta, a quarter of the smallest extent; a
      // box of 8 by 4 by 2 gives 0.5.
      double delta = Math.Min(dz, Math.Min(dx, dy));
      delta *= 0.25;
      Guid[] clippingPlaneIds = new Guid[6];
      Plane[] planes = new Plane[6];
      // The faces, in order, are low y, high x, high y, low x, bottom and top. Each plane is built
      // from three corners of its face and then recentred on that face below.
      planes[0] = new Plane(corners[1], corners[0], corners[5]);
      planes[1] = new Plane(corners[2], corners[1], corners[6]);
      planes[2] = new Plane(corners[3], corners[2], corners[7]);
      planes[3] = new Plane(corners[0], corners[3], corners[4]);
      planes[4] = new Plane(corners[0], corners[1], corners[3]);
      planes[5] = new Plane(corners[7], corners[6], corners[4]);

      planes[0].Origin = (corners[0] + corners[1] + corners[4] + corners[5]) / 4.0;      
      planes[1].Origin = (corners[1] + corners[2] + corners[5] + corners[6]) / 4.0;
      planes[2].Origin = (corners[2] + corners[3] + corners[6] + corners[7]) / 4.0;
      planes[3].Origin = (corners[3] + corners[0] + corners[7] + corners[4]) / 4.0;
      planes[4].Origin = (corners[0] + corners[1] + corners[2] + corners[3]) / 4.0;
      planes[5].Origin = (corners[4] + corners[5] + corners[6] + corners[7]) / 4.0;

      // Each vector runs across the box away from its face; v0, for example, goes from low y
      // toward high y for the low-y face. Negating it and scaling by oneMM moves every origin one
      // millimetre outward.
      Vector3d v0 = corners[2] - corners[1];
      Vector3d v1 = corners[3] - corners[2];
      Vector3d v2 = corners[0] - corners[3];
      Vector3d v3 = corners[1] - corners[0];
      Vector3d v4 = corners[4] - corners[0];
      Vector3d v5 = corners[3] - corners[7];
      v0.Unitize();
      v1.Unitize();
      v2.Unitize();
      v3.Unitize();
      v4.Unitize();
      v5.Unitize();
      v0 *= -oneMM;
      v1 *= -oneMM;
      v2 *= -oneMM;
      v3 *= -oneMM;
      v4 *= -oneMM;
      v5 *= -oneMM;
      planes[0].Origin += v0;
      planes[1].Origin += v1;
      planes[2].Origin += v2;
      planes[3].Origin += v3;
      planes[4].Origin += v4;
      planes[5].Origin += v5;

      // Let's add a group here here before we create the viewports!!!!
        int idx = doc.Groups.Add();
        // All six planes share these attributes: they join one new group, are named SectionBox and
        // carry a Name user string with the same value.
        ObjectAttributes objAttributes = new ObjectAttributes();
        objAttributes.AddToGroup(idx);
        objAttributes.Name = "SectionBox";
        string k = "Name", v = "SectionBox";
        objAttributes.SetUserString(k, v);

      // Only the active viewport is listed, so other views are not clipped by these planes.
      Guid[] vpID = new Guid[] { view.ActiveViewportID };
      clippingPlaneIds[0] = doc.Objects.AddClippingPlane(planes[0], delta, delta, vpID, objAttributes);
      clippingPlaneIds[1] = doc.Objects.AddClippingPlane(planes[1], delta, delta, vpID, objAttributes);
      clippingPlaneIds[2] = doc.Objects.AddClippingPlane(planes[2], delta, delta, vpID, objAttributes);
      clippingPlaneIds[3] = doc.Objects.AddClippingPlane(planes[3], delta, delta, vpID, objAttributes);
      clippingPlaneIds[4] = doc.Objects.AddClippingPlane(planes[4], delta, delta, vpID, objAttributes);
      clippingPlaneIds[5] = doc.Objects.AddClippingPlane(planes[5], delta, delta, vpID, objAttributes);

      doc.Views.RedrawEnabled = true;
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}
