// Stand-in of RhinoCommon for Corgi: namespaces that Corgi's files name in using directives only.
namespace Rhino.Collections { internal static class NamespaceOnly { } }
namespace Rhino.Geometry.Collections { internal static class NamespaceOnly { } }
namespace Rhino.UI.Controls { internal static class NamespaceOnly { } }
