/*
 * Declares an empty class in the Corgi namespace, the same namespace as the plugin's Rhino
 * commands.
 */
using System.Runtime.InteropServices;    // for PreserveSig
using System.Windows.Forms;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.PlugIns;

namespace Corgi
{
    /// <summary>
    /// With no access modifier this class is internal, so only code in this assembly can refer to
    /// it.
    /// </summary>
    class StairFromRamp
    {
    }
}
