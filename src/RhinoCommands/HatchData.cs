/*
 * Holds per-hatch values such as area, layer names, room, building, phase, elevation, update time,
 * target area and category as public fields with no logic.
 */
using System;

namespace Corgi
{
    public class HatchData
    {
        public double area;
        public string layerName;
        public string layerParent1;
        public string layerParent2;
        public string layerParent3;
        public string roomName;
        public string building;
        public string phase;
        public double elevation;
        public string elevationTxt;
        public DateTime dateUpdated;

        public double targetArea;
        public string programCategory;

        public HatchData()
        {

        }


    }
}
