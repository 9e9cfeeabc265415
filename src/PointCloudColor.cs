/*
 * Bakes colours from image textures onto point clouds. Each point that projects along the world Z
 * axis onto a picked surface takes the diffuse-texture colour at that spot. The user picks one or
 * more point clouds, then one or more textured breps, and every cloud is tested against every brep
 * in turn. A point hit by several breps keeps the colour from the last one. Each cloud is written
 * back to the document after all breps have been tried.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Drawing;
using Rhino.Geometry.Intersect;
using Rhino.Render;
using Rhino.Display;

namespace Corgi
{
  public class PointCloudColor : Command
  {
    public PointCloudColor()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a reference of some kind to the
      // currently executing command.
      Instance = this;
    }

    ///<summary>The only instance of the PointCloudColor command.</summary>
    public static PointCloudColor Instance { get; private set; }

    public override string EnglishName => "PointCloudColor";

    #region Bake color with "ProjectPointsToBreps" method
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go1 = new GetObject();
      go1.SetCommandPrompt("select pointClouds");
      go1.GeometryFilter = ObjectType.PointSet;
      go1.GroupSelect = false;
      go1.SubObjectSelect = false;
      go1.EnableClearObjectsOnEntry(false);
      go1.DeselectAllBeforePostSelect = true;
      var orP = go1.GetMultiple(1, 0);

      var go2 = new GetObject();
      go2.SetCommandPrompt("select images");
      go2.GeometryFilter = ObjectType.Brep;
      go2.GroupSelect = false;
      go2.SubObjectSelect = false;
      go2.DeselectAllBeforePostSelect = false;
      var orI = go2.GetMultiple(1, 0);

      for (int i = 0; i < go1.ObjectCount; i++)
      {
        var src = go1.Object(i).Object();
        var srcGuid = go1.Object(i).ObjectId;
        var pc = (PointCloud)src.Geometry;

        for (int j = 0; j < go2.ObjectCount; j++)
        {
          var picSrc = go2.Object(j).Object();
          var brep = (Brep)picSrc.Geometry;
          var material = picSrc.GetMaterial(true);
          var basicMat = RenderMaterial.CreateBasicMaterial(material, doc);
          // If the brep's material yields no basic render material, or has no diffuse texture, a
          // message is printed and that brep is skipped. Points keep whatever colour they already
          // had.
          if (basicMat == null)
          {
            RhinoApp.WriteLine("no render material");
            continue;
          }
          var slotName = basicMat.TextureChildSlotName(RenderMaterial.StandardChildSlots.Diffuse);
          var rTexture = basicMat.FindChild(slotName) as RenderTexture;
          if (rTexture == null)
          {
            RhinoApp.WriteLine("no diffuse texture");
            continue;
          }
          using (var evaluator = rTexture.CreateEvaluator(RenderTexture.TextureEvaluatorFlags.Normal))
          {
            evaluator.Initialize();

            var fake_normal = new Vector3d(0, 0, 0);
            // Only the first surface of the brep supplies the parameter domain. That domain scales
            // surface parameters into the 0 to 1 range the texture evaluator reads.
            var u0 = brep.Surfaces[0].Domain(0).Min;
            var u1 = brep.Surfaces[0].Domain(0).Max;
            var v0 = brep.Surfaces[0].Domain(1).Min;
            var v1 = brep.Surfaces[0].Domain(1).Max;

            // projection
            var theBreps = new List<Brep>();
            theBreps.Add(brep);
            Point3d[] p;
            int[] hits;
            // Points are projected along world Z at model tolerance. hits[l] is the cloud index of
            // the point that produced p[l], so the loop below can colour the source point.
            p = Intersection.ProjectPointsToBrepsEx(theBreps, pc.GetPoints(), Vector3d.ZAxis, doc.ModelAbsoluteTolerance, out hits);

            // get color
            for (int l = 0; l < p.Length; l++)
            {
              double cu_0, cv_0;
              // The lookup uses the closest point on the first surface to the original cloud
              // point, not the projected point. For example, a u domain of 0..10 with cu_0 = 2.5
              // gives texture u 0.25.
              brep.Surfaces[0].ClosestPoint(pc[hits[l]].Location, out cu_0, out cv_0);
              var uv = new Rhino.Geometry.Point3d((cu_0 - u0) / (u1 - u0), (cv_0 - v0) / (v1 - v0), 0);
              var col = evaluator.GetColor(uv, fake_normal, fake_normal);
              pc[hits[l]].Color = col.AsSystemColor();
            }
            evaluator.Dispose();
          }
        }
        // The cloud, with its point colours set, replaces the original object under the same id.
        doc.Objects.Replace(srcGuid, pc);
      }

      return Result.Success;
    }
    #endregion
  }
}
