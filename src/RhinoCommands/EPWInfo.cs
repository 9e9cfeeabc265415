using System;
using System.IO;

namespace Corgi
{
    public partial class SetEarthAnchorPointFromNameCommand
    {
        /// <summary>
        /// The EPW weather stations of the embedded table: name, latitude, longitude, elevation and WMO number.
        /// </summary>
        static string[,] GetEPWInfo()
        {
            string[] lines;
            using (var reader = new StreamReader(typeof(SetEarthAnchorPointFromNameCommand).Assembly.GetManifestResourceStream("Corgi.RhinoCommands.EPWStations.tsv")))
            {
                lines = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            // the first line names the columns
            var stations = new string[lines.Length - 1, 5];
            for (int i = 1; i < lines.Length; i++)
            {
                var fields = lines[i].Split('\t');
                for (int j = 0; j < 5; j++)
                    stations[i - 1, j] = fields[j];
            }
            return stations;
        }
    }
}
