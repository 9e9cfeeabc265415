using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;

namespace RhinoCommands
{
  public class SelTag : SelCommand
  {
    public SelTag()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      _instance = this;
    }

    private static SelTag _instance;

    public static SelTag Instance 
    {
      get
      { 
        return _instance; 
      }
    }

    public override string EnglishName
    {
      get { return "SelTag"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        return Result.Success;
    }

    /// <summary>
    /// Only annotation objects can pass. Their "hatchID" user string must be present and non-empty.
    /// Every other object type is rejected.
    /// </summary>
    protected override bool SelFilter(RhinoObject rhObj)
    {
      ObjectType objType = rhObj.ObjectType;
      if(objType == ObjectType.Annotation)
      {
          string hatch_id = rhObj.Attributes.GetUserString("hatchID");
          return hatch_id != null && hatch_id != "";
      }
      else
      {
          return false;
      }
    }

  }
}
