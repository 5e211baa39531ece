/*
 * Draws a full-window overlay that promotes an AI mod-making service: an opaque backdrop, a
 * hand-painted two-column rounded card, and two real child buttons. The owner hosts the control
 * and reacts to its two events, because the overlay does not hide itself. DoLayout runs on every
 * resize and sets the card rectangle and the button bounds. OnPaint and OnMouseDown read that
 * rectangle, so nothing is drawn on the card or closed by a click until the first layout. The
 * card's localized text is fetched from Lang at paint time.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ModImporter
{
    /// <summary>
    /// 「AI 创作 MOD」介绍浮层：覆盖客户区，自绘一张 FenviZa 的介绍卡。
    /// </summary>
    internal class PromoOverlay : Widget
    {
        /// <summary>
        /// Raised by the close button and by any press outside the card. Handlers have to hide or
        /// remove the overlay themselves.
        /// </summary>
        public event EventHandler CloseRequested;
        public event EventHandler GoRequested;

        /// <summary>
        /// Holds the card in the same unscaled units that OnPaint draws with. It stays Empty until
        /// DoLayout first runs; OnMouseDown ignores presses while it is Empty, and OnPaint draws
        /// only the backdrop.
        /// </summary>
        private RectangleF _card = RectangleF.Empty;
        private readonly PillButton _go;
        private readonly IconButton _x;

        public PromoOverlay()
        {
            BackColor = Theme.Bg;

            _go = new PillButton();
            _go.Kind = BtnKind.Primary;
            _go.Text = Lang.T("promo_go");
            _go.Lead = Glyph.Spark;
            _go.Click += delegate { if (GoRequested != null) GoRequested(this, EventArgs.Empty); };
            Controls.Add(_go);

            _x = new IconButton();
            _x.Icon = Glyph.Close;
            _x.Tint = Theme.TextMuted;
            _x.HoverTint = Color.FromArgb(255, 140, 140);
            _x.HoverBg = Color.FromArgb(58, 32, 36);
            _x.BackColor = Color.FromArgb(23, 28, 35);
            _x.Click += delegate { if (CloseRequested != null) CloseRequested(this, EventArgs.Empty); };
            Controls.Add(_x);
        }

        /// <summary>
        /// Only the button caches translated text. Everything else is read through Lang.T inside
        /// OnPaint, so a repaint is enough to update it.
        /// </summary>
        public void RefreshLang()
        {
            _go.Text = Lang.T("promo_go");
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            DoLayout();
        }

        public void DoLayout()
        {
            float ps = Theme.S;
            float w = Width / ps, h = Height / ps;
            // The card aims for at most 1000 × 560, with margins of 48 and 44 units per side. At
            // ps = 1, a 1200 × 700 area gives a 1000 × 560 card at (100, 70). A 600-wide area
            // first gives 504, which is under 620, so the width becomes max(320, 568) = 568. Below
            // 352 units wide, the 320 floor makes the card wider than the area and x turns
            // negative.
            float cw = Math.Min(1000, w - 96);
            float ch = Math.Min(560, h - 88);
            if (cw < 620) cw = Math.Max(320, w - 32);
            if (ch < 460) ch = Math.Max(300, h - 32);
            float x = (w - cw) / 2f, y = (h - ch) / 2f;
            _card = new RectangleF(x, y, cw, ch);
            // 主行动按钮放在卡片左半区下方
            _go.SetBounds((int)Math.Round((x + 52) * ps), (int)Math.Round((y + ch - 104) * ps), (int)Math.Round(216 * ps), (int)Math.Round(46 * ps));
            // The close button sits 16 units below the card top and 20 units in from its right
            // edge (cw − 48 plus its 28-unit width).
            _x.SetBounds((int)Math.Round((x + cw - 48) * ps), (int)Math.Round((y + 16) * ps), (int)Math.Round(28 * ps), (int)Math.Round(28 * ps));
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (_card.IsEmpty) return;
            float ps = Theme.S;
            // Pixel coordinates are divided by ps so they can be compared with _card. Presses on
            // the two buttons go to those child controls, and presses on the card body do nothing,
            // so only the backdrop raises CloseRequested.
            PointF p = new PointF(e.X / ps, e.Y / ps);
            if (!_card.Contains(p))
            {
                if (CloseRequested != null) CloseRequested(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float w = W, h = H;
            using (SolidBrush scrim = new SolidBrush(Color.FromArgb(9, 11, 15)))
                g.FillRectangle(scrim, new RectangleF(0, 0, w, h));

            if (_card.IsEmpty) return;
            RectangleF cr = _card;

            // 卡片底 + 边光 + 掠光条
            // The opaque card base goes first, so the glows are laid over it.
            Theme.FillRoundGradient(g, cr, 16, Color.FromArgb(24, 29, 37), Color.FromArgb(16, 20, 26), 90);
            // The clip is saved and restored around the glows. The two ellipses extend past the
            // card, so the clip trims them to its rounded shape, while the border stroke and all
            // later text draw unclipped.
            GraphicsState st = g.Save();
            using (GraphicsPath clip = Theme.Round(cr, 16)) g.SetClip(clip);
            using (SolidBrush glow = new SolidBrush(Theme.A(26, Theme.Accent)))
                g.FillEllipse(glow, cr.X - 90, cr.Y + cr.Height * 0.28f, 320, 320);
            using (SolidBrush glow2 = new SolidBrush(Theme.A(10, Color.FromArgb(120, 170, 255))))
                g.FillEllipse(glow2, cr.Right - 210, cr.Y - 80, 320, 260);
            g.Restore(st);
            Theme.StrokeRound(g, cr, 16, Theme.A(60, Theme.Accent));
            using (Pen shine = new Pen(Color.FromArgb(18, 255, 255, 255), 1)) g.DrawLine(shine, cr.X + 16, cr.Y + 1.2f, cr.Right - 16, cr.Y + 1.2f);

            float px = cr.X + 52;
            // Column positions are fixed offsets from the card's left edge and do not scale with
            // its width. The divider line sits at 446, which is 24 units left of the right column.
            float divx = cr.X + 470;          // 左右两栏分界
            // The right column keeps a 52-unit right margin. A 1000-wide card gives 1000 − 470 −
            // 52 = 478, while the 568-wide narrow card leaves only 46.
            float rw = (cr.Right - divx) - 52;

            // 中央分割线
            using (Pen div = new Pen(Color.FromArgb(16, 255, 255, 255), 1))
                g.DrawLine(div, cr.X + 446, cr.Y + 44, cr.X + 446, cr.Bottom - 44);

            // ===== 左栏 =====
            Theme.Txt(g, "FENVIZA   ·   AI MOD STUDIO   ·   BETA", Theme.Mono(7.5f), Theme.A(205, Theme.Accent), px, cr.Y + 46);
            // 强调色短横
            using (Pen accLine = new Pen(Theme.A(120, Theme.Accent), 1.4f))
                g.DrawLine(accLine, px, cr.Y + 66, px + 34, cr.Y + 66);

            // 主标题（大胆、品牌）
            Theme.Txt(g, Lang.T("promo_line1"), Theme.F(21, FontStyle.Bold), Theme.Text, px, cr.Y + 80);
            Theme.Txt(g, Lang.T("promo_line2"), Theme.F(21, FontStyle.Bold), Theme.Text, px, cr.Y + 118);

            Theme.Txt(g, Lang.T("promo_desc1"), Theme.F(8.8f), Theme.TextDim, px, cr.Y + 168);
            Theme.Txt(g, Lang.T("promo_desc2"), Theme.F(8.8f), Theme.TextDim, px, cr.Y + 190);

            // 官网域名
            Theme.Txt(g, Lang.T("promo_url"), Theme.Mono(7.5f), Color.FromArgb(96, 108, 124), px, cr.Y + cr.Height - 50);

            // 产物格式胶囊（点明「拖回来就装」这条闭环）
            Theme.Txt(g, Lang.T("promo_what_get"), Theme.F(7.5f), Color.FromArgb(104, 116, 132), px, cr.Y + 246);
            string[] fmts = { ".PACK", ".TMOD", ".JAR", ".ZIP" };
            float fx = px;
            Font fmt = Theme.Mono(7.5f);
            for (int i = 0; i < fmts.Length; i++)
            {
                // Each pill is the measured text width plus 20 units of padding, and the next pill
                // starts 8 units after it. The row grows left to right with no wrapping.
                float fw = g.MeasureString(fmts[i], fmt).Width + 20;
                RectangleF pill = new RectangleF(fx, cr.Y + 268, fw, 24);
                Theme.FillRound(g, pill, 6, Color.FromArgb(20, 255, 255, 255));
                Theme.StrokeRound(g, pill, 6, Color.FromArgb(34, 42, 52));
                Theme.Txt(g, fmts[i], fmt, Theme.TextDim, pill, StringAlignment.Center, StringAlignment.Center);
                fx += fw + 8;
            }
            Theme.Txt(g, Lang.T("promo_check"), Theme.F(8), Color.FromArgb(112, 124, 140), px, cr.Y + 306);

            // ===== 右栏 =====
            Theme.Txt(g, Lang.T("promo_what_can"), Theme.F(8.5f), Color.FromArgb(120, 132, 148), divx, cr.Y + 46);

            float ry = cr.Y + 80;
            float rh = 84;
            string[] nums = { "01", "02", "03" };
            string[] titles = { Lang.T("promo_t1"), Lang.T("promo_t2"), Lang.T("promo_t3") };
            string[] descs = { Lang.T("promo_d1"), Lang.T("promo_d2"), Lang.T("promo_d3") };
            for (int i = 0; i < 3; i++)
            {
                // Rows start at Y + 80 and are 84 units apart. A separator is drawn 22 units above
                // the next row's start, and only after the first two rows.
                float by = ry + i * rh;
                Theme.Txt(g, nums[i], Theme.Mono(7.5f), Theme.A(150, Theme.Accent), divx, by + 4);
                Theme.Txt(g, titles[i], Theme.F(10, FontStyle.Bold), Theme.Text, divx + 28, by);
                Theme.Txt(g, descs[i], Theme.F(8.2f), Theme.TextMuted, divx + 28, by + 22);
                if (i < 2)
                {
                    using (Pen sep = new Pen(Color.FromArgb(17, 255, 255, 255), 1))
                        g.DrawLine(sep, divx + 28, by + rh - 22, divx + rw, by + rh - 22);
                }
            }

            // 「怎么用」示例块
            RectangleF ex = new RectangleF(divx, cr.Y + 332, rw, 102);
            Theme.FillRound(g, ex, 10, Theme.Inset);
            Theme.StrokeRound(g, ex, 10, Color.FromArgb(34, 42, 52));
            Theme.Txt(g, Lang.T("promo_example_hint"), Theme.F(7.5f), Color.FromArgb(110, 122, 138), ex.X + 16, ex.Y + 12);
            Theme.Txt(g, Lang.T("promo_ex1"), Theme.F(9), Theme.Text, ex.X + 16, ex.Y + 32);
            Theme.Txt(g, Lang.T("promo_ex2"), Theme.F(9), Theme.Text, ex.X + 16, ex.Y + 54);
            Theme.Txt(g, Lang.T("promo_rest"), Theme.F(8), Theme.A(170, Theme.Accent), ex.X + 16, ex.Y + 78);

            // 游戏矩阵标签
            Theme.Txt(g, Lang.T("promo_games"), Theme.Mono(7.5f), Color.FromArgb(96, 108, 124), divx, cr.Y + cr.Height - 52);

            // 底部键位提示
            Theme.Txt(g, Lang.T("promo_esc"), Theme.F(7.5f), Color.FromArgb(72, 82, 96),
                new RectangleF(cr.X, cr.Bottom - 30, cr.Width, 18), StringAlignment.Far, StringAlignment.Near);
        }
    }
}
