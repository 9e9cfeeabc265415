// Stand-in of RhinoCommon for Corgi: the Rhino.Collections namespace, which Corgi's files name in a
// using directive but whose types they don't use.
namespace Rhino.Collections
{
  internal static class NamespaceMarker { }
}
