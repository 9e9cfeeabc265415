// A replacement of Eto written for Corgi from its callers in src/: the layouts of `Eto.Forms`
// (DynamicLayout, TableLayout, TableRow, TableCell), drawn as System.Windows.Forms TableLayoutPanels.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using swf = System.Windows.Forms;

namespace Eto.Forms
{
    static class Tables
    {
        internal static swf.TableLayoutPanel New() => new swf.TableLayoutPanel
        { AutoSize = true, AutoSizeMode = swf.AutoSizeMode.GrowAndShrink, Margin = swf.Padding.Empty };

        /// <summary>Lays out rows of cells (null: empty) in a table; a row or column that scales takes the
        /// space left; when none is set to scale, the last one does, as in Eto.</summary>
        internal static swf.TableLayoutPanel Fill(swf.TableLayoutPanel t, swf.Control[][] rows, bool[] scaleRows, bool[] scaleColumns)
        {
            int nr = Math.Max(1, rows.Length), nc = Math.Max(1, rows.Select(r => r.Length).DefaultIfEmpty(0).Max());
            t.SuspendLayout();
            t.Controls.Clear(); t.RowStyles.Clear(); t.ColumnStyles.Clear();
            t.RowCount = nr; t.ColumnCount = nc;
            bool anyRow = scaleRows.Any(b => b), anyColumn = scaleColumns.Any(b => b);
            for (int i = 0; i < nr; i++)
                t.RowStyles.Add((i < scaleRows.Length && scaleRows[i]) || (!anyRow && i == nr - 1)
                    ? new swf.RowStyle(swf.SizeType.Percent, 100) : new swf.RowStyle(swf.SizeType.AutoSize));
            for (int j = 0; j < nc; j++)
                t.ColumnStyles.Add((j < scaleColumns.Length && scaleColumns[j]) || (!anyColumn && j == nc - 1)
                    ? new swf.ColumnStyle(swf.SizeType.Percent, 100) : new swf.ColumnStyle(swf.SizeType.AutoSize));
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < rows[i].Length; j++)
                    if (rows[i][j] != null) { rows[i][j].Dock = swf.DockStyle.Fill; t.Controls.Add(rows[i][j], j, i); }
            t.ResumeLayout(true);
            return t;
        }
    }

    /// <summary>A layout built from vertical sections (rows) and horizontal sections (columns).</summary>
    public class DynamicLayout : Panel
    {
        class Section { public bool Vertical; public Section Parent; public readonly List<object> Items = new List<object>(); }

        readonly Section top = new Section { Vertical = true };
        Section current;
        bool built;

        public DynamicLayout() : base(Tables.New()) { current = top; }

        public Size DefaultSpacing { get; set; }
        public Size? Spacing { get; set; }

        public void BeginVertical() => Begin(true);
        public void EndVertical() => End();
        public void BeginHorizontal() => Begin(false);
        public void EndHorizontal() => End();
        /// <summary>Adds a control to the current section; null adds a space that scales.</summary>
        public void Add(Control control) => Put(control);
        /// <summary>Adds a row of controls.</summary>
        public void AddRow(params Control[] controls) => Put(Make(false, controls));
        /// <summary>Adds a column of controls.</summary>
        public void AddColumn(params Control[] controls) => Put(Make(true, controls));

        Section Make(bool vertical, Control[] controls)
        {
            var s = new Section { Vertical = vertical, Parent = current };
            s.Items.AddRange(controls ?? new Control[] { null });
            return s;
        }
        void Begin(bool vertical) { var s = Make(vertical, new Control[0]); Put(s); current = s; }
        void End() { current = current.Parent ?? top; }
        void Put(object item) { current.Items.Add(item); if (built) Build(); }

        internal override swf.Control Native { get { if (!built) Build(); return base.Native; } }

        void Build()
        {
            built = true;
            var sp = Spacing ?? DefaultSpacing;
            // Spacing becomes a margin around each control. With a Spacing of 5 that is 2 on the
            // left and top and 3 on the right and bottom, so neighbours end up 5 apart. Unlike
            // Eto, whose spacing lies only between cells, half of it also pads the outer edge of
            // the layout.
            var margin = new swf.Padding(sp.Width / 2, sp.Height / 2, sp.Width - sp.Width / 2, sp.Height - sp.Height / 2);
            Fill((swf.TableLayoutPanel)base.Native, top, margin);
        }

        static swf.TableLayoutPanel Fill(swf.TableLayoutPanel t, Section s, swf.Padding margin)
        {
            var cells = s.Items.Select(item =>
            {
                if (item is Section sub) return Fill(Tables.New(), sub, margin);
                if (item is Control c) { c.Native.Margin = margin; return c.Native; }
                return null;
            }).ToArray();
            var scale = s.Items.Select(i => i == null).ToArray();
            return s.Vertical ? Tables.Fill(t, cells.Select(c => new[] { c }).ToArray(), scale, new[] { true })
                              : Tables.Fill(t, new[] { cells }, new[] { true }, scale);
        }
    }

    /// <summary>A table of rows of cells.</summary>
    public class TableLayout : Control
    {
        public TableLayout(params TableRow[] rows) : this((IEnumerable<TableRow>)rows) { }
        public TableLayout(IEnumerable<TableRow> rows) : base(Tables.New())
        {
            var list = rows.Where(r => r != null).ToList();
            Tables.Fill((swf.TableLayoutPanel)Native,
                list.Select(r => r.Cells.Select(c => c?.Control?.Native).ToArray()).ToArray(),
                list.Select(r => r.ScaleHeight).ToArray(), new bool[0]);
        }
    }

    public class TableRow
    {
        public TableRow(params TableCell[] cells) { Cells = (cells ?? new TableCell[0]).ToList(); }
        internal List<TableCell> Cells { get; }
        public bool ScaleHeight { get; set; }
        public static implicit operator TableRow(Control control) => new TableRow(control);
    }

    public class TableCell
    {
        public TableCell(Control control) { Control = control; }
        internal Control Control { get; }
        public static implicit operator TableCell(Control control) => new TableCell(control);
    }
}
