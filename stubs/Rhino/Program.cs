// Stand-in of the Rhino program for Corgi: `mono Rhino.exe Corgi.dll [document]` loads the plug-in
// as Rhino does, opens the document (or a new one) and reads commands from standard input.
namespace Rhino.StandIn
{
  static class Program
  {
    static int Main(string[] args)
    {
      if (args.Length < 1)
      {
        System.Console.Error.WriteLine("usage: mono Rhino.exe Corgi.dll [document.3dm]");
        return 2;
      }
      CommandLine.LoadPlugIn(args[0]);
      var doc = args.Length > 1 ? RhinoDoc.Open(args[1], out _) : RhinoDoc.Create(null);
      CommandLine.Run(doc, System.Console.In);
      return 0;
    }
  }
}
