/*
 * Holds a hidden Rhino command that selects the objects whose IDs sit in a static queue. Other
 * code fills the queue through SelObjects before running the command, and the constructor records
 * the instance for the static Instance property.
 */
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;

namespace RhinoCommands
{
  [System.Runtime.InteropServices.Guid("CB42BE18-C4E5-4554-8181-519837FA8000")]
  [Rhino.Commands.CommandStyle(Style.Hidden)]
  public class Corgi_HiddenSelectByID : Command
  {
    static private ConcurrentQueue<Guid> _selObjects;
    static private Corgi_HiddenSelectByID _instance;
    public Corgi_HiddenSelectByID()
    {
      _instance = this;
    }
    public static Corgi_HiddenSelectByID Instance
    {
      get { return _instance; }
    }

    public static ConcurrentQueue<Guid> SelObjects
    {
      get { return _selObjects; }
      set { _selObjects = value; }
    }
    public override string EnglishName => "Corgi_HiddenSelectByID";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      try
      {
        // ToList copies the queue's current contents without dequeuing them, so the IDs stay for
        // later runs; a null queue makes ToList throw.
        doc.Objects.Select(_selObjects.ToList<Guid>(), true);
      }
      catch (Exception ex)
      {
        throw ex;
      }
      return Result.Success;
    }
  }
}
