// A replacement of Eto written for Corgi from its callers in src/: the controls and windows of
// `Eto.Forms`, each drawn by a real System.Windows.Forms control (ControlObject).
using System;
using System.Linq;
using Eto.Drawing;
using swf = System.Windows.Forms;
using sd = System.Drawing;

namespace Eto.Forms
{
    public enum WindowStyle { Default, None, Utility }
    public enum TextAlignment { Left, Center, Right }

    public abstract class Control : Widget
    {
        readonly swf.Control native;
        /// <summary>
        /// This holds only this control's own value. In Eto, a control without a DataContext of its
        /// own reads its parent's, but nothing here passes a DataContext down to child controls, so
        /// each bound control needs it set directly.
        /// </summary>
        object dataContext;
        internal bool SizeSet;

        internal Control(swf.Control native) { this.native = native; }
        internal virtual swf.Control Native => native;
        public override object ControlObject => Native;

        public int Width
        {
            get => native.Width;
            set { native.Width = value; native.MinimumSize = new sd.Size(value, native.MinimumSize.Height); SizeSet = true; }
        }
        public Eto.Drawing.Size Size
        {
            get => new Eto.Drawing.Size(native.Width, native.Height);
            set { native.Size = native.MinimumSize = new sd.Size(value.Width, value.Height); SizeSet = true; }
        }
        /// <summary>The object that this control's bindings read and write.</summary>
        public object DataContext { get => dataContext; set { dataContext = value; DataContextChanged?.Invoke(this, EventArgs.Empty); } }
        public event EventHandler<EventArgs> DataContextChanged;

        protected override void Dispose(bool disposing) => native.Dispose();
    }

    /// <summary>A System.Windows.Forms panel whose preferred size is that of its (docked) content.</summary>
    class ContentPanel : swf.Panel
    {
        public override sd.Size GetPreferredSize(sd.Size proposedSize)
        {
            var c = Controls.Cast<swf.Control>().FirstOrDefault();
            var s = c == null ? sd.Size.Empty : c.GetPreferredSize(sd.Size.Empty);
            return new sd.Size(Math.Max(s.Width, c?.MinimumSize.Width ?? 0) + Padding.Horizontal, Math.Max(s.Height, c?.MinimumSize.Height ?? 0) + Padding.Vertical);
        }
    }

    /// <summary>A control holding one other control, its Content.</summary>
    public class Panel : Control
    {
        Control content;
        public Panel() : this(new ContentPanel()) { }
        internal Panel(swf.Control native) : base(native) { }

        public Control Content
        {
            get => content;
            set
            {
                content = value;
                var n = base.Native;
                n.SuspendLayout();
                n.Controls.Clear();
                if (value != null) { var c = value.Native; Place(c); n.Controls.Add(c); }
                n.ResumeLayout(true);
            }
        }
        internal virtual void Place(swf.Control c) { c.Dock = swf.DockStyle.Fill; c.Margin = swf.Padding.Empty; }

        public Eto.Drawing.Padding Padding
        {
            get { var p = base.Native.Padding; return new Eto.Drawing.Padding { Left = p.Left, Top = p.Top, Right = p.Right, Bottom = p.Bottom }; }
            set => base.Native.Padding = new swf.Padding(value.Left, value.Top, value.Right, value.Bottom);
        }
    }

    /// <summary>A panel that scrolls its content when the content is larger than the panel.</summary>
    public class Scrollable : Panel
    {
        /// <summary>
        /// Content is always stretched to at least the visible area, as Eto does with
        /// ExpandContentWidth and ExpandContentHeight left on. This stub has neither setting, so
        /// the stretching can't be turned off.
        /// </summary>
        public Scrollable() : base(new ContentPanel { AutoScroll = true })
        {
            var n = base.Native;
            n.Resize += (s, e) => { if (Content != null) Content.Native.MinimumSize = n.ClientSize - n.Padding.Size; };
        }
        internal override void Place(swf.Control c) { c.Dock = swf.DockStyle.None; c.Location = sd.Point.Empty; c.Margin = swf.Padding.Empty; }
    }

