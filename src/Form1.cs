/*
 * Shows a Windows Forms dialog whose track bar runs from zero to the number of objects picked by a
 * GetObject, and selects a random subset of those objects each time the bar is scrolled. The
 * chance of each object being selected equals the slider's fraction of its range. A fixed seed
 * means that a given slider value always picks the same subset, and a higher value picks a
 * superset of a lower one.
 */
using Rhino;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public class Form1 : Form
{
  private TrackBar trackBar1;
  private TextBox textBox1;

  private RhinoDoc _doc;
  private GetObject _get;
  public Form1(RhinoDoc doc, GetObject get)
  {
    _doc = doc;
    _get = get;
    var formwidth = 900;

    textBox1 = new TextBox();
    trackBar1 = new TrackBar();
    trackBar1.BeginInit();
    SuspendLayout();

    Button okbutton = new Button();
    okbutton.Text = "OK";
    okbutton.Location = new Point(10, 60);
    okbutton.DialogResult = DialogResult.OK;

    Button cancelbutton = new Button();
    cancelbutton.Text = "Cancel";
    cancelbutton.Location = new Point(okbutton.Width + 20, okbutton.Top);
    cancelbutton.DialogResult = DialogResult.Cancel;

    AcceptButton = okbutton;
    CancelButton = cancelbutton;
    ClientSize = new Size(formwidth + 122, 122);
    Controls.AddRange(new Control[] { textBox1, trackBar1, okbutton, cancelbutton });

    Text = "SelRandom";

    trackBar1.Location = new Point(8, 8);
    trackBar1.Size = new Size(formwidth, 45);
    trackBar1.Scroll += trackBar1_Scroll;

    textBox1.Location = new Point(formwidth + 16, 16);
    textBox1.Size = new Size(48, 20);

    trackBar1.Maximum = get.ObjectCount;
    // Integer division, so 12 objects give ticks every 2 steps.
    trackBar1.TickFrequency = get.ObjectCount / 5;
    trackBar1.LargeChange = 5;
    trackBar1.SmallChange = 1;
    trackBar1.EndInit();
    ResumeLayout(false);
    PerformLayout();
  }

  private void trackBar1_Scroll(object sender, EventArgs e)
  {
    textBox1.Text = (trackBar1.Value).ToString();
    // With the default minimum of 0, a maximum of 10 and a value of 3, this gives 0.3.
    var percentage = (trackBar1.Value - (double)trackBar1.Minimum) / (trackBar1.Maximum - trackBar1.Minimum);

    var lst = new List<Rhino.DocObjects.ObjRef>();
    // A new generator with the same seed replays the same sequence on every scroll, which keeps
    // the selection stable for a given slider value.
    var random = new Random(1);
    for (var i = 0; i < _get.ObjectCount; i++)
    {
      if (random.NextDouble() < percentage)
        lst.Add(_get.Object(i));
    }

    // Clearing first makes the selection hold only this scroll's subset rather than adding to the
    // previous one.
    _doc.Objects.UnselectAll();
    _doc.Objects.Select(lst);
    _doc.Views.Redraw();
  }
}
