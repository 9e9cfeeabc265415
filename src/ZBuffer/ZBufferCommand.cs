/*
 * Captures the active Rhino view to a bitmap and shows a modal Eto dialog for thresholding it by
 * brightness. Pixels below the minimum slider become black, pixels above the maximum become white,
 * and the rest keep their colour, optionally inverted. Every slider or checkbox change rebuilds
 * the edited bitmap from the untouched capture, and Save writes that edited bitmap to disk. The
 * Form property doubles as a guard against opening a second dialog until the close handler clears
 * it.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZBuffer
{
  public class ZBufferCommand : Rhino.Commands.Command
  {
    public static ZBufferCommand Instance { get; private set; }
    public override string EnglishName => "ZBuffer";

    Dialog Form { get; set; }

    Bitmap originalBitmap;
    Bitmap editedBitmap;
    const int Width = 700;
    int height;

    ImageView img;
    CheckBox invertCb;
    Slider minSlider, maxSlider;
    TextBox minText, maxText;

    public ZBufferCommand()
    {
      Instance = this;
    }

    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // An open dialog is still referenced here, so a second run is refused.
      if (Form != null) return Rhino.Commands.Result.Cancel;

      RhinoView view = doc.Views.ActiveView;
      var viewport = doc.Views.ActiveView.ActiveViewport;
      ZBufferCapture zCapture = new ZBufferCapture(viewport);
      ViewCapture capture = new ViewCapture();
      originalBitmap = RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap().ToEto();
      // Both fields share one bitmap until the first UpdateImage, so saving before any change
      // writes the raw capture.
      editedBitmap = originalBitmap;
      // Keeps the viewport's aspect ratio at the fixed preview width; a 1200 by 800 viewport gives
      // 800 * 700 / 1200 = 466 after integer division.
      height = viewport.Bounds.Height * Width / viewport.Bounds.Width;
      minText = new TextBox() { Text = "0" };
      maxText = new TextBox() { Text = "1" };

      Form = new Dialog()
      {
        Maximizable = false,
        Minimizable = false,
        Padding = new Eto.Drawing.Padding(5),
        Resizable = false,
        ShowInTaskbar = false,
        Title = "ZBuffer",
        WindowStyle = WindowStyle.Default
      };

      img = new ImageView { Size = new Eto.Drawing.Size(Width, height) };
      img.Image = editedBitmap;

      invertCb = new CheckBox { Text = "Invert" };
      invertCb.CheckedChanged += UpdateImage;

      // Slider positions 0 to 100 are divided by 100 in UpdateImage to give brightness thresholds
      // from 0 to 1.
      minSlider = new Slider() { Width = 600, MinValue = 0, MaxValue = 100, Value = 0 };
      minSlider.ValueChanged += UpdateImage;
      maxSlider = new Slider() { Width = 600, MinValue = 0, MaxValue = 100, Value = 100 };
      maxSlider.ValueChanged += UpdateImage;

      var save = new Button() { Text = "Save" };
      save.Click += SaveOnClick;
      var layout = new DynamicLayout
      {
        Spacing = new Size(5, 5),
        Padding = new Eto.Drawing.Padding(5)
      };

      layout.BeginVertical();
      layout.AddRow(img);
      layout.EndVertical();

      layout.BeginVertical();
      layout.AddColumn(invertCb);
      layout.EndVertical();

      layout.BeginVertical();
      layout.BeginHorizontal();
      layout.AddColumn(minSlider);
      layout.AddColumn(minText);
      layout.EndHorizontal();
      layout.EndVertical();

      layout.BeginVertical();
      layout.BeginHorizontal();
      layout.AddColumn(maxSlider);
      layout.AddColumn(maxText);
      layout.EndHorizontal();
      layout.EndVertical();

      layout.BeginVertical();
      layout.AddRow(save);
      layout.EndVertical();

      Form.Content = layout;
      Form.Closed += OnFormClosed;
      Form.ShowModal(RhinoEtoApp.MainWindow);

      return Rhino.Commands.Result.Success;
    }

    void SaveOnClick(object sender, EventArgs e)
    {
      string path = "";
      Rhino.UI.SaveFileDialog dialog = new Rhino.UI.SaveFileDialog()
      {
        Title = "Save ZBuffer to an Image File",
        Filter = "JPeg Image|*.jpg|Bitmap Image|*.bmp|Png Image|*.png",
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
      };

      if (dialog.ShowSaveDialog())
      {
        path = dialog.FileName;
      }

      // An empty path means the dialog was cancelled, so nothing is written.
      if (path == "") return;
      // Only the lowercase extensions jpg, bmp and png match below; any other ending, such as
      // "peg" from .jpeg, falls through without saving.
      var extension = path.Substring(path.Length - 3, 3);
      switch (extension)
      {
        case "jpg":
          editedBitmap.Save(path, ImageFormat.Jpeg);
          break;
        case "bmp":
          editedBitmap.Save(path, ImageFormat.Bitmap);
          break;
        case "png":
          editedBitmap.Save(path, ImageFormat.Png);
          break;
      }
    }

    void UpdateImage(object sender, EventArgs e)
    {
      var min = (minSlider.Value / 100.0);
      var max = (maxSlider.Value / 100.0);
      minText.Text = min.ToString(CultureInfo.InvariantCulture);
      maxText.Text = max.ToString(CultureInfo.InvariantCulture);

      using (var originalData = originalBitmap.Lock())
      {
        // Cloning from the original on every change keeps earlier thresholds from compounding.
        editedBitmap = originalBitmap.Clone();
        using (var editedData = editedBitmap.Lock())
        {
          for (int x = 0; x < originalData.Image.Width; x++)
          {
            for (int y = 0; y < originalData.Image.Height; y++)
            {
              var color = originalData.GetPixel(x, y);
              var value = color.ToHSB().B;
              // With min 0.2 and max 0.8, brightness 0.1 turns black, 0.9 turns white and 0.5
              // keeps its colour; if min exceeds max, the below-min test wins.
              color = value < min ? Eto.Drawing.Color.FromGrayscale(0) : (value > max ? Eto.Drawing.Color.FromGrayscale(1) : color);
              // An indeterminate checkbox state counts as unchecked.
              if (invertCb.Checked.GetValueOrDefault()) color.Invert();
              editedData.SetPixel(x, y, color);
            }
          }
        }
      }

      // Only the preview is scaled; editedBitmap keeps the capture's size for saving.
      img.Image = editedBitmap.WithSize(Width, height);
    }

    void OnFormClosed(object sender, EventArgs e)
    {
      // Clearing the reference lets the next run pass the guard at the start of RunCommand.
      Form.Dispose();
      Form = null;
    }

  }
}
