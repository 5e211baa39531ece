/*
 * Paints a scrollable list of InstalledMod rows, 52px each, with hover highlighting,
 * multi-selection, arrow-key navigation and a thin custom scrollbar that can be dragged or clicked
 * to jump. _scroll is a pixel offset shared by painting, hit-testing, the wheel, the keyboard and
 * the scrollbar, and each of them keeps it within 0..MaxScroll. Clicks and arrow keys rebuild _sel
 * and raise SelectionChanged, and SetItems raises it after clearing. Double-clicking a row raises
 * OpenRequested.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ModImporter
{
    // 模组列表（仿资源管理器）
    class ModList : Widget
    {
        public event EventHandler OpenRequested;
        public event EventHandler SelectionChanged;

        public List<InstalledMod> Items = new List<InstalledMod>();
        /// <summary>
        /// Holds the selected items in the order they were added; the last one is the starting
        /// point for arrow keys.
        /// </summary>
        List<InstalledMod> _sel = new List<InstalledMod>();
        const int RowH = 52;
        int _scroll, _hover = -1;
        /// <summary>
        /// Anchor row for Shift ranges; -1 means there is none.
        /// </summary>
        int _lastClick = -1;

        public ModList() { BackColor = Theme.Inset; Cursor = Cursors.Default; }

        /// <summary>
        /// Returns the internal list itself, so callers see later changes and their own edits
        /// affect the control.
        /// </summary>
        public List<InstalledMod> Selected { get { return _sel; } }

        /// <summary>
        /// Takes the passed list as it is, then resets selection, anchor and scroll before
        /// notifying listeners.
        /// </summary>
        public void SetItems(List<InstalledMod> items)
        {
            Items = items;
            _sel.Clear();
            _lastClick = -1;
            _scroll = 0;
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            this.Invalidate();
        }

        int ContentH { get { return Items.Count * RowH; } }
        /// <summary>
        /// Ten rows make 520px of content; at H = 300 that allows 220px of scrolling.
        /// </summary>
        int MaxScroll { get { return Math.Max(0, ContentH - (int)H); } }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_scroll > MaxScroll) _scroll = MaxScroll;
            this.Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Each wheel notch scrolls RowH + 26 = 78px.
            int ns = _scroll - e.Delta / 120 * (RowH + 26);
            if (ns < 0) ns = 0; if (ns > MaxScroll) ns = MaxScroll;
            if (ns != _scroll) { _scroll = ns; this.Invalidate(); }
            base.OnMouseWheel(e);
        }

        int IndexAt(Point p)
        {
            // 滚动条区域
            if (p.X > W - 6 && ContentH > H) return -1;
            // With p.Y = 100 and _scroll = 30, (100 + 30) / 52 gives row 2.
            int idx = (p.Y + _scroll) / RowH;
            if (idx < 0 || idx >= Items.Count) return -1;
            return idx;
        }

        bool _dragBar; int _dragOffset;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While the thumb is dragged, mouse movement only scrolls and the hover row is left as
            // it was.
            if (_dragBar) { UpdateBarDrag(Logical(e.Location).Y); return; }
            int i = IndexAt(Logical(e.Location));
            if (i != _hover)
            {
                _hover = i;
                Cursor = i >= 0 ? Cursors.Hand : Cursors.Default;
                this.Invalidate();
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseLeave(EventArgs e) { _hover = -1; Cursor = Cursors.Default; this.Invalidate(); base.OnMouseLeave(e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            Point lp = Logical(e.Location);
            int bx = (int)(W - 14);
            // While content overflows, left presses in the right 14px go to the scrollbar, a wider
            // target than the painted bar.
            if (ContentH > H && lp.X >= bx)
            {
                int track = (int)H - 8;
                // Uses the same thumb geometry as painting: at H = 300 and ContentH = 520, the
                // 292px track gets a 168px thumb, never less than 28px.
                int thumb = Math.Max(28, (int)(H / ContentH * track));
                int ty = 4 + (MaxScroll == 0 ? 0 : (int)((double)_scroll / MaxScroll * (track - thumb)));
                // A press on the thumb starts a drag and stores where the thumb was grabbed, so
                // the thumb does not jump. A press elsewhere on the track scrolls until the thumb
                // centres on the pointer.
                if (lp.Y >= ty && lp.Y <= ty + thumb) { _dragBar = true; _dragOffset = lp.Y - ty; }
                else { int ns = (int)((double)(lp.Y - 4 - thumb / 2) / Math.Max(1, track - thumb) * MaxScroll); _scroll = Math.Max(0, Math.Min(MaxScroll, ns)); this.Invalidate(); }
                return;
            }
            int i = IndexAt(lp);
            if (i < 0) return;
            bool ctrl = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            bool shift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            if (ctrl)
            {
                // Ctrl toggles one row and moves the anchor to it.
                if (_sel.Contains(Items[i])) _sel.Remove(Items[i]); else _sel.Add(Items[i]);
                _lastClick = i;
            }
            else if (shift && _lastClick >= 0)
            {
                // Shift replaces the selection with the inclusive range from the anchor, and the
                // anchor does not move. With anchor 2, a Shift-click on 5 selects rows 2 to 5, and
                // a later Shift-click on 0 selects 0 to 2. With no anchor, a Shift-click acts as a
                // plain click.
                _sel.Clear();
                int a = Math.Min(_lastClick, i), b = Math.Max(_lastClick, i);
                for (int k = a; k <= b; k++) _sel.Add(Items[k]);
            }
            else
            {
                _sel.Clear();
                _sel.Add(Items[i]);
                _lastClick = i;
            }
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            this.Invalidate();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Releasing any mouse button ends a thumb drag.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) { _dragBar = false; base.OnMouseUp(e); }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            int i = IndexAt(Logical(e.Location));
            if (i >= 0)
            {
                // A double-click on an unselected row makes it the only selection; on a selected
                // row the existing multi-selection is kept for the open request.
                if (_sel.Count == 0 || !_sel.Contains(Items[i])) { _sel.Clear(); _sel.Add(Items[i]); this.Invalidate(); }
                if (OpenRequested != null) OpenRequested(this, EventArgs.Empty);
            }
            base.OnMouseDoubleClick(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Marking these as input keys lets them reach OnKeyDown instead of moving focus.
            // Delete is not handled here and goes on to base.OnKeyDown.
            if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Delete) return true;
            return base.IsInputKey(keyData);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Items.Count == 0) return;
            int cur = -1;
            // With nothing selected, cur is -1, so Down selects the first row and Up falls
            // through.
            if (_sel.Count > 0) cur = Items.IndexOf(_sel[_sel.Count - 1]);
            // At either end of the list, and for other keys, the key goes to base without touching
            // the selection.
            if (e.KeyCode == Keys.Down && cur < Items.Count - 1) cur++;
            else if (e.KeyCode == Keys.Up && cur > 0) cur--;
            else { base.OnKeyDown(e); return; }
            _sel.Clear();
            _sel.Add(Items[cur]);
            _lastClick = cur;
            EnsureVisible(cur);
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            this.Invalidate();
        }

        void EnsureVisible(int i)
        {
            int top = i * RowH;
            if (top < _scroll) _scroll = top;
            // Scrolls just enough to show the whole row, lining it up with the top or bottom edge.
            if (top + RowH > _scroll + H) _scroll = (int)(top + RowH - H);
            if (_scroll < 0) _scroll = 0; if (_scroll > MaxScroll) _scroll = MaxScroll;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float w = W, h = H;
            RectangleF box = new RectangleF(0.5f, 0.5f, w - 1, h - 1);
            Theme.FillRound(g, box, 10, Theme.Inset);
            Theme.StrokeRound(g, box, 10, Theme.Border, 1);

            if (Items.Count == 0)
            {
                Theme.Txt(g, Lang.T("list_empty"), Theme.F(10f, FontStyle.Bold), Color.FromArgb(92, 103, 118),
                    new RectangleF(0, h / 2 - 22, w, 24), StringAlignment.Center, StringAlignment.Center);
                Theme.Txt(g, Lang.T("list_empty_hint"), Theme.F(8.5f), Color.FromArgb(76, 87, 101),
                    new RectangleF(0, h / 2 + 2, w, 20), StringAlignment.Center, StringAlignment.Center);
                return;
            }

            // Only rows that overlap the viewport are drawn; _scroll = 130 and h = 300 give rows 2
            // to 8.
            int first = Math.Max(0, _scroll / RowH);
            int last = Math.Min(Items.Count - 1, (int)((_scroll + h) / RowH));
            for (int i = first; i <= last; i++)
            {
                // Rows are offset by -_scroll and inset 1px, which leaves a 2px gap between them.
                RectangleF row = new RectangleF(1, i * RowH - _scroll + 1, w - 2, RowH - 2);
                bool sel = _sel.Contains(Items[i]);
                if (sel)
                {
                    Theme.FillRound(g, row, 8, Color.FromArgb(32, 38, 47));
                    Theme.FillRound(g, new RectangleF(row.X + 6, row.Y + 12, 3, row.Height - 24), 1.5f, Theme.Accent);
                }
                else if (i == _hover)
                    Theme.FillRound(g, row, 8, Color.FromArgb(26, 32, 40));

                InstalledMod m = Items[i];
                // External mods are drawn in dimmer colours.
                Color nameC = m.External ? Theme.TextDim : Theme.Text;
                Theme.Txt(g, m.Name, Theme.F(9.5f, FontStyle.Bold), nameC, row.X + 16, row.Y + 9);
                string size = Theme.Size(m.Size);
                string info = m.InfoLabel;
                string meta = m.TypeLabel;
                // Joins type, size and info with separators and skips any empty part.
                if (size != "") meta += "   ·   " + size;
                if (info != "") meta += "   ·   " + info;
                Theme.Txt(g, meta, Theme.F(8f), m.External ? Color.FromArgb(96, 107, 122) : Theme.TextMuted,
                    row.X + 16, row.Y + 29);
                Ico.Draw(g, Glyph.Folder, new RectangleF(row.Right - 26, row.Y + 18, 15, 15),
                    sel ? Theme.A(190, Theme.Accent) : Color.FromArgb(70, 82, 97), 1.3f);
                using (Pen sp = new Pen(Color.FromArgb(21, 27, 34), 1))
                    g.DrawLine(sp, row.X + 12, row.Bottom + 1, row.Right - 12, row.Bottom + 1);
            }
            // 顶部内阴影
            using (LinearGradientBrush ib = new LinearGradientBrush(new RectangleF(0, 0, w, 12),
                Color.FromArgb(70, 17, 21, 27), Color.FromArgb(0, 17, 21, 27), 90f))
                g.FillRectangle(ib, new RectangleF(1, 1, w - 2, 12));

            // 滚动条
            if (ContentH > H)
            {
                // The painted thumb uses the same track and minimum size as the hit test in
                // OnMouseDown.
                float track = H - 8;
                float thumbH = Math.Max(28, track * H / ContentH);
                float ty = 4 + (MaxScroll == 0 ? 0 : (track - thumbH) * _scroll / MaxScroll);
                Theme.FillRound(g, new RectangleF(w - 7, 4, 3, track), 1.5f, Color.FromArgb(26, 32, 41));
                Theme.FillRound(g, new RectangleF(w - 7, ty, 3, thumbH), 1.5f, Color.FromArgb(72, 84, 99));
            }
        }

        void UpdateBarDrag(int y)
        {
            float track = H - 8, thumbH = Math.Max(28, track * H / ContentH);
            // Turns the pointer position, minus the grab offset and the 4px top margin, into a
            // fraction of the free track; Max guards against dividing by zero when the thumb fills
            // the track. With a free track of 124 and the thumb top dragged to y = 66, the
            // fraction is 0.5, which gives _scroll = 110 of 220.
            float ty = (y - _dragOffset - 4) / Math.Max(1f, track - thumbH);
            if (ty < 0) ty = 0; if (ty > 1) ty = 1;
            _scroll = (int)(ty * MaxScroll);
            this.Invalidate();
        }
    }
}
