using Rhino.Commands;
using Rhino;

namespace Corgi
{
	[CommandStyle(Rhino.Commands.Style.ScriptRunner)]
  public class WebPage : Command
    
  {
    public WebPage()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
      Instance = this;
    }

    ///<summary>The only instance of this command.</summary>
    public static WebPage Instance
    {
      get; private set;
    }

    ///<returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get {return "WebPage";}
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The return code is ignored; the null or empty check below handles a cancelled or empty
      // selection.
      Rhino.Input.RhinoGet.GetMultipleObjects("select geometry", false,Rhino.DocObjects.ObjectType.AnyObject,out Rhino.DocObjects.ObjRef[] objs);
      if (objs == null || objs.Length == 0)
        return Result.Cancel;
      // Only the first selected object's url is used.
      var refObj = objs[0].Object();
      var url = refObj.Attributes.GetUserString("url");
      // Quotes are stripped so the URL cannot end the quoted argument early; a missing url user
      // string gives an empty one.
      var cmdstr = "_-WebBrowser Navigate \"" + (url ?? string.Empty).Replace("\"", string.Empty) + "\" _EnterEnd";
			Rhino.RhinoApp.RunScript(cmdstr, true);

      doc.Views.RedrawEnabled = true;
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}
