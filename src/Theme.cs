/*
 * Holds the shared look of the custom controls: the DPI factor, a fixed palette, cached font
 * families, rounded-rectangle paths, and small text and size helpers. Every Widget divides its
 * pixel size by S and scales its Graphics by S. Round builds the path that FillRound, StrokeRound,
 * FillRoundGradient and Ico's rounded shapes use. Font families are looked up once and kept in
 * _fam.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace ModImporter
{
    internal static class Theme
    {
        /// <summary>
        /// The cache is keyed by "ui" and "mono"; each entry is filled on the first request and
        /// returned from then on.
        /// </summary>
        private static readonly Dictionary<string, FontFamily> _fam = new Dictionary<string, FontFamily>();

        // ---------------- logical <-> pixel ----------------
        // Every control paints in *logical* coordinates, then scales the Graphics by the current
        // DPI factor, so all geometry stays in one coordinate system on every display.
        public static float S = 1f;

        // S = primary screen DPI / 96; BuildUi calls this before any size is taken.
        public static void InitScale()
        {
            // A Graphics for IntPtr.Zero is screen-wide, and its DpiX is read. At 144 DPI, S
            // becomes 1.5, so a 48-pixel control is 32 logical units.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) S = g.DpiX / 96f;
        }

        // #f0b56b — warm accent
        public static readonly Color Accent = Color.FromArgb(240, 181, 107);
        public static readonly Color AccentSoft = Color.FromArgb(168, 126, 74);   // mix(accent, #000, 30%)
        public static readonly Color AccentDeep = Color.FromArgb(118, 90, 52);    // mix(accent, #000, 52%)
        public static readonly Color AccentInk = Color.FromArgb(26, 21, 15);      // dark ink on the warm fill

        public static readonly Color Bg = Color.FromArgb(22, 26, 33);
        public static readonly Color HeaderTop = Color.FromArgb(27, 31, 39);
        public static readonly Color Panel = Color.FromArgb(31, 37, 45);
        public static readonly Color Card = Color.FromArgb(36, 42, 52);
        public static readonly Color CardHi = Color.FromArgb(46, 54, 66);
        public static readonly Color Inset = Color.FromArgb(18, 22, 28);
        public static readonly Color InsetHi = Color.FromArgb(23, 28, 35);
        public static readonly Color Border = Color.FromArgb(51, 58, 70);
        public static readonly Color BorderSoft = Color.FromArgb(43, 50, 60);
        public static readonly Color Text = Color.FromArgb(232, 236, 242);
        public static readonly Color TextDim = Color.FromArgb(155, 165, 179);
        public static readonly Color TextMuted = Color.FromArgb(108, 118, 132);

        public static readonly Color Success = Color.FromArgb(126, 216, 160);
        public static readonly Color Danger = Color.FromArgb(224, 122, 122);
        public static readonly Color Warn = Color.FromArgb(232, 181, 90);
        public static readonly Color Translucent = Color.FromArgb(0, 0, 0, 0);

        // ---------------- colour helpers ----------------
        public static Color A(int alpha, Color c) { return Color.FromArgb(alpha, c.R, c.G, c.B); }

        // linearly interpolate toward t (usually black or white) for darkening/lightening states
        public static Color Mix(Color c, Color toward, double t)
        {
            // Clamping t keeps every channel in 0–255. Each channel moves a fraction t toward the
            // target, and the cast truncates. For example, Mix(Accent, White, 0.08) gives 240 +
            // 15·0.08 → 241, then 186 and 118. The three-argument FromArgb makes the result opaque
            // whatever c's alpha was.
            t = Math.Max(0, Math.Min(1, t));
            return Color.FromArgb(
                (int)(c.R + (toward.R - c.R) * t),
                (int)(c.G + (toward.G - c.G) * t),
                (int)(c.B + (toward.B - c.B) * t));
        }

        /// <summary>
        /// Installed family names are compared ordinally, ignoring case. If the preferred name is
        /// found, a newly constructed family for it is cached; otherwise the generic sans-serif
        /// family is cached.
        /// </summary>
        public static FontFamily Ui()
        {
            FontFamily f;
            if (!_fam.TryGetValue("ui", out f))
            {
                using (System.Drawing.Text.InstalledFontCollection ifc = new System.Drawing.Text.InstalledFontCollection())
                {
                    FontFamily[] fams = ifc.Families;
                    _fam["ui"] = f = Array.Exists(fams, delegate (FontFamily x) { return string.Equals(x.Name, "Segoe UI Variable Display", StringComparison.OrdinalIgnoreCase); }) ? new FontFamily("Segoe UI Variable Display") : FontFamily.GenericSansSerif;
                    // Disposing the enumerated families is safe for the cache, because the cached
                    // value is not taken from this array.
                    foreach (FontFamily x in fams) x.Dispose();
                }
            }
            return f;
        }

        /// <summary>
        /// Same lookup, but for a monospace name, and the fallback is another named family rather
        /// than a generic one.
        /// </summary>
        public static FontFamily Mono()
        {
            FontFamily f;
            if (!_fam.TryGetValue("mono", out f))
            {
                using (System.Drawing.Text.InstalledFontCollection ifc = new System.Drawing.Text.InstalledFontCollection())
                {
                    FontFamily[] fams = ifc.Families;
                    _fam["mono"] = f = Array.Exists(fams, delegate (FontFamily x) { return string.Equals(x.Name, "Cascadia Mono", StringComparison.OrdinalIgnoreCase); }) ? new FontFamily("Cascadia Mono") : new FontFamily("Consolas");
                    foreach (FontFamily x in fams) x.Dispose();
                }
            }
            return f;
        }

        /// <summary>
        /// The size is in points, and each call returns a new Font.
        /// </summary>
        public static Font F(float size, FontStyle style = FontStyle.Regular)
        {
            return new Font(Ui(), size, style, GraphicsUnit.Point);
        }

        public static Font Mono(float size, FontStyle style = FontStyle.Regular)
        {
            return new Font(Mono(), size, style, GraphicsUnit.Point);
        }

        // ---------------- geometry ----------------
        public static GraphicsPath Round(RectangleF r, float rad)
        {
            GraphicsPath p = new GraphicsPath();
            // d is the corner diameter. The four 90° arcs run clockwise from the top-left,
            // GraphicsPath joins each arc to the next with a straight edge, and CloseFigure adds
            // the left side. For example, r = (0, 0, 40, 20) with rad 9 places the corner boxes at
            // x 0 and 22, y 0 and 2. The caller disposes the returned path.
            float d = rad * 2f;
            p.AddArc(r.X, r.Y, d, d, 180f, 90f);
            p.AddArc(r.Right - d, r.Y, d, d, 270f, 90f);
            p.AddArc(r.Right - d, r.Bottom - d, d, d, 0f, 90f);
            p.AddArc(r.X, r.Bottom - d, d, d, 90f, 90f);
            p.CloseFigure();
            return p;
        }

        public static void FillRound(Graphics g, RectangleF r, float rad, Color c)
        {
            using (GraphicsPath p = Round(r, rad)) using (SolidBrush b = new SolidBrush(c)) g.FillPath(b, p);
        }

        public static void StrokeRound(Graphics g, RectangleF r, float rad, Color c, float w = 1f)
        {
            using (GraphicsPath p = Round(r, rad)) using (Pen pen = new Pen(c, w)) g.DrawPath(pen, p);
        }

        public static void FillRoundGradient(Graphics g, RectangleF r, float rad, Color c1, Color c2, float ang)
        {
            // The gradient is laid out over r at ang degrees; 90 runs from c1 at the top to c2 at
            // the bottom.
            using (GraphicsPath p = Round(r, rad)) using (LinearGradientBrush b = new LinearGradientBrush(r, c1, c2, ang)) g.FillPath(b, p);
        }

        // dashed outline with dash length `dash` (logical units)
        public static void StrokeDashedRect(Graphics g, RectangleF r, Color c, float w, float dash)
        {
            using (Pen pen = new Pen(c, w))
            {
                // DashPattern entries are multiples of the pen width, so dividing by w gives dash
                // lengths in logical units. For example, dash 4 with w 2 gives {2, 2}, which is 4
                // units on and 4 off.
                pen.DashPattern = new float[] { dash / w, dash / w };
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
        }

        // ---------------- text ----------------
        // readable size for the list's meta line; "" for 0 or less so the part is left out
        public static string Size(long bytes)
        {
            // Steps are binary multiples, for example 1536 → "1.5 KB" and 5,242,880 → "5 MB".
            // "0.#" drops a zero decimal, and the current culture picks the separator.
            if (bytes <= 0) return "";
            if (bytes < 1024) return bytes + " B";
            if (bytes < 1024L * 1024) return (bytes / 1024.0).ToString("0.#") + " KB";
            if (bytes < 1024L * 1024 * 1024) return (bytes / 1048576.0).ToString("0.#") + " MB";
            return (bytes / 1073741824.0).ToString("0.##") + " GB";
        }

        public static void Txt(Graphics g, string s, Font f, Color c, RectangleF r, StringAlignment h, StringAlignment v)
        {
            using (SolidBrush b = new SolidBrush(c))
            using (StringFormat sf = new StringFormat())
            {
                // NoWrap keeps the text on one line, and EllipsisCharacter cuts it with "…" where
                // it would exceed r's width.
                sf.Alignment = h; sf.LineAlignment = v; sf.Trimming = StringTrimming.EllipsisCharacter;
                sf.FormatFlags = StringFormatFlags.NoWrap;
                g.DrawString(s, f, b, r, sf);
            }
        }

        public static void Txt(Graphics g, string s, Font f, Color c, float x, float y)
        {
            // The text is drawn from a point with no layout box, so nothing is trimmed or aligned.
            using (SolidBrush b = new SolidBrush(c)) g.DrawString(s, f, b, x, y);
        }
    }
}
