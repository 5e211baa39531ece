/*
 * Paints a rounded dark panel with a vertical gradient, a soft border and a faint top highlight,
 * plus an optional header of a bold title, a pill badge beside it and a separator line. DropCard
 * builds on that frame. It lets the control accept drops and draws an inset drop zone under the
 * header with a glowing icon, status text, a file-type line, a footer and a row of feature tags.
 * Setting Hover, Busy or BusyText only changes what the next paint shows.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ModImporter
{
    // 圆角卡片（标题栏带强调色角标，更精致）
    class Card : Widget
    {
        public string Title = "";
        public string Badge = "";
        public bool HeaderLine = true;

        public Card() { BackColor = Theme.Bg; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            float w = W, h = H;
            // The half-pixel origin and the size one pixel smaller keep the 1px border stroke
            // inside the control, so its right and bottom edges are not clipped.
            RectangleF r = new RectangleF(0.5f, 0.5f, w - 1, h - 1);

            // 柔和的垂直渐变让卡片有层次感
            Theme.FillRoundGradient(g, r, 14, Theme.Card, Color.FromArgb(21, 26, 33), 90f);
            Theme.StrokeRound(g, r, 14, Theme.BorderSoft, 1f);

            // 顶部一道微光
            using (Pen hi = new Pen(Color.FromArgb(16, 255, 255, 255), 1))
                g.DrawLine(hi, r.X + 14, r.Y + 1.5f, r.Right - 14, r.Y + 1.5f);

            // An empty Title skips the whole header, so Badge and HeaderLine have no effect
            // without a title.
            if (Title != "")
            {
                Font tf = Theme.F(10.5f, FontStyle.Bold);
                Theme.Txt(g, Title, tf, Theme.Text, 20, 16);
                if (Badge != "")
                {
                    float twt = g.MeasureString(Title, tf).Width;
                    Font bf = Theme.F(7.5f, FontStyle.Regular);
                    float pw = g.MeasureString(Badge, bf).Width + 16;
                    // The pill starts 10px right of the measured title and is 16px wider than the
                    // badge text, so a title 80px wide puts it at X = 110.
                    RectangleF pill = new RectangleF(20 + twt + 10, 17, pw, 19);
                    Theme.FillRound(g, pill, 9, Theme.A(26, Theme.Accent));
                    Theme.Txt(g, Badge, bf, Theme.A(210, Theme.Accent), pill, StringAlignment.Center, StringAlignment.Center);
                }
                if (HeaderLine)
                    using (Pen lp = new Pen(Color.FromArgb(24, 30, 38), 1))
                        g.DrawLine(lp, 20, 46, w - 20, 46);
            }
        }
    }

    // 拖放区（首页核心区域）
    class DropCard : Card
    {
        public bool Hover;
        public bool Busy;
        public string BusyText = "";

        public DropCard()
        {
            // The drop zone starts at y = 56 with its own inset, so the header separator is turned
            // off.
            HeaderLine = false;
            BackColor = Theme.Bg;
            AllowDrop = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            float w = W, h = H;
            // The zone has 16px side margins and a top just below the header, and leaves 112px
            // under it; for h = 400 it runs from y = 56 to 288.
            RectangleF inner = new RectangleF(16, 56, w - 32, h - 168);
            // A zone this short draws nothing more, not even the tags or the footer.
            if (inner.Height < 40) return;

            // 内嵌区域
            Color iTop = Hover ? Color.FromArgb(38, 32, 24) : Theme.InsetHi;
            Color iBot = Hover ? Color.FromArgb(31, 26, 20) : Theme.Inset;
            Theme.FillRoundGradient(g, inner, 12, iTop, iBot, 90f);

            // 虚线边框
            Color dashC = Hover ? Theme.A(230, Theme.Accent) : Color.FromArgb(54, 64, 78);
            Theme.StrokeDashedRect(g, new RectangleF(inner.X + 6, inner.Y + 6, inner.Width - 12, inner.Height - 12),
                dashC, 1.4f, 8);

            float cx = w / 2f;
            // Puts the 44px icon box 78px above the zone's middle but never closer than 20px to
            // its top; for the 232px zone above, cy = 56 + 116 - 78 = 94.
            float cy = inner.Y + inner.Height * 0.5f - 78;
            float circ = 44f;
            if (cy < inner.Y + 20) cy = inner.Y + 20;

            // 圆形发光
            for (int i = 3; i >= 1; i--)
            {
                // Halos are drawn largest first (i = 3 gives about 91.5px, i = 1 about 59.8px),
                // all centred on the icon box. The integer alpha 14 / i gives 4, 7 and 14 when
                // idle, or 8, 13 and 26 on hover, so the overlaps brighten towards the centre.
                float rr = circ * (1f + i * 0.36f);
                Color gc = Theme.A(Hover ? (26 / i) : (14 / i), Theme.Accent);
                Theme.FillRound(g, new RectangleF(cx - rr / 2, cy + circ / 2 - rr / 2, rr, rr), rr / 2, gc);
            }
            RectangleF circleR = new RectangleF(cx - circ / 2, cy, circ, circ);
            Theme.FillRound(g, circleR, 12,
                Hover ? Theme.A(50, Theme.Accent) : Color.FromArgb(30, 37, 46));
            Theme.StrokeRound(g, circleR, 12, Hover ? Theme.A(160, Theme.Accent) : Color.FromArgb(48, 58, 70), 1f);

            Ico.Draw(g, Glyph.Download, new RectangleF(circleR.X + 9, circleR.Y + 9,
                circleR.Width - 18, circleR.Height - 18),
                Hover ? Theme.Accent : Theme.TextDim, 1.8f);

            // 主文字
            string line1 = Busy ? Lang.T("drop_busy") : (Hover ? Lang.T("drop_hover") : Lang.T("drop_idle"));
            // Busy text takes precedence over hover text; the three text rows sit 18, 44 and 64px
            // below the icon box.
            Theme.Txt(g, line1, Theme.F(13f, FontStyle.Bold),
                Hover ? Theme.Text : Color.FromArgb(210, 220, 232),
                new RectangleF(0, cy + circ + 18, w, 26), StringAlignment.Center, StringAlignment.Center);

            string line2 = Busy ? BusyText : Lang.T("drop_hint");
            Theme.Txt(g, line2, Theme.F(8.5f), Theme.TextMuted, new RectangleF(16, cy + circ + 44, w - 32, 20), StringAlignment.Center, StringAlignment.Center);

            string types = Lang.English
                ? ".zip   .jar   .tmod   .pack   .rwmod   mod folder"
                : ".zip   .jar   .tmod   .pack   .rwmod   mod 文件夹";
            Theme.Txt(g, types, Theme.Mono(8f), Color.FromArgb(98, 110, 126),
                new RectangleF(16, cy + circ + 64, w - 32, 20), StringAlignment.Center, StringAlignment.Center);

            // 底部说明
            Theme.Txt(g, Lang.T("drop_footer"), Theme.F(8f), Color.FromArgb(88, 99, 114),
                new RectangleF(16, inner.Bottom - 34, w - 32, 20), StringAlignment.Center, StringAlignment.Center);

            // 支持的功能标签
            string[] tags = { Lang.T("tag_detect"), Lang.T("tag_update"), Lang.T("tag_batch") };
            Font tg = Theme.F(7.5f);
            float twsum = 0;
            float[] tws = new float[tags.Length];
            // Each tag is its text width plus 30px: 22px before the text for the check icon and
            // 8px after it. twsum also adds an 8px gap between tags. Widths 50, 60 and 40 become
            // 80, 90 and 70, a total of 256, so the row starts at cx - 128.
            for (int i = 0; i < tags.Length; i++)
            { tws[i] = g.MeasureString(tags[i], tg).Width + 30; twsum += tws[i] + (i > 0 ? 8 : 0); }
            float tx = cx - twsum / 2;
            // The 24px tag row ends 42px above the zone bottom, clear of the footer text 34px
            // above it.
            float ty = inner.Bottom - 66;
            for (int i = 0; i < tags.Length; i++)
            {
                RectangleF tr = new RectangleF(tx, ty, tws[i], 24);
                Theme.FillRound(g, tr, 7, Color.FromArgb(24, 30, 38));
                Theme.StrokeRound(g, tr, 7, Theme.BorderSoft, 1f);
                Ico.Draw(g, Glyph.Check, new RectangleF(tr.X + 8, tr.Y + 6.5f, 11, 11), Theme.A(190, Theme.Accent), 1.2f);
                Theme.Txt(g, tags[i], tg, Theme.TextDim, tr.X + 22, tr.Y + 4.5f);
                tx += tws[i] + 8;
            }
        }
    }
}
