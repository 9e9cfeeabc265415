/*
 * Draws a zigzag insulation-style curve along each selected curve. The curve is divided at a
 * quarter of the chosen depth, and three points are placed across it at each division. A degree-3
 * interpolated curve through all of them is added with the source object's attributes in a new
 * group.
 */
namespace Corgi
{
    using System;
    using Rhino;
    using Rhino.Commands;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;

    /// <summary>
    /// Insulation command.
    /// </summary>
    public class Insulation : Command
    {
        public Insulation()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
        }

        /// <summary>
        /// Gets the only instance of the Insulation command.
        /// </summary>
        public static Insulation Instance
        {
            get; private set;
        }

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "Insulation"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Draw Insulation", EnglishName);

           
            ObjRef[] ref_selection;
            Result rc = RhinoGet.GetMultipleObjects("select curves", false, ObjectType.Curve, out ref_selection);
            if (rc != Result.Success)
                return rc;

            double depth = 6;
            // Depth must lie between the model tolerance and double.MaxValue. Cancelling stops the
            // command, while pressing Enter keeps the default of 6.
            if (RhinoGet.GetNumber("depth", true, ref depth, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, double.MaxValue) == Result.Cancel)
                return Result.Cancel;

            for (int i = 0; i<ref_selection.Length;i++)
            {
                Curve crv = ref_selection[i].Curve();

                ObjectAttributes attr = new ObjectAttributes();
                attr = ref_selection[i].Object().Attributes;

                // A new group is made for each curve, so each output curve sits in its own group;
                // the selected curve itself is not added to it.
                int group_idx = doc.Groups.Add();
                attr.AddToGroup(group_idx);

                //Creat interpolated curve
                Point3d[] div_pts;

                // DivideByLength returns curve parameters, which FrameAt uses below; with depth 6
                // the step is 1.5. A curve that yields no division points ends the whole command
                // with Nothing, and curves already added for earlier selections stay.
                double[] d_len = crv.DivideByLength(depth * 0.25, true, out div_pts);

                if (div_pts == null || div_pts.Length < 1)
                {
                    return Result.Nothing;
                }

                Point3d[] i_c_pts = new Point3d[div_pts.Length*3];

                for (int j = 0; j < div_pts.Length; j++)
                {
                    Plane frame;
                    crv.FrameAt(d_len[j], out frame);

                    //alternating points on plane
                    Point3d pln_pt1 = div_pts[j] + frame.YAxis * depth * 0.5;
                    Point3d pln_pt2 = div_pts[j] + frame.YAxis * depth * -0.5;

                    // Each division gives three points across the curve, at -depth/2, 0 and
                    // +depth/2 along the frame's Y axis, and odd divisions reverse the order. For
                    // depth 6, j=0 runs -3, 0, +3 and j=1 runs +3, 0, -3, so the curve sweeps from
                    // side to side and back.
                    if (j % 2 == 0)
                    {
                        i_c_pts[j * 3] = pln_pt2;
                        i_c_pts[(j * 3) +1] = div_pts[j];
                        i_c_pts[(j * 3) +2] = pln_pt1;
                    }
                    else
                    {
                        i_c_pts[(j * 3)] = pln_pt1;
                        i_c_pts[(j * 3) + 1] = div_pts[j];
                        i_c_pts[(j * 3) + 2] = pln_pt2;
                    }
                }

                Curve ip_crv = Curve.CreateInterpolatedCurve(i_c_pts, 3, CurveKnotStyle.Uniform);

                doc.Objects.AddCurve(ip_crv, attr);
           
            }
            
            return Result.Success;
        }
    }
}
