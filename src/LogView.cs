/*
 * Keeps an in-memory list of timestamped, coloured messages capped at 600 entries. It paints a
 * window of that list starting at entry _start, with times in a monospace column and messages
 * beside them. New messages keep the view pinned to the end only when it was already there. The
 * mouse wheel and resizing move or clamp _start within 0..MaxStart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

namespace ModImporter
{
    // 日志滚动区（仿终端）
    class LogView : Widget
    {
        class Entry { public string Time; public string Msg; public Color C; }
        List<Entry> _items = new List<Entry>();
        const float LineH = 21f;
        int _start;

        public LogView() { BackColor = Theme.Inset; }
        /// <summary>
        /// Counts the whole rows that fit below a 14px margin, at least one; H = 200 gives 186 / 21
        /// = 8.
        /// </summary>
        int VisibleCount { get { return Math.Max(1, (int)((H - 14) / LineH)); } }
        int MaxStart { get { return Math.Max(0, _items.Count - VisibleCount); } }

        public void Add(string msg, Color c)
        {
            // Measured before adding, so a view scrolled back stays where it is while a view at
            // the end follows new lines.
            bool atBottom = _start >= MaxStart;
            Entry e = new Entry();
            e.Time = DateTime.Now.ToString("HH:mm:ss");
            e.Msg = msg; e.C = c;
            _items.Add(e);
            if (_items.Count > 600) _items.RemoveAt(0);
            if (atBottom) _start = MaxStart;
            this.Invalidate();
        }
        public void Clear() { _items.Clear(); _start = 0; this.Invalidate(); }
        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Entry it in _items) sb.AppendLine(it.Time + "   " + it.Msg);
            return sb.ToString();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Uses integer notches of 120, three lines each, and wheel up lowers _start; a delta
            // under one notch does nothing.
            int ns = _start - e.Delta / 120 * 3;
            if (ns < 0) ns = 0; if (ns > MaxStart) ns = MaxStart;
            if (ns != _start) { _start = ns; this.Invalidate(); }
            base.OnMouseWheel(e);
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_start > MaxStart) _start = MaxStart;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float w = W, h = H;
            RectangleF r = new RectangleF(0.5f, 0.5f, w - 1, h - 1);
            Theme.FillRound(g, r, 10, Theme.Inset);
            Theme.StrokeRound(g, r, 10, Theme.BorderSoft, 1f);

            if (_items.Count == 0)
            {
                Theme.Txt(g, Lang.T("log_wait"), Theme.F(8.5f), Color.FromArgb(78, 89, 104), 16, 14);
                return;
            }

            System.Drawing.Drawing2D.GraphicsState st = g.Save();
            using (GraphicsPath clip = Theme.Round(new RectangleF(1, 1, w - 2, h - 2), 10))
                g.SetClip(clip);
            // One extra row covers a partly visible last line, and the y check stops rows that
            // fall past the bottom edge.
            int last = Math.Min(_items.Count, _start + VisibleCount + 1);
            for (int i = _start; i < last; i++)
            {
                float y = 12 + (i - _start) * LineH;
                if (y > h - 6) break;
                Theme.Txt(g, _items[i].Time, Theme.Mono(8f), Color.FromArgb(84, 96, 111), 14, y + 1);
                Theme.Txt(g, _items[i].Msg, Theme.F(8.5f), _items[i].C, 70, y);
            }
            g.Restore(st);
        }
    }
}
