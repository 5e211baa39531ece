/*
 * Wraps a borderless TextBox in a painted rounded frame whose fill and border switch to highlight
 * colours while the box has focus. Edited is raised, with the PathField as sender, on every text
 * change, including changes made through PathText.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ModImporter
{
    // 路径输入框框
    class PathField : Widget
    {
        public event EventHandler Edited;
        TextBox _box;

        public string PathText
        {
            get { return _box.Text; }
            // Assigning the text that is already shown is skipped here.
            set { if (_box.Text != value) _box.Text = value; }
        }

        public PathField()
        {
            BackColor = Theme.Card;
            _box = new TextBox();
            _box.BorderStyle = BorderStyle.None;
            _box.BackColor = Theme.Card;
            _box.ForeColor = Theme.Text;
            _box.Font = new Font("Consolas", 10f, FontStyle.Regular, GraphicsUnit.Point);
            _box.TextChanged += delegate(object s, EventArgs e) { if (Edited != null) Edited(this, EventArgs.Empty); };
            _box.GotFocus += delegate(object s, EventArgs e) { this.Invalidate(); };
            _box.LostFocus += delegate(object s, EventArgs e) { this.Invalidate(); };
            this.Controls.Add(_box);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int pad = (int)(12 * Theme.S);
            // Centres the box vertically with a horizontal padding of 12 scaled by Theme.S, and
            // never makes it narrower than 10px.
            _box.SetBounds(pad, (Height - _box.PreferredHeight) / 2 + 1, Math.Max(10, Width - pad * 2), _box.PreferredHeight);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            BeginPaint(g);
            RectangleF r = new RectangleF(0.5f, 0.5f, W - 1, H - 1);
            // The colours follow the inner box's focus, and its focus handlers trigger the
            // repaint.
            Theme.FillRound(g, r, 9, _box.Focused ? Theme.CardHi : Theme.Card);
            Theme.StrokeRound(g, r, 9, _box.Focused ? Theme.A(150, Theme.Accent) : Theme.Border, 1f);
        }
    }
}
