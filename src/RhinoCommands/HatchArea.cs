using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Runtime.CompilerServices;

namespace Corgi
{
    /// <summary>
    /// Plain data holder with no validation; callers fill every field.
    /// </summary>
    public class HatchArea
    {
        //program category: a label that describes the category that this room falls under.
        public string programCategory;
        public string roomName;

        public double targetArea;

        public double area;

        public double elevation;

        /// <summary>
        /// Stored separately from elevation; this class does not keep the two in step.
        /// </summary>
        public string elevationTxt;

        public string building;
        public string phase;

        public string layerName;
        public DateTime dateUpdated;
        
    }

}
