using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Corgi
{
    /// <summary>
    /// Adds an arrowhead polyline at the end of each selected curve, fillets the curve's corners,
    /// and groups the head with the curve.
    /// </summary>
    public class Arrow : Rhino.Commands.Command
    {
        public Arrow()
        {
            Instance = this;
        }
        ///<summary>The only instance of the Arrow command.</summary>
        public static Arrow Instance { get; private set; }

        public override string EnglishName => "Arrow";

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Rhino.RhinoApp.WriteLine("Add Arrow", EnglishName);
            // Converts metres to model units. In a millimetre model this is 1000, so the default 5
            // m head becomes 5000.
            double meterScale = RhinoMath.UnitScale(UnitSystem.Meters, doc.ModelUnitSystem);
            double totalWidth = Settings.GetDouble("RibbonMultipleTotalWidth", 1.0);
            RhinoGet.GetNumber("Total Width", true, ref totalWidth, double.MinValue, double.MaxValue);
            Settings.SetDouble("RibbonMultipleTotalWidth", totalWidth);
            double arrowScale = Settings.GetDouble("ArrowScale", 5.0 * meterScale);
            double cornerRadius = Settings.GetDouble("ArrowRadius", 10.0 * meterScale);

            ObjRef[] curveRefs;
            Rhino.Commands.Result result = RhinoGet.GetMultipleObjects("select curves", false, ObjectType.Curve, out curveRefs);
            if (result != Rhino.Commands.Result.Success)
                return Rhino.Commands.Result.Failure;
            if (curveRefs.Length < 1)
                return Rhino.Commands.Result.Failure;

            // curves drawn on a layout get sizes in paper scale
            ActiveSpace space = curveRefs[0].Object().Attributes.Space;
            // Curves on a layout get paper-sized defaults instead of the stored ones: a 3 mm head
            // and a 10 mm corner radius.
            if (space == ActiveSpace.PageSpace)
            {
                arrowScale = 0.003 * meterScale;
                cornerRadius = 0.01 * meterScale;
            }

            // The lower bound of the model tolerance keeps the head size above zero, so the scale
            // transform stays valid.
            result = RhinoGet.GetNumber("arrow head size", true, ref arrowScale, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, double.MaxValue);
            if (result != Rhino.Commands.Result.Success)
                return Rhino.Commands.Result.Failure;

            result = RhinoGet.GetNumber("path corner radius", true, ref cornerRadius, 0.0, double.MaxValue);
            if (result != Rhino.Commands.Result.Success)
                return Rhino.Commands.Result.Failure;

            Settings.SetDouble("ArrowScale", arrowScale);
            Settings.SetDouble("ArrowRadius", cornerRadius);

            for (int i = 0; i < curveRefs.Length; i++)
            {
                Curve curve = curveRefs[i].Curve();

                // Unit head with its tip at the origin and barbs pointing back along −X. It is
                // scaled about the origin first and then mapped onto the end plane; in the other
                // order the scaling would move the tip off the curve end.
                Polyline arrowHead = new Polyline(3);
                arrowHead.Add(new Point3d(-0.75, 1.0, 0.0));
                arrowHead.Add(new Point3d(0.0, 0.0, 0.0));
                arrowHead.Add(new Point3d(-0.75, -1.0, 0.0));

                Vector3d side = Vector3d.CrossProduct(curve.TangentAtEnd, doc.Views.ActiveView.ActiveViewport.ConstructionPlane().ZAxis);
                Plane endPlane = new Plane(curve.PointAtEnd, curve.TangentAtEnd, side);
                Transform scaling = Transform.Scale(Point3d.Origin, arrowScale);
                Transform orientation = Transform.PlaneToPlane(Plane.WorldXY, endPlane);
                arrowHead.Transform(scaling);
                arrowHead.Transform(orientation);

                // Built from the original curve before it is replaced. When filleting returns
                // null, the unfilleted curve stays.
                Curve filletedCurve = Curve.CreateFilletCornersCurve(curve, cornerRadius, doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);

                int groupIndex = doc.Groups.Add();
                // The same attributes go to both head and curve, so they share layer, name, the
                // "Name" user string and group.
                ObjectAttributes attributes = curveRefs[i].Object().Attributes;
                attributes.AddToGroup(groupIndex);
                attributes.Name = "Arrow";
                attributes.SetUserString("Name", "Arrow");

                doc.Objects.AddPolyline(arrowHead, attributes);
                if (filletedCurve != null)
                    doc.Objects.Replace(curveRefs[i].ObjectId, filletedCurve);
                doc.Objects.ModifyAttributes(curveRefs[i].ObjectId, attributes, true);
                doc.Groups.AddToGroup(groupIndex, curveRefs[i].ObjectId);
            }

            return Rhino.Commands.Result.Success;
        }
    }
}
