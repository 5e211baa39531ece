/*
 * Draws one line icon into the top-left square of a rectangle, with every coordinate a fraction of
 * that square's side s, so each shape keeps its proportions at any size. Draw creates one
 * round-capped pen in the given colour and width, switches on the glyph, and strokes lines, arcs,
 * ellipses, polygons or paths with that pen; the Scan dot is the only fill. Rounded squares come
 * from Theme.Round. The pen width stays in the caller's units and does not grow with s.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ModImporter
{
    // All UI glyphs are hand-built monoline strokes — a clean consistent line-icon family,
    // scaled to whatever square you give it.
    internal static class Ico
    {
        /// <summary>
        /// The glyph fills an s-by-s square anchored at r's top-left corner, where s is the smaller
        /// side, so a wider or taller r is not centred. PillButton, IconButton, GameChip and Toggle
        /// all pass square rectangles. A Glyph value with no case draws nothing.
        /// </summary>
        public static void Draw(Graphics g, Glyph kind, RectangleF r, Color c, float w)
        {
            // The mode is not restored, so it stays in effect for whatever the caller draws
            // afterwards.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen p = new Pen(c, w))
            {
                // Round caps extend each open end by half the pen width, so separate segments that
                // share an endpoint look like one joined stroke.
                p.StartCap = LineCap.Round; p.EndCap = LineCap.Round;
                // cx, cy is the centre of the s square, not of r. For example, r = (10, 20, 16,
                // 24) gives s = 16 and a centre of (18, 28).
                float ox = r.X, oy = r.Y, s = Math.Min(r.Width, r.Height);
                float cx = ox + s / 2f, cy = oy + s / 2f;

                switch (kind)
                {
                    case Glyph.Planet:
                        g.DrawEllipse(p, ox + s * 0.18f, oy + s * 0.18f, s * 0.64f, s * 0.64f);
                        // The ring is an axis-aligned ellipse drawn in a translated and rotated
                        // space. Save and Restore bring back the caller's transform, including any
                        // DPI scale, so later shapes are not tilted.
                        GraphicsState st = g.Save();
                        g.TranslateTransform(cx, cy); g.RotateTransform(-22f);
                        // The ring is centred on the new origin and is 0.92s wide, wider than the
                        // 0.64s body, so it sticks out on both sides.
                        g.DrawEllipse(p, -s * 0.46f, -s * 0.14f, s * 0.92f, s * 0.28f);
                        g.Restore(st);
                        break;
                    case Glyph.Shield:
                        // The outline is a flat top edge, then two Beziers meeting at a point at
                        // (cx, 0.88s), then CloseFigure back to the top-left corner. The two lines
                        // after the path add a cross inside it.
                        using (GraphicsPath sh = new GraphicsPath())
                        {
                            sh.AddLine(ox + s * 0.18f, oy + s * 0.18f, ox + s * 0.82f, oy + s * 0.18f);
                            sh.AddBezier(ox + s * 0.82f, oy + s * 0.18f, ox + s * 0.82f, oy + s * 0.62f, ox + s * 0.62f, oy + s * 0.78f, cx, oy + s * 0.88f);
                            sh.AddBezier(cx, oy + s * 0.88f, ox + s * 0.38f, oy + s * 0.78f, ox + s * 0.18f, oy + s * 0.62f, ox + s * 0.18f, oy + s * 0.18f);
                            sh.CloseFigure();
                            g.DrawPath(p, sh);
                            g.DrawLine(p, cx, cy - s * 0.14f, cx, cy + s * 0.18f);
                            g.DrawLine(p, ox + s * 0.33f, oy + s * 0.46f, ox + s * 0.67f, oy + s * 0.46f);
                        }
                        break;
                    case Glyph.Sword:
                        // A long diagonal runs from lower-left to upper-right, with two short bars
                        // perpendicular to it near each end and one short segment extending it
                        // past the lower-left end.
                        g.DrawLine(p, ox + s * 0.26f, oy + s * 0.74f, ox + s * 0.78f, oy + s * 0.22f);
                        g.DrawLine(p, ox + s * 0.66f, oy + s * 0.16f, ox + s * 0.84f, oy + s * 0.34f);
                        g.DrawLine(p, ox + s * 0.30f, oy + s * 0.56f, ox + s * 0.46f, oy + s * 0.72f);
                        g.DrawLine(p, ox + s * 0.18f, oy + s * 0.82f, ox + s * 0.30f, oy + s * 0.70f);
                        break;
                    case Glyph.Leaf:
                        using (GraphicsPath lf = new GraphicsPath())
                        {
                            // Two Beziers run from the lower-left point to the upper-right point
                            // and back, bulging on opposite sides. The line after the path runs
                            // along the same diagonal inside the shape.
                            lf.AddBezier(ox + s * 0.18f, oy + s * 0.82f, ox + s * 0.20f, oy + s * 0.34f, ox + s * 0.52f, oy + s * 0.16f, ox + s * 0.84f, oy + s * 0.18f);
                            lf.AddBezier(ox + s * 0.84f, oy + s * 0.18f, ox + s * 0.84f, oy + s * 0.60f, ox + s * 0.58f, oy + s * 0.82f, ox + s * 0.18f, oy + s * 0.82f);
                            lf.CloseFigure();
                            g.DrawPath(p, lf);
                            g.DrawLine(p, ox + s * 0.22f, oy + s * 0.80f, ox + s * 0.72f, oy + s * 0.30f);
                        }
                        break;
                    case Glyph.Cube:
                        // These are the six hexagon corners, clockwise from the top. The last
                        // three lines join left, right and bottom to an inner point at (cx,
                        // 0.54s), just below the centre.
                        PointF top = new PointF(cx, oy + s * 0.14f), right = new PointF(ox + s * 0.86f, oy + s * 0.34f),
                               rc = new PointF(ox + s * 0.86f, oy + s * 0.68f), bottom = new PointF(cx, oy + s * 0.88f),
                               lc = new PointF(ox + s * 0.14f, oy + s * 0.68f), left = new PointF(ox + s * 0.14f, oy + s * 0.34f);
                        g.DrawLine(p, top, right); g.DrawLine(p, right, rc); g.DrawLine(p, rc, bottom);
                        g.DrawLine(p, bottom, lc); g.DrawLine(p, lc, left); g.DrawLine(p, left, top);
                        g.DrawLine(p, left, new PointF(cx, oy + s * 0.54f));
                        g.DrawLine(p, right, new PointF(cx, oy + s * 0.54f));
                        g.DrawLine(p, bottom, new PointF(cx, oy + s * 0.54f));
                        break;
                    case Glyph.Grid:
                        // Four cells of 0.30s with a 0.10s gap are centred on (cx, cy), with x0 =
                        // cx − 0.05s − 0.30s. For s = 20 the cells span 3–9 and 11–17 from ox. The
                        // corner radius is a fixed 2 units, not a fraction of s.
                        float cell = s * 0.30f, gap = s * 0.10f, x0 = cx - gap / 2f - cell, y0 = cy - gap / 2f - cell;
                        using (GraphicsPath rr = Theme.Round(new RectangleF(x0, y0, cell, cell), 2f)) g.DrawPath(p, rr);
                        using (GraphicsPath rr = Theme.Round(new RectangleF(x0 + cell + gap, y0, cell, cell), 2f)) g.DrawPath(p, rr);
                        using (GraphicsPath rr = Theme.Round(new RectangleF(x0, y0 + cell + gap, cell, cell), 2f)) g.DrawPath(p, rr);
                        using (GraphicsPath rr = Theme.Round(new RectangleF(x0 + cell + gap, y0 + cell + gap, cell, cell), 2f)) g.DrawPath(p, rr);
                        break;
                    case Glyph.Bolt:
                        // DrawPolygon joins the sixth vertex back to the first, which closes the
                        // zigzag.
                        PointF[] bolt = { new PointF(ox + s * 0.56f, oy + s * 0.12f), new PointF(ox + s * 0.20f, oy + s * 0.54f),
                            new PointF(ox + s * 0.46f, oy + s * 0.54f), new PointF(ox + s * 0.38f, oy + s * 0.88f),
                            new PointF(ox + s * 0.80f, oy + s * 0.44f), new PointF(ox + s * 0.52f, oy + s * 0.44f) };
                        g.DrawPolygon(p, bolt);
                        break;
                    case Glyph.Download:
                        // The shaft stops at 0.58s, while the two head strokes meet just below it
                        // at 0.62s. The last three lines form an open tray.
                        g.DrawLine(p, cx, oy + s * 0.16f, cx, oy + s * 0.58f);
                        g.DrawLine(p, ox + s * 0.32f, oy + s * 0.40f, cx, oy + s * 0.62f);
                        g.DrawLine(p, ox + s * 0.68f, oy + s * 0.40f, cx, oy + s * 0.62f);
                        g.DrawLine(p, ox + s * 0.18f, oy + s * 0.72f, ox + s * 0.18f, oy + s * 0.84f);
                        g.DrawLine(p, ox + s * 0.18f, oy + s * 0.84f, ox + s * 0.82f, oy + s * 0.84f);
                        g.DrawLine(p, ox + s * 0.82f, oy + s * 0.84f, ox + s * 0.82f, oy + s * 0.72f);
                        break;
                    case Glyph.Folder:
                    case Glyph.FolderOpen:
                        using (GraphicsPath fp = new GraphicsPath())
                        {
                            fp.AddLine(ox + s * 0.14f, oy + s * 0.30f, ox + s * 0.40f, oy + s * 0.30f);
                            fp.AddLine(ox + s * 0.40f, oy + s * 0.30f, ox + s * 0.48f, oy + s * 0.40f);
                            fp.AddLine(ox + s * 0.48f, oy + s * 0.40f, ox + s * 0.86f, oy + s * 0.40f);
                            fp.AddLine(ox + s * 0.86f, oy + s * 0.40f, ox + s * 0.86f, oy + s * 0.78f);
                            fp.AddLine(ox + s * 0.86f, oy + s * 0.78f, ox + s * 0.14f, oy + s * 0.78f);
                            fp.AddLine(ox + s * 0.14f, oy + s * 0.78f, ox + s * 0.14f, oy + s * 0.30f);
                            g.DrawPath(p, fp);
                            // FolderOpen draws the same outline and adds only one horizontal line
                            // near the bottom.
                            if (kind == Glyph.FolderOpen) g.DrawLine(p, ox + s * 0.14f, oy + s * 0.72f, ox + s * 0.86f, oy + s * 0.72f);
                        }
                        break;
                    case Glyph.Trash:
                        g.DrawLine(p, ox + s * 0.16f, oy + s * 0.28f, ox + s * 0.84f, oy + s * 0.28f);
                        g.DrawLine(p, ox + s * 0.40f, oy + s * 0.28f, ox + s * 0.44f, oy + s * 0.16f);
                        g.DrawLine(p, ox + s * 0.44f, oy + s * 0.16f, ox + s * 0.56f, oy + s * 0.16f);
                        g.DrawLine(p, ox + s * 0.56f, oy + s * 0.16f, ox + s * 0.60f, oy + s * 0.28f);
                        g.DrawLine(p, ox + s * 0.26f, oy + s * 0.28f, ox + s * 0.32f, oy + s * 0.86f);
                        g.DrawLine(p, ox + s * 0.32f, oy + s * 0.86f, ox + s * 0.68f, oy + s * 0.86f);
                        g.DrawLine(p, ox + s * 0.68f, oy + s * 0.86f, ox + s * 0.74f, oy + s * 0.28f);
                        g.DrawLine(p, cx, oy + s * 0.42f, cx, oy + s * 0.74f);
                        break;
                    case Glyph.Refresh:
                        // GDI+ measures angles clockwise from the positive x axis with y pointing
                        // down. The arc starts at 200° (left, slightly up) and sweeps 250° to
                        // 450°, the bottom, which leaves a 110° gap in the lower-left. The two
                        // lines that follow form a hook near the upper-left start of the arc.
                        g.DrawArc(p, ox + s * 0.18f, oy + s * 0.18f, s * 0.64f, s * 0.64f, 200f, 250f);
                        g.DrawLine(p, ox + s * 0.26f, oy + s * 0.30f, ox + s * 0.30f, oy + s * 0.12f);
                        g.DrawLine(p, ox + s * 0.30f, oy + s * 0.12f, ox + s * 0.47f, oy + s * 0.18f);
                        break;
                    case Glyph.Close:
                        g.DrawLine(p, ox + s * 0.32f, oy + s * 0.32f, ox + s * 0.68f, oy + s * 0.68f);
                        g.DrawLine(p, ox + s * 0.68f, oy + s * 0.32f, ox + s * 0.32f, oy + s * 0.68f);
                        break;
                    case Glyph.Min:
                        g.DrawLine(p, ox + s * 0.32f, cy, ox + s * 0.68f, cy);
                        break;
                    case Glyph.Max:
                        // Max is a single rounded square. Restore draws a smaller one shifted up
                        // and right, plus an L of two lines that outlines a second square behind
                        // it.
                        using (GraphicsPath mx = Theme.Round(new RectangleF(ox + s * 0.30f, oy + s * 0.30f, s * 0.40f, s * 0.40f), 2f)) g.DrawPath(p, mx);
                        break;
                    case Glyph.Restore:
                        using (GraphicsPath rst = Theme.Round(new RectangleF(ox + s * 0.36f, oy + s * 0.24f, s * 0.38f, s * 0.38f), 2f)) g.DrawPath(p, rst);
                        g.DrawLine(p, ox + s * 0.26f, oy + s * 0.36f, ox + s * 0.26f, oy + s * 0.74f);
                        g.DrawLine(p, ox + s * 0.26f, oy + s * 0.74f, ox + s * 0.64f, oy + s * 0.74f);
                        break;
                    case Glyph.Check:
                        g.DrawLine(p, ox + s * 0.22f, oy + s * 0.52f, ox + s * 0.42f, oy + s * 0.72f);
                        g.DrawLine(p, ox + s * 0.42f, oy + s * 0.72f, ox + s * 0.78f, oy + s * 0.28f);
                        break;
                    case Glyph.Chevron:
                        g.DrawLine(p, ox + s * 0.42f, oy + s * 0.28f, ox + s * 0.62f, cy);
                        g.DrawLine(p, ox + s * 0.62f, cy, ox + s * 0.42f, oy + s * 0.72f);
                        break;
                    case Glyph.Plus:
                        g.DrawLine(p, cx, oy + s * 0.24f, cx, oy + s * 0.76f);
                        g.DrawLine(p, ox + s * 0.24f, cy, ox + s * 0.76f, cy);
                        break;
                    case Glyph.Search:
                        // The lens has diameter 0.5s and centre (0.41s, 0.41s). The handle starts
                        // just outside its edge and runs to the lower-right.
                        g.DrawEllipse(p, ox + s * 0.16f, oy + s * 0.16f, s * 0.5f, s * 0.5f);
                        g.DrawLine(p, ox + s * 0.60f, oy + s * 0.60f, ox + s * 0.86f, oy + s * 0.86f);
                        break;
                    case Glyph.Scan:
                        // reticle corners + centre dot
                        float tk = s * 0.12f, arm = s * 0.36f;
                        // tk and arm are the offsets where each corner arm starts and ends. The
                        // far sides mirror them as s − arm and s − tk, so every arm is 0.24s long
                        // and lies 0.14s in from an edge.
                        g.DrawLine(p, ox + s * 0.14f, oy + tk, ox + s * 0.14f, oy + arm);
                        g.DrawLine(p, ox + tk, oy + s * 0.14f, ox + arm, oy + s * 0.14f);
                        g.DrawLine(p, ox + s * 0.86f, oy + tk, ox + s * 0.86f, oy + arm);
                        g.DrawLine(p, ox + s - arm, oy + s * 0.14f, ox + s - tk, oy + s * 0.14f);
                        g.DrawLine(p, ox + s * 0.14f, oy + s - arm, ox + s * 0.14f, oy + s - tk);
                        g.DrawLine(p, ox + tk, oy + s * 0.86f, ox + arm, oy + s * 0.86f);
                        g.DrawLine(p, ox + s * 0.86f, oy + s - arm, ox + s * 0.86f, oy + s - tk);
                        g.DrawLine(p, ox + s - arm, oy + s * 0.86f, ox + s - tk, oy + s * 0.86f);
                        using (SolidBrush dot = new SolidBrush(c)) g.FillEllipse(dot, cx - s * 0.07f, cy - s * 0.07f, s * 0.14f, s * 0.14f);
                        break;
                    case Glyph.Spark:
                        // 4-point star
                        PointF[] star = new PointF[8];
                        // The eight vertices alternate between radius 0.42s and 0.13s at 45°
                        // steps, starting straight up because y grows downward. So i = 0 is (cx,
                        // cy − 0.42s), i = 1 is an inner notch toward the upper-right, and i = 2
                        // is the right point (cx + 0.42s, cy).
                        float outer = s * 0.42f, inner = s * 0.13f;
                        for (int i = 0; i < 8; i++)
                        {
                            double a = -Math.PI / 2 + i * Math.PI / 4;
                            float rad = (i % 2 == 0) ? outer : inner;
                            star[i] = new PointF(cx + (float)Math.Cos(a) * rad, cy + (float)Math.Sin(a) * rad);
                        }
                        using (GraphicsPath stp = new GraphicsPath()) { stp.AddPolygon(star); g.DrawPath(p, stp); }
                        break;
                    case Glyph.Arrow:
                        g.DrawLine(p, cx - s * 0.30f, cy, cx + s * 0.30f, cy);
                        g.DrawLine(p, cx + s * 0.30f, cy, cx + s * 0.10f, cy - s * 0.18f);
                        g.DrawLine(p, cx + s * 0.30f, cy, cx + s * 0.10f, cy + s * 0.18f);
                        break;
                }
            }
        }
    }
}
