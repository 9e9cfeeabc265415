// A replacement of Eto written for Corgi from its callers in src/: the GridView of `Eto.Forms`
// (columns, text cells, bindings), drawn as a System.Windows.Forms DataGridView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using swf = System.Windows.Forms;
using sd = System.Drawing;

namespace Eto.Forms
{
    /// <summary>A grid of read-only rows, one per item of DataStore, one cell per column.</summary>
    public class GridView : Control
    {
        IEnumerable<object> dataStore;
        List<object> items = new List<object>();
        swf.DataGridView Grid => (swf.DataGridView)Native;

        public GridView() : base(new swf.DataGridView
        {
            ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            RowHeadersVisible = false, SelectionMode = swf.DataGridViewSelectionMode.FullRowSelect,
            BackgroundColor = sd.SystemColors.Window,
        })
        {
            Columns.CollectionChanged += (s, e) => Fill();
            Grid.ColumnHeaderMouseClick += (s, e) =>
            {
                var column = e.ColumnIndex >= 0 && e.ColumnIndex < Columns.Count ? Columns[e.ColumnIndex] : null;
                if (column != null && column.Sortable) ColumnHeaderClick?.Invoke(this, new GridColumnEventArgs(column));
            };
            Grid.CellFormatting += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.RowIndex < items.Count && e.ColumnIndex >= 0 && e.ColumnIndex < Columns.Count)
                    CellFormatting?.Invoke(this, new GridCellFormatEventArgs(Columns[e.ColumnIndex], items[e.RowIndex], e.RowIndex));
            };
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        /// <summary>The items shown; a collection that tells of its changes is shown anew at each change.</summary>
        public IEnumerable<object> DataStore
        {
            get => dataStore;
            set
            {
                if (dataStore is INotifyCollectionChanged old) old.CollectionChanged -= OnStoreChanged;
                dataStore = value;
                if (dataStore is INotifyCollectionChanged now) now.CollectionChanged += OnStoreChanged;
                Fill();
            }
        }

        public event EventHandler<GridColumnEventArgs> ColumnHeaderClick;
        public event EventHandler<GridCellFormatEventArgs> CellFormatting;

        void OnStoreChanged(object sender, NotifyCollectionChangedEventArgs e) => Fill();

        void Fill()
        {
            var g = Grid;
            g.Rows.Clear();
            g.Columns.Clear();
            foreach (var c in Columns)
                g.Columns.Add(new swf.DataGridViewTextBoxColumn { HeaderText = c.HeaderText, Name = c.ID, SortMode = swf.DataGridViewColumnSortMode.NotSortable });
            items = dataStore?.ToList() ?? new List<object>();
            if (Columns.Count > 0)
                foreach (var item in items)
                    g.Rows.Add(Columns.Select(c => (object)(c.DataCell as TextBoxCell)?.Binding?.GetValue(item)).ToArray());
            // Show every row and column: the grid is as large as its content (a Scrollable around it scrolls).
            int width = 2, height = g.ColumnHeadersHeight + 2;
            foreach (swf.DataGridViewColumn c in g.Columns)
            {
                var texts = new[] { c.HeaderText }.Concat(g.Rows.Cast<swf.DataGridViewRow>().Select(r => r.Cells[c.Index].Value as string));
                c.Width = texts.Max(t => swf.TextRenderer.MeasureText(t ?? "", g.Font).Width) + 16;
                width += c.Width;
            }
            foreach (swf.DataGridViewRow r in g.Rows) height += r.Height;
            g.MinimumSize = g.Size = new sd.Size(width, height);
        }
    }

    /// <summary>
    /// There is no Editable setting as in Eto, so every cell of this grid is read-only. Its only
    /// cell type, TextBoxCell, takes its text through a binding that can only read.
    /// </summary>
    public class GridColumn : Widget
    {
        public string HeaderText { get; set; }
        public Cell DataCell { get; set; }
        public bool Sortable { get; set; }
    }

    public abstract class Cell : Widget { }

    public class TextBoxCell : Cell
    {
        public IndirectBinding<string> Binding { get; set; }
    }

    public static class Binding
    {
        /// <summary>A binding that reads a value from an item.</summary>
        public static IndirectBinding<TValue> Property<T, TValue>(Func<T, TValue> getValue) => new IndirectBinding<TValue>(o => getValue((T)o));
    }

    public class IndirectBinding<T>
    {
        readonly Func<object, T> get;
        internal IndirectBinding(Func<object, T> get) { this.get = get; }
        public T GetValue(object dataItem) => get(dataItem);
    }

    public class GridColumnEventArgs : EventArgs
    {
        public GridColumnEventArgs(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }

    /// <summary>
    /// Only the column, item and row reach a handler. Eto's event arguments also let the handler
    /// set the cell's font and colours, which this stub does not offer.
    /// </summary>
    public class GridCellFormatEventArgs : EventArgs
    {
        public GridCellFormatEventArgs(GridColumn column, object item, int row) { Column = column; Item = item; Row = row; }
        public GridColumn Column { get; }
        public object Item { get; }
        public int Row { get; }
    }
}