    /// <summary>A top-level window: a System.Windows.Forms Form.</summary>
    public abstract class Window : Panel
    {
        bool resizable = true, modal, disposePending;
        WindowStyle windowStyle;
        internal swf.Form NativeForm => (swf.Form)base.Native;

        protected Window() : base(new swf.Form { StartPosition = swf.FormStartPosition.CenterScreen })
        {
            NativeForm.FormClosed += (s, e) => Closed?.Invoke(this, EventArgs.Empty);
        }

        public string Title { get => NativeForm.Text; set => NativeForm.Text = value; }
        public bool Resizable { get => resizable; set { resizable = value; SetBorder(); } }
        public bool Maximizable { get => NativeForm.MaximizeBox; set => NativeForm.MaximizeBox = value; }
        public bool Minimizable { get => NativeForm.MinimizeBox; set => NativeForm.MinimizeBox = value; }
        public bool ShowInTaskbar { get => NativeForm.ShowInTaskbar; set => NativeForm.ShowInTaskbar = value; }
        public WindowStyle WindowStyle { get => windowStyle; set { windowStyle = value; SetBorder(); } }
        public event EventHandler<EventArgs> Closed;

        void SetBorder() => NativeForm.FormBorderStyle = windowStyle == WindowStyle.None ? swf.FormBorderStyle.None
            : windowStyle == WindowStyle.Utility ? (resizable ? swf.FormBorderStyle.SizableToolWindow : swf.FormBorderStyle.FixedToolWindow)
            : resizable ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedDialog;

        public void Close() { if (!NativeForm.IsDisposed) NativeForm.Close(); }

        /// <summary>Sizes the window to its content, unless a size was set.</summary>
        internal void FitToContent()
        {
            if (SizeSet || Content == null) return;
            var s = Content.Native.GetPreferredSize(sd.Size.Empty);
            s = new sd.Size(Math.Max(s.Width, Content.Native.MinimumSize.Width), Math.Max(s.Height, Content.Native.MinimumSize.Height));
            NativeForm.ClientSize = s + NativeForm.Padding.Size;
        }

        internal void RunModal(Control owner)
        {
            FitToContent();
            var ownerForm = owner?.Native as swf.Form;
            modal = true;
            try { if (ownerForm != null && ownerForm.Visible) NativeForm.ShowDialog(ownerForm); else NativeForm.ShowDialog(); }
            finally { modal = false; if (disposePending) NativeForm.Dispose(); }
        }

        protected override void Dispose(bool disposing) { if (modal) disposePending = true; else NativeForm.Dispose(); }
    }

    /// <summary>A modal window.</summary>
    public class Dialog : Window
    {
        Button defaultButton, abortButton;
        public Dialog() { Resizable = false; Maximizable = false; Minimizable = false; }

        public Button DefaultButton { get => defaultButton; set { defaultButton = value; NativeForm.AcceptButton = (swf.IButtonControl)value?.Native; } }
        public Button AbortButton { get => abortButton; set { abortButton = value; NativeForm.CancelButton = (swf.IButtonControl)value?.Native; } }

        public void ShowModal() => RunModal(null);
        public void ShowModal(Control owner) => RunModal(owner);
    }

    /// <summary>A modeless window.</summary>
    public class Form : Window
    {
        public void Show() { FitToContent(); NativeForm.Show(); }
    }

