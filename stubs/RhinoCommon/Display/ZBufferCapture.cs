// Stand-in of RhinoCommon for Corgi: a depth capture of a viewport. ZBuffer creates one and then
// works on the view's plain capture; no depth is computed.
namespace Rhino.Display
{
  public partial class ZBufferCapture
  {
    public ZBufferCapture(RhinoViewport viewport) { }
  }
}
