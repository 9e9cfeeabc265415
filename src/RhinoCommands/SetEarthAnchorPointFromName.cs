/*
 * Prompts for a station name and sets the document's Earth anchor point from the matching row of
 * the table returned by GetEPWInfo. Latitude, longitude and elevation come from columns 1 to 3.
 */
using System;

using Rhino;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI; 

namespace Corgi
{
    public partial class SetEarthAnchorPointFromNameCommand : Command
    {
        static public SetEarthAnchorPointFromNameCommand Instance { get; private set; }

        public SetEarthAnchorPointFromNameCommand()
        {
            Instance = this;
        }
        public override string EnglishName
        {
            get { return "SetEarthAnchorPointFromName"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("set Earth Anchor point Name");
            var getString = new GetString();
            getString.Get();
            string sName = getString.StringResult();

            var stations = GetEPWInfo();
            // Length of a two-dimensional array counts every element, so dividing by five gives
            // the row count for five columns; 50 elements give 10 rows.
            for (int i = 0; i < stations.Length / 5; i++)
            {
                // Both sides are upper-cased, so matching ignores case, and the break stops at the
                // first match.
                if (stations[i, 0].ToUpper() == sName.ToUpper())
                {
                    var epw_lat = double.Parse(stations[i, 1]);
                    var epw_lon = double.Parse(stations[i, 2]);
                    // Elevation falls back to 0.0 when column 3 fails to parse, while a bad
                    // latitude or longitude throws.
                    double epw_alt = 0.0;
                    try
                    {
                        epw_alt = double.Parse(stations[i, 3]);
                    }
                    catch (Exception)
                    {
                    }
                    
                    EarthAnchorPoint anchorPoint = new EarthAnchorPoint();

                    anchorPoint.EarthBasepointLatitude = epw_lat;
                    anchorPoint.EarthBasepointLongitude = epw_lon;
                    anchorPoint.EarthBasepointElevation = epw_alt;
                    anchorPoint.Name = sName;

                    doc.EarthAnchorPoint = anchorPoint;
                    RhinoApp.WriteLine("set Earth Anchor point set to " + sName);
                    break;
                }
            }
            // Success is returned even when no row matched, leaving the anchor point unchanged.
            return Result.Success;
        }
    }
}
