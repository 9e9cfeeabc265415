/*
 * Lists the named views of another 3dm file in a checkbox dialog. RunCommand asks for a file,
 * opens it headlessly just long enough to copy the view names, then builds a modal Eto dialog with
 * one checkbox row per name plus OK and Cancel buttons. The constructor registers the Eto styles
 * that the dialog's controls refer to by name, choosing button labels per platform. Each checkbox
 * is bound through its data context to a NamedViewChoice's CheckValue.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;

using Eto.Forms;
using Rhino.UI;

namespace Corgi
{
    public class ImportNamedViewSelected : Command
    {

        /// <summary>
        /// This is the binding target for the checkboxes; setting MyProperty also echoes the value
        /// to the command line.
        /// </summary>
        public class NamedViewChoice
        {
            string myProperty;
            public string MyProperty
            {
                get { return myProperty; }
                set
                {
                    myProperty = value;
                    RhinoApp.WriteLine("Set property to {0}", value);
                }
            }
            public int SliderValue { get; set; }

            public string TextAreaValue { get; set; }

            public bool CheckValue { get; set; }

            public Eto.Drawing.PointF EndPoint { get; set; }

        }

        public ImportNamedViewSelected()
        {
            Instance = this;
            // Eto styles are global and keyed by name, so any control whose Style is "heading",
            // "ok" or "cancel" picks up these settings. On Mac the OK button reads "Apply" and
            // headings are right-aligned.
            if (Eto.Platform.Instance.IsMac)
            {
                Eto.Style.Add<Label>("heading", label => label.TextAlignment = TextAlignment.Right);
                Eto.Style.Add<Button>("ok", b => b.Text = "Apply");
                Eto.Style.Add<Button>("cancel", b => b.Text = "Cancel");
            }
            else
            {
                Eto.Style.Add<Button>("ok", b => b.Text = "OK");
                Eto.Style.Add<Button>("cancel", b => b.Text = "Cancel");
            }
        }

        public static ImportNamedViewSelected Instance
        {
            get; private set;
        }

        public override string EnglishName => "ImportNamedViewSelected";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            List<string> namedViewNames = new List<string>();


            RhinoApp.WriteLine("select 3dm file");

            var openFileDialog = new Rhino.UI.OpenFileDialog
            {
                Title = "Select Rhino 3dm File",
                Filter = "Rhino Files|*.3dm"
            };

            if (openFileDialog.ShowOpenDialog())
            {
                // The source document is disposed when the using block ends, so only the copied
                // names survive. A null result from the open returns Failure.
                using (RhinoDoc sourceDoc = RhinoDoc.OpenHeadless(openFileDialog.FileName))
                {
                    if (sourceDoc == null)
                        return Result.Failure;
                    for (int i = 0; i < sourceDoc.NamedViews.Count; i++)
                        namedViewNames.Add(sourceDoc.NamedViews[i].Name);
                };
            }
            else
                return Result.Cancel;


            // This is declared before the buttons so their Click handlers can capture it. The
            // handlers only run while the dialog is showing, after it has been assigned below.
            Dialog dlg = null;
            var cancelButton = new Button { Style = "cancel" };
            cancelButton.Click += (sender, e) => dlg.Close();
            var okButton = new Button { Style = "ok" };
            okButton.Click += (sender, e) =>
            {
                dlg.Close();
                dlg.Close();
            };

            TableCell[] buttons;
            // Mac places Cancel before OK; other platforms put OK first.
            if (Eto.Platform.Instance.IsMac)
                buttons = new TableCell[] { cancelButton, okButton };
            else
                buttons = new TableCell[] { okButton, cancelButton };


            var tableRows = new List<TableRow>();
            for (int i = 0; i < namedViewNames.Count; i++)
            {
                CheckBox checkbox = new CheckBox();

                // The getter and setter read and write CheckValue on whatever NamedViewChoice is
                // the checkbox's data context, and a null check state is stored as false.
                checkbox.CheckedBinding.BindDataContext(
                            (NamedViewChoice inst) => inst.CheckValue, // get
                            (NamedViewChoice inst, bool? val) => inst.CheckValue = val.GetValueOrDefault());

                TableCell[] row = {
                    checkbox,
                    new Label
                    {
                        Text = namedViewNames[i],
                        Style = "heading"
                    }
                };

                var tableRow = new TableRow(row);

                tableRows.Add(tableRow);
            }


            dlg = new Dialog
            {
                Title = "My Dialog",
                DefaultButton = okButton,
                AbortButton = cancelButton,
                Resizable = true,
                Content = new TableLayout(
                            new TableRow(
                                new TableCell(
                                new TableLayout(tableRows)
                                    )
                            )
                    {
                        // This lets the list row take the extra height when the resizable dialog
                        // grows.
                        ScaleHeight = true
                    },
                    new TableLayout(
                        new TableRow(buttons)
                    )
                )

            };

            // This call blocks until a button or the window closes the dialog; Enter and Escape
            // trigger the default and abort buttons.
            dlg.ShowModal();

            RhinoApp.WriteLine("named views imported");


            return Result.Success;
        }
    }


}
