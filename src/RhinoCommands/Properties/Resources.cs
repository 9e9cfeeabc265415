using System.Drawing;

namespace RhinoCommands.Properties
{
    internal class Resources
    {
        /// <summary>The icon of the Area Schedule and Area Compare panels (a blank placeholder).</summary>
        internal static Icon AreaComparePanelIcon
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("RhinoCommands.Properties.AreaComparePanelIcon.ico")); }
        }
    }
}
