using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using Rhino.Render;
using Rhino.Collections;
using Rhino.Geometry;
using System.Drawing;

namespace Corgi
{
  public class RandomMaterial : Command
  {
    public RandomMaterial()
    {
      Instance = this;
    }

    //<summary>The only instance of the RandomMaterial command.</summary>
    public static RandomMaterial Instance { get; private set; }

    public override string EnglishName => "RandomMaterial";

    ///<summary>Main command method.</summary>
    ///<param name="doc">The RhinoDoc to operate on.</param>
    ///<param name="mode">The mode the command is being run in.</param>
    ///<returns>A value that represents the outcome of the Command.</returns>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Select objects
      var go = new GetObject();
      go.SetCommandPrompt("select geometry to move");
      go.GeometryFilter = ObjectType.AnyObject;
      go.GetMultiple(1, 0);
      go.GroupSelect = true;

      // If the selection did not succeed, bail
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();

      ObjRef[] objrefs = go.Objects();

      // Create some materials
      var materials = new RenderMaterial[256];
      for (int i = 0; i < materials.Length; i++)
      {
        string name = "Gray " + i.ToString();
        Rhino.DocObjects.Material mat = new Rhino.DocObjects.Material();
        // Material i has gray level i (0..255), so "Gray 0" is black and "Gray 255" is white.
        mat.DiffuseColor = Color.FromArgb(i, i, i);
        mat.Name = name;

        RenderMaterial rmat = RenderMaterial.CreateBasicMaterial(mat, doc);

        // An existing material with the same name is reused, so running the command again adds no
        // duplicates.
        int index = doc.Materials.Find(name, true);
        if (-1 == index)
        {
          materials[i] = rmat;
          doc.RenderMaterials.Add(rmat);
        }
        else
        {
          materials[i] = doc.Materials.FindIndex(index).RenderMaterial;
        }
      }

      // Assign a random material to each geometry object.
      doc.Views.RedrawEnabled = false;
      // The fixed seed makes the same selection order receive the same materials on every run.
      var random = new System.Random(1);
      for (int i = 0; i < objrefs.Length; i++)
      {
        int index = random.Next(0, 255);
        var obj = objrefs[i].Object();
        // Without MaterialFromObject, the render material set on the next line would be ignored in
        // favor of the layer's.
        obj.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
        obj.Attributes.RenderMaterial = materials[index];
        obj.CommitChanges();
      }
      doc.Views.RedrawEnabled = true;
      doc.Views.Redraw();

      return Result.Success;
    }
  }
}
