/*
 * Declares a Rhino display conduit that overrides no drawing methods, so it draws nothing extra.
 */
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace Corgi
{
    class SectionDisplayConduit : DisplayConduit
    {

    }
}
