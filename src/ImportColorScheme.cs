/*
 * Rhino command that lets the user pick a tab-separated color scheme file and parses each row
 * after the first into parallel arrays of opaque colors, hex strings, names and numbers. OK parses
 * and reports success, Cancel returns Cancel, any other dialog result returns Failure.
 */
using Rhino;
using Rhino.Commands;


namespace Corgi
{
    public class ImportColorScheme : Command
  {
    public ImportColorScheme()
    {
      // Each construction replaces the static Instance with the newest command object.
      Instance = this;
    }
    public static ImportColorScheme Instance { get; private set; }

    public override string EnglishName => "ImportColorScheme";


    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      RhinoApp.WriteLine("Select color scheme .tsv", EnglishName);
      var result = System.Windows.Forms.DialogResult.OK;
      string file;
      System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();

      // Set filter options.
      openFileDialog.Filter = "Color scheme (*.tsv)|*.tsv";

      // Call the ShowDialog method to show the dialog box.
      result = openFileDialog.ShowDialog();

      // Process input if the user clicked OK.
      if (result == System.Windows.Forms.DialogResult.OK)
      {
        file = openFileDialog.FileName;
        string[] lines = System.IO.File.ReadAllLines(file);
        System.Drawing.Color[] colors = new System.Drawing.Color[lines.Length];
        string[] hexcodes = new string[lines.Length];
        string[] materialnames = new string[lines.Length];
        double[] deltae = new double[lines.Length];
        // Starting at 1 skips the first line, so index 0 of every array keeps its default; a
        // three-line file fills indices 1 and 2.
        for (int i = 1; i < lines.Length; i++)
        {
          var line = lines[i];
          var data = line.Split('\t');
          var r = int.Parse(data[0]);
          var g = int.Parse(data[1]);
          var b = int.Parse(data[2]);
          // Alpha 255 makes the color opaque; components outside 0–255 make FromArgb throw.
          var color = System.Drawing.Color.FromArgb(255, r, g, b);
          colors[i] = color;
          hexcodes[i] = data[3];
          materialnames[i] = data[4];
          deltae[i] = double.Parse(data[5]);
        }

      }
      else if (result == System.Windows.Forms.DialogResult.Cancel)
      {
        return Result.Cancel;
      }
      else
      {
        return Result.Failure;
      }




      RhinoApp.WriteLine("Color Scheme imported");
      return Result.Success;
    }

  }
}
