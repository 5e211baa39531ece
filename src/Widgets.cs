/*
 * Custom-painted WinForms controls built on Widget, which turns on double-buffered user painting
 * and converts between pixels and the logical units all drawing uses. Each derived control keeps a
 * hover flag (PillButton also keeps a pressed flag) that mouse events set before calling
 * Invalidate. OnPaint then picks Theme colours from those flags and from Enabled. Every OnPaint
 * calls BeginPaint first, then draws rounded backgrounds, Ico glyphs and Theme.Txt text. Toggle is
 * the only control that changes a value and raises an event.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ModImporter
{
    internal class Widget : Control
    {
        public Widget()
        {
            // AllPaintingInWmPaint with UserPaint skips the separate background erase, and
            // OptimizedDoubleBuffer paints off-screen; together they prevent flicker. ResizeRedraw
            // repaints after every size change, which layouts built on W and H need.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// The pixel size is divided by Theme.S, so at S 1.5 a 48-pixel-wide control has W = 32.
        /// </summary>
        protected float W { get { return Width / Theme.S; } }
        protected float H { get { return Height / Theme.S; } }

        /// <summary>
        /// This must be the first call in OnPaint, because anything drawn before the scale lands in
        /// raw pixels.
        /// </summary>
        protected void BeginPaint(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            g.ScaleTransform(Theme.S, Theme.S);
        }

        /// <summary>
        /// Maps a pixel point, such as a mouse location, into logical units, truncating toward
        /// zero.
        /// </summary>
        protected Point Logical(Point p) { return new Point((int)(p.X / Theme.S), (int)(p.Y / Theme.S)); }
    }

    // rounded pill button (ghost / primary / accent / danger)
    internal class PillButton : Widget
    {
        public BtnKind Kind = BtnKind.Ghost;
        public Glyph? Lead;
        private bool _hover, _down;

        public PillButton() { Cursor = Cursors.Hand; Font = Theme.F(9f, FontStyle.Regular); BackColor = Theme.Card; }
        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Clearing _down on leave means a press dragged off the button does not keep the pressed
        /// look.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { _hover = false; _down = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { _down = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { _down = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float wid = W, hi = H;
            // The rectangle is inset by half a unit so a 1-unit stroke centred on its edge stays
            // inside the control.
            RectangleF rfull = new RectangleF(0.5f, 0.5f, wid - 1f, hi - 1f);
            // Corner radius follows height: 9 for heights of 34 units or more, otherwise 7.
            float rad = hi >= 34 ? 9f : 7f;
            bool en = Enabled;

            // Primary fills a top-to-bottom gradient from the accent to its deep shade, lightened
            // slightly on hover and darkened 12% at both ends while pressed. When disabled, it
            // uses the two border colours instead.
            if (Kind == BtnKind.Primary)
            {
                Color c1 = en ? Theme.Mix(Theme.Accent, Color.White, _hover ? 0.08 : 0) : Theme.Border;
                Color c2 = en ? Theme.Mix(Theme.AccentDeep, Color.Black, _hover ? 0.06 : 0) : Theme.BorderSoft;
                if (_down) { c1 = Theme.Mix(c1, Color.Black, 0.12); c2 = Theme.Mix(c2, Color.Black, 0.12); }
                Theme.FillRoundGradient(g, rfull, rad, c1, c2, 90f);
                Theme.StrokeRound(g, rfull, rad, Theme.A(80, Color.White), 1f);
                if (Lead != null)
                {
                    Font f = Theme.F(9.5f, FontStyle.Bold);
                    const float isz = 14f;
                    SizeF tsz = g.MeasureString(Text, f);
                    // The icon, a 7-unit gap and the text are centred as one group. For example, a
                    // 120-wide button with 60-wide text gives total 81 and x0 19.5, so the text
                    // starts at 40.5. The text box width is kept at 1 or more if the group
                    // overflows.
                    float total = tsz.Width + isz + 7f, x0 = (wid - total) / 2f;
                    Ico.Draw(g, Lead.Value, new RectangleF(x0, (hi - isz) / 2f, isz, isz), en ? Theme.AccentInk : Theme.TextMuted, 1.4f);
                    Theme.Txt(g, Text, f, en ? Theme.AccentInk : Theme.TextMuted, new RectangleF(x0 + isz + 7f, 0, Math.Max(1, wid - x0 - isz - 7f), hi), StringAlignment.Near, StringAlignment.Center);
                }
                else
                {
                    Theme.Txt(g, Text, Theme.F(9.5f, FontStyle.Bold), en ? Theme.AccentInk : Theme.TextMuted, new RectangleF(0, 0, wid, hi), StringAlignment.Center, StringAlignment.Center);
                }
                return;
            }

            if (Kind == BtnKind.Ghost)
            {
                Color bg = _hover ? Theme.CardHi : Theme.Card;
                if (_down) bg = Theme.Mix(Theme.CardHi, Color.Black, 0.15);
                Theme.FillRound(g, rfull, rad, bg);
                Theme.StrokeRound(g, rfull, rad, _hover ? Theme.A(150, Theme.Accent) : Theme.Border, 1f);
                Font f = Theme.F(9f, FontStyle.Regular);
                const float isz = 13f;
                SizeF tsz = g.MeasureString(Text, f);
                // The gap is counted only when Lead is set, and x0 then moves past the icon so the
                // text follows it.
                float total = tsz.Width + (Lead != null ? isz + 7f : 0f), x0 = (wid - total) / 2f;
                if (Lead != null)
                {
                    Ico.Draw(g, Lead.Value, new RectangleF(x0, (hi - isz) / 2f, isz, isz), en ? (_hover ? Theme.Accent : Theme.TextDim) : Theme.TextMuted, 1.25f);
                    x0 += isz + 7f;
                }
                Theme.Txt(g, Text, f, en ? Theme.Text : Theme.TextMuted, new RectangleF(x0, 0, Math.Max(1, wid - x0), hi), StringAlignment.Near, StringAlignment.Center);
                return;
            }

            if (Kind == BtnKind.Accent)
            {
                // The fill and border are translucent accent colours whose alpha rises on hover;
                // this kind has no pressed look.
                Theme.FillRound(g, rfull, rad, _hover ? Theme.A(32, Theme.Accent) : Theme.A(12, Theme.Accent));
                Theme.StrokeRound(g, rfull, rad, _hover ? Theme.A(190, Theme.Accent) : Theme.A(105, Theme.Accent), 1f);
                Font f = Theme.F(9f, FontStyle.Regular);
                const float isz = 13f;
                SizeF tsz = g.MeasureString(Text, f);
                float total = tsz.Width + (Lead != null ? isz + 7f : 0f), x0 = (wid - total) / 2f;
                if (Lead != null)
                {
                    Ico.Draw(g, Lead.Value, new RectangleF(x0, (hi - isz) / 2f, isz, isz), en ? Theme.Accent : Theme.TextMuted, 1.3f);
                    x0 += isz + 7f;
                }
                Theme.Txt(g, Text, f, en ? (_hover ? Theme.Text : Theme.A(225, Theme.Accent)) : Theme.TextMuted, new RectangleF(x0, 0, Math.Max(1, wid - x0), hi), StringAlignment.Near, StringAlignment.Center);
                return;
            }

            // Danger ignores Lead and centres its text across the full width.
            if (Kind == BtnKind.Danger)
            {
                Color bg = _hover ? Color.FromArgb(45, 26, 26) : Theme.Card;
                if (_down) bg = Color.FromArgb(56, 30, 30);
                Theme.FillRound(g, rfull, rad, bg);
                Theme.StrokeRound(g, rfull, rad, _hover ? Theme.A(180, Theme.Danger) : Color.FromArgb(58, 38, 40), 1f);
                Theme.Txt(g, Text, Theme.F(9f, FontStyle.Regular), en ? Theme.Danger : Theme.TextMuted, new RectangleF(0, 0, wid, hi), StringAlignment.Center, StringAlignment.Center);
                return;
            }

            // Subtle — text-only small action
            if (_hover) Theme.FillRound(g, rfull, rad, Theme.CardHi);
            // Subtle has no border and a background only on hover. Lead is not drawn.
            Theme.Txt(g, Text, Theme.F(8.5f, FontStyle.Regular), en ? (_hover ? Theme.Accent : Theme.TextDim) : Theme.TextMuted, new RectangleF(0, 0, wid, hi), StringAlignment.Center, StringAlignment.Center);
        }
    }

    // 32x32 one-stroke icon button — hover fill, hover tint per tone
    internal class IconButton : Widget
    {
        public Glyph Icon = Glyph.Refresh;
        public Color Tint = Theme.TextDim;
        public Color? HoverTint;
        public Color HoverBg = Theme.CardHi;
        public float Stroke = 1.5f;
        private bool _hover;

        /// <summary>
        /// The 32×32 size is set in pixels here and is not multiplied by Theme.S.
        /// </summary>
        public IconButton() { Cursor = Cursors.Hand; BackColor = Theme.Card; Size = new Size(32, 32); }
        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float wid = W, hi = H;
            if (_hover) Theme.FillRound(g, new RectangleF(0.5f, 0.5f, wid - 1f, hi - 1f), 6f, HoverBg);
            // Without HoverTint, the icon colour stays the same on hover, and only the HoverBg
            // fill shows the hover.
            Color c = (_hover && HoverTint != null) ? HoverTint.Value : Tint;
            // The icon is 52% of the smaller logical side and centred; a 32-unit square gives a
            // 16.64-unit icon at offset 7.68.
            float isz = Math.Min(wid, hi) * 0.52f;
            Ico.Draw(g, Icon, new RectangleF((wid - isz) / 2f, (hi - isz) / 2f, isz, isz), c, Stroke);
        }
    }

    // game chip: icon + title/subtitle card
    internal class GameChip : Widget
    {
        private bool _selected;
        private bool _hover;
        public Glyph Icon = Glyph.Planet;
        public string Title = "";
        public string Sub = "";
        public bool Selected
        {
            get { return _selected; }
            // An unchanged value returns early, so no repaint is queued.
            set { if (_selected == value) return; _selected = value; Invalidate(); }
        }

        public GameChip() { Cursor = Cursors.Hand; BackColor = Theme.Bg; Height = 44; }
        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float wid = W, hi = H;
            RectangleF rfull = new RectangleF(0.5f, 0.5f, wid - 1f, hi - 1f);

            Color bg, bd, ttlCol, subCol, icoCol;
            // Selection overrides hover: a selected chip looks the same with or without the mouse
            // over it.
            if (_selected)
            {
                bg = Color.FromArgb(36, 30, 22);
                bd = Theme.A(120, Theme.Accent);
                ttlCol = Theme.Text;
                subCol = Theme.A(200, Theme.Accent);
                icoCol = Theme.Accent;
            }
            else
            {
                bg = _hover ? Theme.CardHi : Theme.Card;
                bd = _hover ? Theme.A(90, Theme.Accent) : Theme.BorderSoft;
                ttlCol = _hover ? Theme.Text : Theme.TextDim;
                subCol = Theme.TextMuted;
                icoCol = _hover ? Theme.TextDim : Color.FromArgb(126, 138, 154);
            }
            Theme.FillRound(g, rfull, 10f, bg);
            Theme.StrokeRound(g, rfull, 10f, bd, 1f);

            const float isz = 18f;
            // The layout uses fixed offsets: icon at x 13, text at x 40 (13 + 18 + a 9-unit gap),
            // title at y 6 and sub line at y 24. Only the icon is centred on H.
            Ico.Draw(g, Icon, new RectangleF(13f, (hi - isz) / 2f, isz, isz), icoCol, 1.4f);
            // title then sub line stacked beside the icon
            Theme.Txt(g, Title, Theme.F(9.5f, FontStyle.Bold), ttlCol, 40f, 6f);
            Theme.Txt(g, Sub, Theme.Mono(7.5f, FontStyle.Regular), subCol, 40f, 24f);
        }
    }

    // checkbox-style row toggle: square check + label, whole row clickable
    internal class Toggle : Widget
    {
        private bool _checked;
        private bool _hover;
        public string Label = "";
        public bool Checked
        {
            get { return _checked; }
            // The early return means CheckedChanged fires only on a real change, after the repaint
            // is queued. Setting Checked from code raises the event too.
            set { if (_checked == value) return; _checked = value; Invalidate(); CheckedChanged?.Invoke(this, EventArgs.Empty); }
        }
        public event EventHandler CheckedChanged;

        public Toggle() { Cursor = Cursors.Hand; BackColor = Theme.Card; Height = 30; }
        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// A press of any mouse button anywhere on the control flips the value, so clicking the
        /// label also toggles it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { Checked = !Checked; base.OnMouseDown(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float hi = H;
            const float sz = 15f;
            float top = (hi - sz) / 2f;
            // The box is 15 units square and vertically centred; Width is never read while
            // painting.
            RectangleF box = new RectangleF(0.5f, top, sz, sz);
            Color bg = _checked ? Theme.A(60, Theme.Accent) : (_hover ? Theme.CardHi : Theme.Inset);
            Color bd = _checked ? Theme.A(180, Theme.Accent) : (_hover ? Theme.Border : Theme.BorderSoft);
            Theme.FillRound(g, box, 4f, bg);
            Theme.StrokeRound(g, box, 4f, bd, 1f);
            // The check glyph is drawn into the box rectangle itself, so it lines up with the
            // box's corners.
            if (_checked) Ico.Draw(g, Glyph.Check, box, Theme.Accent, 1.4f);
            // The label starts 7 units right of the box, and its top is the box's top.
            Theme.Txt(g, Label, Theme.F(8.5f, FontStyle.Regular), Enabled ? (_checked ? Theme.Text : Theme.TextDim) : Theme.TextMuted, sz + 7f, top);
        }
    }
}