    public class Button : Control
    {
        /// <summary>
        /// Buttons here size to their text alone. Eto gives buttons a default minimum size, which
        /// this stub does not apply.
        /// </summary>
        public Button() : base(new swf.Button { AutoSize = true, AutoSizeMode = swf.AutoSizeMode.GrowAndShrink }) { Native.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty); }
        public string Text { get => Native.Text; set => Native.Text = value; }
        public event EventHandler<EventArgs> Click;
    }

    public class Label : Control
    {
        TextAlignment alignment;
        public Label() : base(new swf.Label { AutoSize = true }) { }
        public string Text { get => Native.Text; set => Native.Text = value; }
        public TextAlignment TextAlignment
        {
            get => alignment;
            set
            {
                alignment = value;
                ((swf.Label)Native).TextAlign = value == TextAlignment.Right ? sd.ContentAlignment.TopRight
                    : value == TextAlignment.Center ? sd.ContentAlignment.TopCenter : sd.ContentAlignment.TopLeft;
            }
        }
    }

    public class CheckBox : Control
    {
        swf.CheckBox Box => (swf.CheckBox)Native;
        public CheckBox() : base(new swf.CheckBox { AutoSize = true })
        {
            // Mono raises CheckedChanged or CheckStateChanged or both: report each change of Checked once.
            bool? last = false;
            EventHandler changed = (s, e) => { if (Checked != last) { last = Checked; CheckedChanged?.Invoke(this, EventArgs.Empty); } };
            Box.CheckedChanged += changed;
            Box.CheckStateChanged += changed;
            CheckedBinding = new BindableBinding<CheckBox, bool?>(this, c => c.Checked, (c, v) => c.Checked = v, h => CheckedChanged += h);
        }
        public string Text { get => Box.Text; set => Box.Text = value; }
        public bool? Checked
        {
            get => Box.CheckState == swf.CheckState.Indeterminate ? (bool?)null : Box.Checked;
            set => Box.CheckState = value == null ? swf.CheckState.Indeterminate : value.Value ? swf.CheckState.Checked : swf.CheckState.Unchecked;
        }
        public event EventHandler<EventArgs> CheckedChanged;
        public BindableBinding<CheckBox, bool?> CheckedBinding { get; }
    }

    public class TextBox : Control
    {
        public TextBox() : base(new swf.TextBox()) { }
        public string Text { get => Native.Text; set => Native.Text = value; }
    }

    public class Slider : Control
    {
        swf.TrackBar Bar => (swf.TrackBar)Native;
        public Slider() : base(new swf.TrackBar { TickStyle = swf.TickStyle.None }) { Bar.ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty); }
        public int MinValue { get => Bar.Minimum; set => Bar.Minimum = value; }
        public int MaxValue { get => Bar.Maximum; set => Bar.Maximum = value; }
        public int Value { get => Bar.Value; set => Bar.Value = value; }
        public event EventHandler<EventArgs> ValueChanged;
    }

    public class ImageView : Control
    {
        Image image;
        public ImageView() : base(new swf.PictureBox { SizeMode = swf.PictureBoxSizeMode.Zoom }) { }
        public Image Image { get => image; set { image = value; ((swf.PictureBox)Native).Image = value?.Native; } }
    }

    /// <summary>The system clipboard, through System.Windows.Forms.Clipboard.</summary>
    public class Clipboard : Widget
    {
        public string Text
        {
            get => swf.Clipboard.GetText();
            set { if (string.IsNullOrEmpty(value)) swf.Clipboard.Clear(); else swf.Clipboard.SetText(value); }
        }
    }

    /// <summary>A property of a control that can be bound to the control's DataContext.</summary>
    public class BindableBinding<T, TValue> where T : Control
    {
        readonly T control;
        readonly Func<T, TValue> get;
        readonly Action<T, TValue> set;
        readonly Action<EventHandler<EventArgs>> onChanged;

        internal BindableBinding(T control, Func<T, TValue> get, Action<T, TValue> set, Action<EventHandler<EventArgs>> onChanged)
        { this.control = control; this.get = get; this.set = set; this.onChanged = onChanged; }

        /// <summary>Writes the control's value to its DataContext when it changes; reads it when the DataContext is set.</summary>
        public void BindDataContext<TObject>(Func<TObject, TValue> getValue, Action<TObject, TValue> setValue)
        {
            onChanged((s, e) => { if (control.DataContext is TObject o) setValue(o, get(control)); });
            control.DataContextChanged += (s, e) => { if (control.DataContext is TObject o) set(control, getValue(o)); };
            if (control.DataContext is TObject d) set(control, getValue(d));
        }
    }
}
