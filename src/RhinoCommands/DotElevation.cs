/*
 * Labels chosen points with text dots that show their height above a base point, converted to
 * feet. The base point is kept in a field, so it persists between runs of the single command
 * instance and starts at the world origin. Points are asked for twice. The first prompt only
 * decides whether to continue, and dots are made only for the points picked in the second prompt.
 * All dots go into one new group on the current layer.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using System.Collections.Generic;

namespace RhinoCommands
{
    public class DotElevation : Command
    {
        static DotElevation _instance;
        /// <summary>
        /// Unset marks that no base point has been set yet in this session.
        /// </summary>
        Point3d basePt = Point3d.Unset;

        public DotElevation()
        {
            _instance = this;
        }

        ///<summary>The only instance of the DotElevation command.</summary>
        public static DotElevation Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "DotElevation"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
      
            // get unit scale factor
            double unitScale =  RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Feet);

            //base point setup
            if(basePt == Point3d.Unset)
            {
                basePt = Point3d.Origin;
            }


            // select base pt
            Point3d basePtTemp = Point3d.Unset;
            // Nothing is accepted here, so when the value stays Unset the previous base point (or
            // the origin) is kept.
            RhinoGet.GetPoint("Select Base Point", true, out basePtTemp);

            if(basePtTemp != Point3d.Unset)
            {
                basePt = basePtTemp;
            }



            // Select points for relative elevation
            GetObject go = new GetObject();
            go.SetCommandPrompt("Select Points For Relative Elevation");
            go.ReferenceObjectSelect = true;
            go.SubObjectSelect = true;
            go.GroupSelect = true;
            go.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
            go.GetMultiple(1, 0);


            //handle Cancel
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();


            //gather points
            List<Point3d> selectedPoints = new List<Point3d>();

            // select want elevation for
            Rhino.DocObjects.ObjRef[] objrefs;
            Rhino.Commands.Result res = RhinoGet.GetMultipleObjects("Select point", false, Rhino.DocObjects.ObjectType.Point, out objrefs);

            //handle Cancel
            if (res != Result.Success)
                return res;


            foreach ( Rhino.DocObjects.ObjRef objref in objrefs)
            {
                // Each reference is read as point geometry, and its Location gives the coordinates
                // used for both height and dot position.
                Rhino.Geometry.Point pt = objref.Point();
                selectedPoints.Add(pt.Location);
            }




            //create a group
            doc.Objects.UnselectAll();
            // One group is created per run and added to the shared attributes, so every dot from
            // this run is selected together.
            int groupindex = doc.Groups.Add();
            var attributes = new Rhino.DocObjects.ObjectAttributes();
            attributes.AddToGroup(groupindex);

            attributes.LayerIndex = doc.Layers.CurrentLayerIndex;



            //calulate points elevation
            for (int i = 0; i < selectedPoints.Count; i++)
            {
                var surfacePtZ = selectedPoints[i].Z;
                var currentPtZ = basePt.Z;

                // Only Z is compared, e.g. a point at Z 12 above a base at Z 2 in a meter model
                // gives 10 × 3.28084 = 32.8084.
                var elevationDistace = (surfacePtZ - currentPtZ) * unitScale;

                // One decimal place, so 32.8084 is shown as "32.8" and a point below the base
                // shows a minus sign.
                var textString = elevationDistace.ToString("0.0");

                var textDot = new TextDot(textString, selectedPoints[i]);
                textDot.FontHeight = 14;

                var pdObj = doc.Objects.AddTextDot(textDot, attributes);

            }


            doc.Views.Redraw();
            return Result.Success;
        }
    }

}
