// A replacement of Eto written for Corgi from its callers in src/: the `Eto` namespace
// (Widget, Style, Platform). Controls are drawn by System.Windows.Forms.
using System;
using System.Collections.Generic;

namespace Eto
{
    /// <summary>Base of every Eto object: an id, a style name, the native object behind it.</summary>
    public abstract class Widget : IDisposable
    {
        string style;
        public string ID { get; set; }
        /// <summary>Setting a style runs the handlers registered for it with <see cref="Eto.Style.Add{T}"/>.</summary>
        public string Style { get => style; set { style = value; Eto.Style.Apply(this); } }
        /// <summary>The System.Windows.Forms (or System.Drawing) object that draws this widget.</summary>
        public virtual object ControlObject => null;
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>Named styles: a handler per style name and widget type, run when a widget takes that style.</summary>
    public static class Style
    {
        static readonly List<(string name, Type type, Action<Widget> handler)> handlers = new List<(string, Type, Action<Widget>)>();

        public static void Add<T>(string style, Action<T> handler) where T : Widget
            => handlers.Add((style, typeof(T), w => handler((T)w)));

        internal static void Apply(Widget widget)
        {
            var names = (widget.Style ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var h in handlers)
                if (Array.IndexOf(names, h.name) >= 0 && h.type.IsInstanceOfType(widget)) h.handler(widget);
        }
    }

    /// <summary>The one platform here: Windows Forms (not a Mac).</summary>
    public class Platform
    {
        public static Platform Instance { get; } = new Platform();
        public bool IsMac => false;
    }
}
