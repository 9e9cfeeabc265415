/*
 * Removes the points of a point cloud that lie inside a closed polysurface, carrying colours over
 * to the points that remain. After one cloud and one brep are picked, each point is tested with
 * IsPointInside. Survivors are copied into a new cloud, which replaces the original object, and
 * the number of removed points is printed.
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

namespace Corgi
{
  public class PointCloudDeleteInside : Command
  {
    public PointCloudDeleteInside()
    {
      Instance = this;
    }

    ///<summary>The only instance of the PointCloudDeleteInside command.</summary>
    public static PointCloudDeleteInside Instance { get; private set; }

    public override string EnglishName => "pointCloudDeleteInside";

    #region pointCloudDeleteInside
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go1 = new GetObject();
      go1.SetCommandPrompt("select a pointCloud");
      go1.GeometryFilter = ObjectType.PointSet;
      go1.GroupSelect = false;
      go1.SubObjectSelect = false;
      go1.EnableClearObjectsOnEntry(false);
      go1.DeselectAllBeforePostSelect = true;
      var or1 = go1.Get();
      // Cancelling or failing either pick ends the command with the picker's result before any
      // geometry is read.
      if (go1.CommandResult() != Result.Success)
        return go1.CommandResult();

      var src = go1.Object(0).Object();
      var srcGuid = go1.Object(0).ObjectId;
      var pc = (PointCloud)src.Geometry;

      var go2 = new GetObject();
      go2.SetCommandPrompt("select a closed Polysurface");
      go2.GeometryFilter = ObjectType.Brep;
      go2.GroupSelect = false;
      go2.SubObjectSelect = false;
      go2.DeselectAllBeforePostSelect = false;
      var or2 = go2.Get();
      if (go2.CommandResult() != Result.Success)
        return go2.CommandResult();

      var polysrc = go2.Object(0).Object();
      var polyBrep = (Brep)polysrc.Geometry;

      RhinoApp.WriteLine("threads processing");

      bool pdHasColor = pc.ContainsColors;
      Point3d[] ptsPc = pc.GetPoints();
      Color[] colPc = pc.GetColors();

      var ptsDelInPc = new List<Point3d>();
      var colDelInPc = new List<Color>();

      double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
      // With strictlyIn true, a point lying on the surface within tolerance does not count as
      // inside, so it is kept.
      bool strictlyIn = true;// if FALSE, include points ontop of polysurface

      var delPts = new List<int>();

      // The point and colour lists grow in step, so index i in one matches index i in the other
      // when the cloud has colours. delPts is only used for the removal count.
      for (int i = 0; i < ptsPc.Length; i++)
      {
        if (!polyBrep.IsPointInside(ptsPc[i], tol, strictlyIn))
        {
          ptsDelInPc.Add(ptsPc[i]);
          if (pdHasColor)
            colDelInPc.Add(colPc[i]);
        }
        else
          delPts.Add(i);
      }

      // Colours are reapplied by index because the new cloud is built from positions alone. A
      // cloud without colours gets none.
      var new_pc = new PointCloud(ptsDelInPc);
      if (pdHasColor)
        for (int i = 0; i < new_pc.Count; i++)
          new_pc[i].Color = colDelInPc[i];
      RhinoDoc.ActiveDoc.Objects.Replace(srcGuid, new_pc);
      RhinoApp.WriteLine("clipped " + delPts.Count + " points");
      return Result.Success;
    }
    #endregion
  }
}
