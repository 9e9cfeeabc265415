using System;
using System.IO;
using System.Linq;

namespace RhinoCommands
{
    ///<summary>The Enscape asset table, an embedded resource text file: one asset a line, "id;name;source".</summary>
    static class EnscapeAssets
    {
        /// <summary>
        /// Splitting on both CR and LF with empty entries removed reads CRLF and LF files alike.
        /// Each row needs at least columns fields; extra fields are dropped, e.g. Read(2) on
        /// "a;b;c" keeps "a" and "b".
        /// </summary>
        public static string[,] Read(int columns)
        {
            // The resource name must match the embedded name exactly.
            using (var reader = new StreamReader(typeof(EnscapeAssets).Assembly.GetManifestResourceStream("EnscapeAssets.txt")))
            {
                string[][] rows = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(';')).ToArray();
                string[,] table = new string[rows.Length, columns];
                for (int i = 0; i < rows.Length; i++)
                    for (int j = 0; j < columns; j++)
                        table[i, j] = rows[i][j];
                return table;
            }
        }
    }

    public partial class EnscapeBlocksFromRevit
    {
        ///<summary>asset id, asset name, source</summary>
        private string[,] importIds() => EnscapeAssets.Read(3);
    }

    public partial class EnscapeBlocksFromSketchup
    {
        ///<summary>asset id, asset name</summary>
        private string[,] importIds() => EnscapeAssets.Read(2);
    }

    public partial class EnscapeBlocksFromRiR
    {
        ///<summary>asset id, asset name</summary>
        private string[,] importIds() => EnscapeAssets.Read(2);
    }
}
