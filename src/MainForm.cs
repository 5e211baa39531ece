/*
 * Runs a borderless desktop window that copies game mod files and folders into each game's mod
 * folder and lists the mods already installed there. Dropped or picked paths go through
 * HandlePaths, which calls CollectJobs (with DetectAndBuild, AddFileJob and ScanModFiles) to turn
 * them into Job entries, removes duplicates and passes them to Execute, which sends each job to
 * the import method for its kind. The shared state is the per-game target map _targets, the
 * selected game _current, the _busy re-entry flag and the temporary extraction folders in
 * _extracted. All geometry is kept in 96-DPI logical units and scaled by Theme.S, both in Reflow
 * through SB and in OnPaint through a graphics transform. Detection runs on a worker thread and
 * posts its results back with BeginInvoke, and the public members at the end drive self-tests from
 * the command line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Linq;
using Microsoft.VisualBasic.FileIO;

namespace ModImporter
{
    /// <summary>
    /// The form paints its own header, window buttons, status footer, card shadows and outline,
    /// while child controls handle input; layout and painting must use the same logical coordinates
    /// for these to line up.
    /// </summary>
    internal class MainForm : Form
    {
        // ----- 原生 API -----
        [System.Runtime.InteropServices.DllImport("user32.dll")] static extern bool ReleaseCapture();
        /// <summary>
        /// Used together with ReleaseCapture in HeaderMouseDown so the system runs the window drag.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Called once from OnHandleCreated; its return code is not checked.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);
        [System.Runtime.InteropServices.DllImport("user32.dll")] public static extern bool PrintWindow(IntPtr hwnd, IntPtr hdc, uint flags);

        // ----- 状态 -----
        private Dictionary<GameKind, string> _targets = new Dictionary<GameKind, string>();
        /// <summary>
        /// One chip per entry of GameInfo.All, keyed by game, so selection state and detection
        /// tooltips can be updated by kind.
        /// </summary>
        private Dictionary<GameKind, GameChip> _chips = new Dictionary<GameKind, GameChip>();
        /// <summary>
        /// The game whose target fills the path field and whose mods fill the list; Execute
        /// switches it for each job, so after an import it holds the last job's kind.
        /// </summary>
        private GameKind _current = GameKind.Stellaris;

        // 控件
        private PathField _pathField;
        private DropCard _drop;
        private Card _rightCard;
        private Card _logCard;
        private ModList _list;
        private Toggle _toggleExternal;
        private LogView _log;
        private List<LogView> _logs = new List<LogView>();
        private PillButton _pickFile, _pickFolder, _createBtn, _browseBtn, _detectBtn, _promoBtn, _langBtn;
        private PromoOverlay _promo;
        private PillButton _openBtn, _delBtn, _openFolderBtn, _clearLog;
        private IconButton _refreshBtn;
        private ToolTip _tip;

        /// <summary>
        /// Blocks HandlePaths from running again while it is still running. Log calls
        /// Application.DoEvents during an import, so another drop or click can be handled before
        /// the first import finishes.
        /// </summary>
        private bool _busy = false;
        // Folders that archives were extracted to during one HandlePaths; removed when it ends.
        private List<string> _extracted = new List<string>();
        /// <summary>
        /// True while the background detection thread runs; ApplyLanguage reads it to keep the busy
        /// label on the detect button.
        /// </summary>
        private bool _detecting = false;
        /// <summary>
        /// Set after the first detection result is applied and exposed through DetectDone for
        /// tests.
        /// </summary>
        private bool _detectDone = false;
        // 窗口状态
        private bool _maximized = false;
        /// <summary>
        /// Bounds saved by ToggleMaximize before it fills the working area; restored on the next
        /// toggle.
        /// </summary>
        private Rectangle _restoreBounds;
        /// <summary>
        /// Index of the hovered window button as returned by HitWinButton: 0 minimize, 1 maximize,
        /// 2 close, -1 none.
        /// </summary>
        private int _hoverBtn = -1;

        // 状态栏
        private string _status = "";
        /// <summary>
        /// OnPaint maps these kinds to the footer dot colour: 1 Success, 2 Warn, 3 Danger, anything
        /// else TextMuted.
        /// </summary>
        private int _statusKind = 0; // 0 中性 1 成功 2 提示 3 错误
        /// <summary>
        /// Copies of the last SetStatus call, so ListSelectionChanged can show a selection count
        /// for a while and restore the previous message when the selection empties.
        /// </summary>
        private string _baseStatus = "";
        private int _baseKind = 0;

        private static Image _mark; // logo_mark.png（从 EXE 资源读取）
        /// <summary>
        /// Loads the embedded logo once and caches it in the static field. If the resource is
        /// absent or fails to load, the field stays null, the next get tries again, and DrawMark
        /// draws its built-in fallback.
        /// </summary>
        private static Image Mark
        {
            get
            {
                if (_mark == null)
                {
                    try
                    {
                        // The manifest name is the namespace plus the file name;
                        // GetManifestResourceStream returns null when no resource has that name,
                        // which the null check handles.
                        using (var s = System.Reflection.Assembly.GetExecutingAssembly()
                            .GetManifestResourceStream("ModImporter.logo_mark.png"))
                        {
                            if (s != null) _mark = Image.FromStream(s);
                        }
                    }
                    catch { }
                }
                return _mark;
            }
        }

        /// <summary>把内嵌的 .ico 做成窗口/任务栏图标（从 EXE 资源读取）。</summary>
        private void ApplyWindowIcon()
        {
            try
            {
                using (var s = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("ModImporter.app.ico"))
                {
                    if (s == null) return;
                    // Asks for the 256×256 entry; the Icon constructor picks the closest size the
                    // file contains. Any failure leaves the default icon in place.
                    Icon = new Icon(s, new Size(256, 256));
                }
            }
            catch { }
        }

        /// <summary>
        /// The order matters. BuildUi creates every control that ApplyLanguage and Reflow touch.
        /// ApplyLanguage runs before ResolveAll, so its SelectGame call first shows an empty
        /// target. ResolveAll then fills _targets, and the SelectGame call after it shows the
        /// resolved path and refreshes the list.
        /// </summary>
        public MainForm()
        {
            // The form paints all of its own surface in OnPaint; ResizeRedraw repaints the whole
            // surface on every size change, and double buffering avoids flicker from the layered
            // shadows.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BuildUi();
            ApplyLanguage();
            ApplyWindowIcon();
            ResolveAll();
            Reflow();
            SelectGame(GameKind.Stellaris, false);
            Log(Lang.T("status_ready1"), Theme.TextDim);
            Log(Lang.T("status_ready2"), Theme.TextMuted);
        }

        // ============================ 构建界面 ============================

        private void BuildUi()
        {
            Text = Lang.T("app_title");
            // Automatic scaling is turned off because every size is multiplied by Theme.S by hand.
            AutoScaleMode = AutoScaleMode.None;
            Theme.InitScale();
            var wa = Screen.PrimaryScreen.WorkingArea;
            float s0 = Theme.S;
            // Largest logical size that still leaves 60 px of margin. Example: a 1920×1040 working
            // area at scale 1.5 gives (1920−60)/1.5 = 1240 and (1040−60)/1.5 = 653 DIP.
            int maxDipW = (int)((wa.Width - 60) / s0);   // 留出边距，避免窗口顶出屏幕
            int maxDipH = (int)((wa.Height - 60) / s0);
            // Width is clamped to 980–1200 DIP and height to 640–820 DIP. For the example above
            // this gives 1200×653 DIP, which is 1800×979 px.
            int dw = Math.Min(1200, Math.Max(980, maxDipW));
            int dh = Math.Min(820, Math.Max(640, maxDipH));
            Size = new Size((int)(dw * s0), (int)(dh * s0));
            // The minimum is 1060×700 DIP but never larger than the starting size, so a small
            // screen still gets a window that can be resized.
            MinimumSize = new Size((int)(Math.Min(1060, dw) * s0), (int)(Math.Min(700, dh) * s0));
            StartPosition = FormStartPosition.CenterScreen;
            // 无边框主窗口：无原生标题栏
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Theme.Bg;
            Font = Theme.F(9f);
            // Lets the form's OnKeyDown see Escape before a focused child control does, so the
            // overlay can be closed from anywhere.
            KeyPreview = true;
            _tip = new ToolTip();

            // --- 游戏芯片 ---
            foreach (GameKind g in GameInfo.All)
            {
                var chip = new GameChip
                {
                    Title = GameInfo.DisplayName(g),
                    Sub = GameInfo.FormatHint(g),
                    Icon = GameInfo.Icon(g),
                    Tag = g
                };
                // The chip's Tag holds its GameKind, so one handler serves every chip.
                chip.Click += delegate(object s, EventArgs e)
                {
                    GameChip clicked = s as GameChip;
                    if (clicked != null) SelectGame((GameKind)clicked.Tag, true);
                };
                Controls.Add(chip);
                _chips[g] = chip;
            }

            // --- 目标路径栏 ---
            _pathField = new PathField();
            // Typed text goes only into _targets; it is saved to disk later, when browsing saves
            // all targets.
            _pathField.Edited += new EventHandler(PathEdited);
            Controls.Add(_pathField);

            _browseBtn = new PillButton { Text = Lang.T("browse"), Kind = BtnKind.Ghost };
            _browseBtn.Click += new EventHandler(BrowseClicked);
            Controls.Add(_browseBtn);

            _openBtn = new PillButton { Text = Lang.T("open_dir"), Kind = BtnKind.Ghost };
            _openBtn.Click += new EventHandler(OpenClicked);
            Controls.Add(_openBtn);

            _detectBtn = new PillButton
            {
                Text = Lang.T("detect"), Kind = BtnKind.Ghost,
                Lead = Glyph.Scan
            };
            _detectBtn.Click += new EventHandler(DetectClicked);
            Controls.Add(_detectBtn);
            _tip.SetToolTip(_detectBtn, Lang.T("detect"));

            _promoBtn = new PillButton
            {
                Text = Lang.T("promo_btn"), Kind = BtnKind.Accent,
                Lead = Glyph.Spark
            };
            // The header button and the button inside the drop card both open the same overlay.
            _promoBtn.Click += delegate { ShowPromo(); };
            Controls.Add(_promoBtn);
            _tip.SetToolTip(_promoBtn, "FenviZa · fenviza.com");

            _langBtn = new PillButton { Kind = BtnKind.Ghost };
            _langBtn.Click += delegate { ToggleLanguage(); };
            Controls.Add(_langBtn);

            // --- 左侧：拖放区 ---
            _drop = new DropCard();
            _drop.Title = Lang.T("drop_title");
            _drop.Badge = Lang.T("drop_badge");
            _drop.AllowDrop = true;
            _drop.DragEnter += new DragEventHandler(DropDragEnter);
            _drop.DragLeave += new EventHandler(DropDragLeave);
            _drop.DragDrop += new DragEventHandler(DropDragDrop);
            Controls.Add(_drop);

            _pickFile = new PillButton { Text = Lang.T("pick_file"), Kind = BtnKind.Primary };
            _pickFile.Click += new EventHandler(PickFilesClicked);
            _drop.Controls.Add(_pickFile);

            _pickFolder = new PillButton { Text = Lang.T("pick_folder"), Kind = BtnKind.Ghost };
            _pickFolder.Click += new EventHandler(PickFolderClicked);
            _drop.Controls.Add(_pickFolder);

            // FenviZa 生图链接（置于拖放区底部）
            _createBtn = new PillButton
            {
                Text = Lang.T("create_btn"), Kind = BtnKind.Accent,
                Lead = Glyph.Spark
            };
            _createBtn.Click += delegate { ShowPromo(); };
            _drop.Controls.Add(_createBtn);

            // --- 右侧：已安装 MOD ---
            _rightCard = new Card();
            _rightCard.Title = Lang.T("right_title");
            // Placeholder count; RefreshInstalled replaces it with the real count or a status
            // badge.
            _rightCard.Badge = "0";
            Controls.Add(_rightCard);

            _refreshBtn = new IconButton { Icon = Glyph.Refresh, Tint = Theme.TextDim, HoverTint = Theme.Accent, BackColor = Theme.Card };
            _refreshBtn.Click += new EventHandler(RefreshClicked);
            _tip.SetToolTip(_refreshBtn, Lang.T("list_empty_hint"));
            _rightCard.Controls.Add(_refreshBtn);

            _toggleExternal = new Toggle { Label = Lang.T("ext_toggle") };
            _toggleExternal.CheckedChanged += new EventHandler(ExternalToggled);
            _rightCard.Controls.Add(_toggleExternal);

            _list = new ModList();
            // A request from the list and the button below it share one handler, which opens the
            // first selected item's location.
            _list.OpenRequested += new EventHandler(OpenListedFolder);
            _list.SelectionChanged += new EventHandler(ListSelectionChanged);
            _rightCard.Controls.Add(_list);

            _delBtn = new PillButton { Text = Lang.T("delete"), Kind = BtnKind.Danger };
            _delBtn.Click += new EventHandler(DeleteClicked);
            _rightCard.Controls.Add(_delBtn);

            _openFolderBtn = new PillButton { Text = Lang.T("open_folder"), Kind = BtnKind.Ghost };
            _openFolderBtn.Click += new EventHandler(OpenListedFolder);
            _rightCard.Controls.Add(_openFolderBtn);

            // --- 底部日志 ---
            _logCard = new Card();
            _logCard.Title = Lang.T("log_title");
            Controls.Add(_logCard);

            _clearLog = new PillButton { Text = Lang.T("clear_log"), Kind = BtnKind.Subtle };
            // Clears only the on-screen log view.
            _clearLog.Click += delegate { _log.Clear(); };
            _logCard.Controls.Add(_clearLog);

            _log = new LogView();
            _logCard.Controls.Add(_log);
            _logs.Add(_log);

            // --- FenviZa 推广弹窗（浮在整个窗口之上）---
            _promo = new PromoOverlay();
            _promo.Visible = false;
            _promo.CloseRequested += delegate { HidePromo(); };
            _promo.GoRequested += delegate { OpenFenviZa(); };
            Controls.Add(_promo);
            // The overlay spans the whole client area; ShowPromo and Reflow keep its bounds in
            // step with the window.
            _promo.Bounds = ClientRectangle;

            // 无原生标题栏，拖窗口靠自绘标题栏区域 + WM_NCHITTEST（见 WndProc）
            MouseDown += new MouseEventHandler(HeaderMouseDown);
            MouseDoubleClick += new MouseEventHandler(HeaderMouseDoubleClick);
            Resize += delegate { Reflow(); };
        }

        // --- 标题栏右侧窗口按钮（逻辑坐标，右上角）---
        private void WinButtonRects(float W, out RectangleF min, out RectangleF max, out RectangleF close)
        {
            // Three 44×32 DIP boxes placed right to left, ending 10 DIP from the right edge, with
            // their top at 17. Example W=1200: close spans 1146–1190, maximize starts at 1102 and
            // minimize at 1058.
            float bw = 44, bh = 32, bt = 17;
            close = new RectangleF(W - 10 - bw, bt, bw, bh);
            max = new RectangleF(close.X - bw, bt, bw, bh);
            min = new RectangleF(max.X - bw, bt, bw, bh);
        }

        private void DrawWinButtons(Graphics g, float W)
        {
            RectangleF r0, r1, r2;
            WinButtonRects(W, out r0, out r1, out r2);
            DrawWinBtn(g, r0, Glyph.Min, _hoverBtn == 0, Color.FromArgb(30, 37, 46), Theme.TextMuted);
            // The maximize box shows the restore glyph while the manual maximize is active.
            DrawWinBtn(g, r1, _maximized ? Glyph.Restore : Glyph.Max, _hoverBtn == 1, Color.FromArgb(30, 37, 46), Theme.TextMuted);
            DrawWinBtn(g, r2, Glyph.Close, _hoverBtn == 2, Color.FromArgb(58, 32, 36), Color.FromArgb(150, 160, 174));
        }

        private void DrawWinBtn(Graphics g, RectangleF r, Glyph glyph, bool hover, Color hoverBg, Color tint)
        {
            if (hover) Theme.FillRound(g, new RectangleF(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2), 7, hoverBg);
            Color c = tint;
            // A hovered close button turns light red; the other hovered buttons switch to the
            // normal text colour.
            if (hover && glyph == Glyph.Close) c = Color.FromArgb(255, 140, 140);
            else if (hover) c = Theme.Text;
            // The glyph box is 52% of the shorter side, so 32 × 0.52 ≈ 16.6 DIP, centred in the
            // button.
            float s = Math.Min(r.Width, r.Height) * 0.52f;
            Ico.Draw(g, glyph, new RectangleF(r.X + (r.Width - s) / 2f, r.Y + (r.Height - s) / 2f, s, s), c, 1.4f);
        }

        private int HitWinButton(Point pt)
        {
            // Converts the pixel position to logical units so the same rectangles serve both
            // painting and hit testing. Example: S=1.5, pixel (1700,30) becomes (1133.3,20), which
            // falls in the maximize box when W=1200.
            float s = Theme.S, W = ClientSize.Width / s;
            float px = pt.X / s, py = pt.Y / s;
            RectangleF r0, r1, r2;
            WinButtonRects(W, out r0, out r1, out r2);
            if (r0.Contains(px, py)) return 0;
            if (r1.Contains(px, py)) return 1;
            if (r2.Contains(px, py)) return 2;
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int h = HitWinButton(e.Location);
            if (h != _hoverBtn)
            {
                _hoverBtn = h;
                Cursor = (h >= 0) ? Cursors.Hand : Cursors.Default;
                // Repaints only the 66-DIP header band, because only the window buttons change on
                // hover.
                Invalidate(new Rectangle(0, 0, ClientSize.Width, (int)(66 * Theme.S)));
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_hoverBtn != -1)
            {
                _hoverBtn = -1;
                Cursor = Cursors.Default;
                Invalidate(new Rectangle(0, 0, ClientSize.Width, (int)(66 * Theme.S)));
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Reflow();
        }

        // --- 窗口创建后启用 DWM 圆角 ---
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            try
            {
                int pref = 2; // DWMWCP_ROUND
                // The int value is 4 bytes, hence the size argument. The return code is ignored
                // and any exception is caught, so window creation continues even if the attribute
                // cannot be applied.
                DwmSetWindowAttribute(Handle, 33, ref pref, 4);
            }
            catch { }
        }

        private void ShowPromo()
        {
            if (_promo == null) return;
            // Bounds and layout are reapplied before showing, because Reflow lays out the
            // overlay's contents only while it is visible.
            _promo.Bounds = ClientRectangle;
            _promo.DoLayout();
            _promo.Visible = true;
            _promo.BringToFront();
        }

        private void HidePromo()
        {
            if (_promo != null) _promo.Visible = false;
            // Moves focus off the hidden overlay onto the header button that opens it.
            if (_promoBtn != null) _promoBtn.Focus();
        }

        // --- 中英文切换 ---
        private void ToggleLanguage()
        {
            // Switches the global language first; ApplyLanguage then reads every string again
            // through Lang.
            Lang.Toggle();
            ApplyLanguage();
        }

        /// <summary>把当前语言套用到所有界面文字。</summary>
        private void ApplyLanguage()
        {
            Text = Lang.T("app_title");
            _browseBtn.Text = Lang.T("browse");
            _openBtn.Text = Lang.T("open_dir");
            _detectBtn.Text = _detecting ? Lang.T("detect_busy") : Lang.T("detect");
            _promoBtn.Text = Lang.T("promo_btn");
            // The button shows the label of the other language, the one a click switches to.
            _langBtn.Text = Lang.English ? "中" : "EN";
            _drop.Title = Lang.T("drop_title");
            _drop.Badge = Lang.T("drop_badge");
            _pickFile.Text = Lang.T("pick_file");
            _pickFolder.Text = Lang.T("pick_folder");
            _createBtn.Text = Lang.T("create_btn");
            _rightCard.Title = Lang.T("right_title");
            _toggleExternal.Label = Lang.T("ext_toggle");
            _delBtn.Text = Lang.T("delete");
            _openFolderBtn.Text = Lang.T("open_folder");
            _logCard.Title = Lang.T("log_title");
            _clearLog.Text = Lang.T("clear_log");
            foreach (var kv in _chips) kv.Value.Title = GameInfo.DisplayName(kv.Key);
            _tip.SetToolTip(_detectBtn, Lang.T("detect"));
            _tip.SetToolTip(_promoBtn, "FenviZa · fenviza.com");
            _tip.SetToolTip(_refreshBtn, Lang.T("list_empty_hint"));
            // 状态栏按当前游戏重拼
            SelectGame(_current, false);
            // Rebuilds the list, because item type and info labels come from Lang.T when a scan
            // runs.
            RefreshInstalled();
            if (_promo != null) _promo.RefreshLang();
            Invalidate();
            // Invalidates child controls recursively so every custom-drawn control repaints its
            // text in the new language.
            foreach (Control c in Controls) c.Invalidate(true);
        }

        // --- 打开 FenviZa ---
        private void OpenFenviZa()
        {
            HidePromo();
            try
            {
                // UseShellExecute is needed so the address is opened by the shell's default
                // handler rather than started as an executable.
                var si = new System.Diagnostics.ProcessStartInfo("https://fenviza.com");
                si.UseShellExecute = true;
                System.Diagnostics.Process.Start(si);
                Log(Lang.T("log_opened"), Theme.Accent);
                SetStatus("fenviza.com", 1);
            }
            catch (Exception ex)
            {
                // Falls back to the simple string overload; if that also throws, the message of
                // the first exception is logged.
                try { System.Diagnostics.Process.Start("https://fenviza.com"); Log(Lang.T("log_opened_short"), Theme.Accent); }
                catch { Log(Lang.Fmt("log_browser_fail", ex.Message), Theme.Danger); }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape is consumed only while the overlay is showing; otherwise the key goes through
            // normal handling.
            if (_promo != null && _promo.Visible && e.KeyCode == Keys.Escape)
            {
                HidePromo(); e.Handled = true;
            }
            else base.OnKeyDown(e);
        }

        // ============================ 布局 ============================

        // --- 控件按 96DPI 逻辑布局，再整体套用 X 倍实现高分屏锐利缩放 ---
        private void SB(Control c, int x, int y, int w, int h)
        {
            // Tolerates controls that have not been created yet.
            if (c == null) return;
            float s = Theme.S;
            // Each logical value is multiplied by S and rounded; width and height are at least 1
            // px. Example S=1.25: x=24 becomes 30 and w=44 becomes 55.
            c.SetBounds((int)Math.Round(x * s), (int)Math.Round(y * s),
                        Math.Max(1, (int)Math.Round(w * s)), Math.Max(1, (int)Math.Round(h * s)));
        }

        private void Reflow()
        {
            // Setting Size in BuildUi triggers OnResize before the cards exist; this guard skips
            // layout until _drop has been created.
            if (_drop == null) return;
            float s0 = Theme.S;
            int W = (int)Math.Round(ClientSize.Width / s0);   // 逻辑（96DPI）内容宽
            int H = (int)Math.Round(ClientSize.Height / s0);  // 逻辑（96DPI）内容高
            int pad = 24, gap = 8;

            // 顶部：芯片行（芯片铺满）
            int chipW = (W - pad * 2 - gap * (GameInfo.All.Length - 1)) / GameInfo.All.Length;
            if (chipW < 116) chipW = 116;
            for (int i = 0; i < GameInfo.All.Length; i++)
            {
                GameChip chip;
                if (_chips.TryGetValue(GameInfo.All[i], out chip))
                    SB(chip, pad + i * (chipW + gap), 82, chipW, 44);
            }

            // 目标路径栏：一行（标签 固定宽；右侧 浏览/探测/打开 三按钮贴右）
            int openW = 96, browseW = 76, detectW = 104;
            int rightEdge = W - pad - openW;
            int detectX = rightEdge - 8 - detectW;
            int browseX = detectX - 8 - browseW;
            int fieldW = Math.Max(80, browseX - 8 - 96);
            SB(_pathField, 96, 138, fieldW, 38);
            SB(_browseBtn, browseX, 138, browseW, 38);
            SB(_detectBtn, detectX, 138, detectW, 38);
            SB(_openBtn, rightEdge, 138, openW, 38);

            // 下部：日志卡片
            int footH = 36;
            // The log takes 19% of the height, limited to 112–150 DIP. H=800 gives 152, which is
            // cut to 150; H=640 gives 121.
            int logH = Math.Max(112, Math.Min(150, (int)(H * 0.19)));
            // The log sits above the 36-DIP footer with a 12-DIP gap. With H=800 and logH=150,
            // logY=602.
            int logY = H - footH - 12 - logH;

            // 中部：拖放区 + 右侧 MOD 列表（吃掉中间剩余高度）
            int midTop = 192;
            // The middle cards take the space between the path row and the log, at least 180 DIP;
            // logY=602 gives 396.
            int midH = Math.Max(180, logY - midTop - 14);

            int innerW = W - pad * 2;
            // The drop card gets 45.5% of the inner width after the 14-DIP gap between the cards;
            // W=1200 gives (1152−14) × 0.455 ≈ 517.
            int dropW = (int)((innerW - 14) * 0.455f);
            SB(_drop, pad, midTop, dropW, midH);

            // 拖放区内的按钮
            int pickW = 132, gapB = 10;
            // Coordinates from here on are relative to the drop card. The two 132-wide buttons are
            // centred together: (517−274)/2 = 121.
            int leftP = (dropW - (pickW * 2 + gapB)) / 2;
            SB(_pickFile, leftP, midH - 92, pickW, 34);
            SB(_pickFolder, leftP + pickW + gapB, midH - 92, pickW, 34);
            SB(_createBtn, 16, midH - 48, dropW - 32, 32);

            int rightX = pad + dropW + 14;
            int rightW = innerW - dropW - 14;
            SB(_rightCard, rightX, midTop, rightW, midH);

            // 右卡片内
            SB(_refreshBtn, rightW - 46, 10, 32, 32);
            SB(_toggleExternal, rightW - 46 - 6 - 112, 11, 112, 30);
            // The list fills the card between its header and the bottom buttons (midH − 100), at
            // least 60 DIP.
            SB(_list, 16, 56, rightW - 32, Math.Max(60, midH - 56 - 44));
            SB(_delBtn, 16, midH - 46, 104, 30);
            SB(_openFolderBtn, 130, midH - 46, 132, 30);

            // 底部日志卡片
            SB(_logCard, pad, logY, W - pad * 2, logH);
            SB(_clearLog, W - pad * 2 - 56, 11, 42, 26);
            SB(_log, 14, 48, W - pad * 2 - 28, logH - 60);

            // 顶栏右侧的按钮
            int hbtnRight = W - 10 - 132 - 14 - 116;
            SB(_promoBtn, hbtnRight, 17, 116, 32);
            SB(_langBtn, hbtnRight - 8 - 56, 17, 56, 32);

            // The overlay's inner layout is redone here only while it is visible; ShowPromo lays
            // it out when it opens.
            SB(_promo, 0, 0, W, H);
            if (_promo.Visible) _promo.DoLayout();
            Invalidate();
        }

        // ============================ 绘制 ============================

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // 整体套 X 倍变换：所有圆角/边框/文字在物理分辨率重新光栅化，矢量锐利
            g.ScaleTransform(Theme.S, Theme.S);

            float s = Theme.S;
            // Same logical size as Reflow computes, so painted shapes line up with the controls'
            // positions.
            int W = (int)Math.Round(ClientSize.Width / s);    // 逻辑（96DPI）内容宽
            int H = (int)Math.Round(ClientSize.Height / s);   // 逻辑（96DPI）内容高
            int pad = 24;

            using (var bg = new SolidBrush(Theme.Bg))
                g.FillRectangle(bg, 0, 0, W, H);

            // --- 卡片投影 ---
            if (_drop != null)
            {
                // Control bounds are in pixels, but the Graphics is scaled, so LR converts them
                // back to logical units before drawing the shadows.
                CardShadow(g, LR(_drop), 14);
                CardShadow(g, LR(_rightCard), 14);
                CardShadow(g, LR(_logCard), 14);
            }

            // --- 标题栏背景 ---
            int headerH = 66;
            // A vertical gradient (90°) from HeaderTop at the top down to the page background at
            // the header's bottom edge.
            using (var lb = new LinearGradientBrush(new Rectangle(0, 0, W, headerH),
                        Theme.HeaderTop, Theme.Bg, 90f))
                g.FillRectangle(lb, 0, 0, W, headerH);
            using (var p = new Pen(Theme.BorderSoft, 1))
                g.DrawLine(p, 0, headerH, W, headerH);
            // 顶栏左上角一团柔和的光晕
            using (var glow = new SolidBrush(Theme.A(16, Theme.Accent)))
                g.FillEllipse(glow, -60, -70, 220, 160);

            // Logo 徽标（logo_mark.png，透明底直接画；缺资源时退回插画）
            RectangleF mr = new RectangleF(24, 15, 36, 36);
            DrawMark(g, mr);
            Theme.Txt(g, Lang.T("app_title"), Theme.F(13.5f, FontStyle.Bold), Theme.Text, 72, 11);
            Theme.Txt(g, Lang.T("app_sub"), Theme.F(7.5f), Theme.TextMuted, 73, 37);

            // 自绘顶层按钮（最小化 / 最大化 / 关闭），右上角
            DrawWinButtons(g, W);

            // --- 目标路径栏标签 ---
            Theme.Txt(g, Lang.T("target_dir"), Theme.F(8.5f), Theme.TextDim, pad, 149);

            // --- 底部状态栏 ---
            int footY = H - 36;
            using (var p = new Pen(Theme.BorderSoft, 1))
                g.DrawLine(p, 0, footY, W, footY);
            Color statCol = Theme.TextMuted;
            // Status kinds are mapped to colours as described at _statusKind; kind 0 keeps the
            // muted colour.
            if (_statusKind == 1) statCol = Theme.Success;
            else if (_statusKind == 2) statCol = Theme.Warn;
            else if (_statusKind == 3) statCol = Theme.Danger;
            // A 7-DIP round dot that shows the status colour before the text.
            Theme.FillRound(g, new RectangleF(pad + 2, footY + 15, 7, 7), 3.5f, statCol);
            Theme.Txt(g, _status, Theme.F(8.5f), Theme.TextDim, pad + 16, footY + 10);
            // Right-aligned in a 260-DIP box that ends at the right padding.
            Theme.Txt(g, Lang.T("footer_local"), Theme.F(8f),
                Color.FromArgb(84, 95, 110),
                new RectangleF(W - pad - 260, footY + 10, 260, 18),
                StringAlignment.Far, StringAlignment.Near);

            // The outline is drawn only in the normal state; a maximized window fills the working
            // area and is drawn without it.
            if (!_maximized)
                Theme.StrokeRound(g, new RectangleF(0.5f, 0.5f, W - 1f, H - 1f), 12, Theme.Border, 1f);
        }

        // 把物理像素控件矩形转回逻辑矩形（配合 ScaleTransform 后的坐标系）
        private RectangleF LR(Control c)
        {
            float s = Theme.S;
            // Inverse of SB. Example S=1.5: a control at Left=36 px maps to 24 DIP.
            return new RectangleF(c.Left / s, c.Top / s, c.Width / s, c.Height / s);
        }

        private void CardShadow(Graphics g, RectangleF r, float radius)
        {
            // 叠加低透明黑色圆角矩形
            for (int i = 9; i >= 1; i--)
            {
                RectangleF sr = new RectangleF(r.X - i, r.Y - i + 3, r.Width + i * 2, r.Height + i * 2);
                Theme.FillRound(g, sr, radius + i, Color.FromArgb(5, 0, 0, 0));
            }
        }

        // Logo：有资源图片则画图片，否则退回内置插画
        private void DrawMark(Graphics g, RectangleF r)
        {
            Image img = Mark;
            if (img != null)
            {
                using (var glow = new SolidBrush(Theme.A(22, Theme.Accent)))
                    g.FillEllipse(glow, r.X - 6, r.Y - 5, r.Width + 12, r.Height + 12);
                // Bicubic sampling, because the image is stretched by the scale transform.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(img, r);
            }
            else
            {
                // --- 退回：内置插画 ---
                Theme.FillRound(g, new RectangleF(r.X - 4, r.Y - 4, r.Width + 8, r.Height + 8), 12,
                    Color.FromArgb(30, 35, 43));
                Theme.StrokeRound(g, new RectangleF(r.X - 4, r.Y - 4, r.Width + 8, r.Height + 8), 12,
                    Theme.A(52, Theme.Accent), 1f);
                Ico.Draw(g, Glyph.Download, new RectangleF(r.X + 8, r.Y + 8, r.Width - 16, r.Height - 16),
                    Theme.Accent, 2.0f);
            }
        }

        private void SetStatus(string text, int kind)
        {
            _status = text;
            _statusKind = kind;
            // SetStatus also updates the base copy, so a later empty selection goes back to this
            // message.
            _baseStatus = text;
            _baseKind = kind;
            InvalidateFooter();
        }

        private void InvalidateFooter()
        {
            // Repaints only the 36-DIP footer band at the bottom edge.
            int footH = (int)(36 * Theme.S);
            Invalidate(new Rectangle(0, Math.Max(0, ClientSize.Height - footH), ClientSize.Width, footH));
        }

        // ============================ 标题栏拖动 ============================

        private void HeaderMouseDown(object s, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            int hit = HitWinButton(e.Location);
            // Minimize uses the normal window state; maximize is handled by ToggleMaximize because
            // the window has no border.
            if (hit == 0) { WindowState = FormWindowState.Minimized; return; }
            if (hit == 1)
            {
                ToggleMaximize();
                return;
            }
            if (hit == 2) { Close(); return; }
            // 标题栏空白处：拖动窗口（HC_CAPTION）
            if (e.Y < 66 * Theme.S)
            {
                // ReleaseCapture ends the mouse capture taken on mouse-down. Sending the message
                // with wParam 2 (the caption code noted above) then makes the system run a normal
                // window drag.
                ReleaseCapture();
                SendMessage(Handle, 0xA1, (IntPtr)2, IntPtr.Zero);
            }
        }

        // 窗口按钮区双击不触发最大化，标题区双击最大化
        private void HeaderMouseDoubleClick(object s, MouseEventArgs e)
        {
            // Double-clicks on the window buttons are ignored, so a fast double-click on close or
            // minimize does not also toggle maximize.
            if (HitWinButton(e.Location) >= 0) return;
            if (e.Y < 66 * Theme.S) ToggleMaximize();
        }

        private void ToggleMaximize()
        {
            // 无边框窗口手动存/还原尺寸
            if (!_maximized)
            {
                // Uses the working area of the screen that holds the window, so the taskbar stays
                // visible.
                _restoreBounds = Bounds;
                Rectangle wa = Screen.FromControl(this).WorkingArea;
                Bounds = wa;
                _maximized = true;
            }
            else
            {
                Bounds = _restoreBounds;
                _maximized = false;
            }
            // Reflow repaints the whole form, which redraws the maximize glyph and adds or removes
            // the outline for the new state.
            Reflow();
        }

        // 无边框窗口手动做边缘拖动缩放
        protected override void WndProc(ref Message m)
        {
            // Edge resizing is handled only when the window is not maximized.
            if (m.Msg == 0x0084 && !_maximized) // WM_NCHITTEST
            {
                // The base result is computed first and kept for any point outside the border
                // band.
                base.WndProc(ref m);
                long lp = (long)m.LParam;
                // LParam holds the screen x and y as signed 16-bit halves; the short casts keep
                // negative coordinates on monitors to the left of or above the primary one.
                int sx = (short)(lp & 0xFFFF), sy = (short)((lp >> 16) & 0xFFFF);
                Point cp = PointToClient(new Point(sx, sy));
                // The resize band is 6 DIP wide, for example 9 px at scale 1.5.
                int B = (int)(6 * Theme.S);
                bool l = cp.X <= B, r = cp.X >= ClientSize.Width - B;
                bool t = cp.Y <= B, b = cp.Y >= ClientSize.Height - B;
                int ht = 0;
                // Corners are tested before edges, so a point inside both bands resizes
                // diagonally.
                if (t && l) ht = 13; // HTTOPLEFT
                else if (t && r) ht = 14; // HTTOPRIGHT
                else if (b && l) ht = 16; // HTBOTTOMLEFT
                else if (b && r) ht = 17; // HTBOTTOMRIGHT
                else if (l) ht = 10; // HTLEFT
                else if (r) ht = 11; // HTRIGHT
                else if (t) ht = 12; // HTTOP
                else if (b) ht = 15; // HTBOTTOM
                if (ht != 0) m.Result = (IntPtr)ht;
                return;
            }
            base.WndProc(ref m);
        }

        // ============================ 拖放 ============================

        private void DropDragEnter(object s, DragEventArgs e)
        {
            // Only file drops are accepted; for other data the effect stays None and the drop is
            // refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
                _drop.Hover = true;
                _drop.Invalidate();
            }
        }

        private void DropDragLeave(object s, EventArgs e)
        {
            _drop.Hover = false;
            _drop.Invalidate();
        }

        private void DropDragDrop(object s, DragEventArgs e)
        {
            _drop.Hover = false;
            _drop.Invalidate();
            // FileDrop data is an array of full paths; any other payload is ignored.
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths != null) HandlePaths(paths);
        }

        // ============================ 游戏切换 ============================

        private void SelectGame(GameKind g, bool log)
        {
            _current = g;
            foreach (var kv in _chips) kv.Value.Selected = (kv.Key == g);
            string cur = "";
            // A missing or null target is shown as an empty field.
            if (_targets.ContainsKey(g) && _targets[g] != null) cur = _targets[g];
            _pathField.PathText = cur; // 文本框仍可编辑，编辑后回填到 _targets

            // An empty target gives a warning (kind 2), otherwise success (kind 1), with the
            // game's display name in the message.
            if (cur == "") SetStatus(Lang.Fmt("status_no_dir", GameInfo.DisplayName(g)), 2);
            else SetStatus(Lang.Fmt("status_dir_ok", GameInfo.DisplayName(g)), 1);
            if (log) Log(Lang.Fmt("log_switch", GameInfo.DisplayName(g)), Theme.TextDim);
            // The installed list always follows the selected game.
            RefreshInstalled();
        }

        private void ResolveAll()
        {
            // 目标直接指向游戏自身的 mod 文件夹，不另外创建子文件夹。
            Dictionary<GameKind, string> saved = Detector.LoadTargets();
            List<string> libs = Paths.SteamLibraries();
            foreach (GameKind g in GameInfo.All)
            {
                string v = null;
                // A resolution that throws is treated the same as no result.
                try { v = Paths.Resolve(g, libs); } catch { v = null; }
                string sv;
                // A saved path replaces the guess only if that folder still exists.
                if (saved.TryGetValue(g, out sv) && Directory.Exists(sv))
                    v = sv; // 上次探测到的路径，比猜测更可信
                _targets[g] = v;
            }
        }

        private void PathEdited(object s, EventArgs e)
        {
            // Trimmed and stored even when empty; RefreshInstalled and GetTarget treat an empty
            // string as unset.
            _targets[_current] = _pathField.PathText.Trim();
        }

        private void BrowseClicked(object s, EventArgs e)
        {
            var dlg = new FolderBrowserDialog();
            dlg.Description = Lang.Fmt("browse_desc", GameInfo.DisplayName(_current));
            string cur = _pathField.PathText;
            // Starts the dialog at the field's current path when it has one.
            if (!string.IsNullOrEmpty(cur)) dlg.SelectedPath = cur;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                _targets[_current] = dlg.SelectedPath;
                _pathField.PathText = dlg.SelectedPath;
                SetStatus(Lang.Fmt("status_dir_manual", GameInfo.DisplayName(_current)), 1);
                Log(Lang.Fmt("log_dir_changed", dlg.SelectedPath), Theme.TextDim);
                // Saves the whole map, including any typed-but-unsaved targets of other games.
                Detector.SaveTargets(_targets);
                RefreshInstalled();
            }
        }

        // --- 打开当前目标目录（目录不存在就先创建）---
        private void OpenClicked(object s, EventArgs e)
        {
            // Uses the visible field text, which may differ from _targets until PathEdited has
            // run.
            string p = _pathField.PathText.Trim();
            if (p == "") { Log(Lang.T("log_open_dir_empty"), Theme.Danger); return; }
            try
            {
                // A missing folder is created before Explorer opens; the quotes keep paths with
                // spaces as one argument.
                if (!Directory.Exists(p)) Directory.CreateDirectory(p);
                System.Diagnostics.Process.Start("explorer.exe", "\"" + p + "\"");
            }
            catch (Exception ex)
            {
                Log(Lang.Fmt("log_open_dir_fail", ex.Message), Theme.Danger);
            }
        }

        // ============================ 自动探测 ============================

        private void DetectClicked(object s, EventArgs e)
        {
            // Ignores clicks while a run is in progress; the button is also disabled until
            // ApplyDetected runs.
            if (_detecting) return;
            _detecting = true;
            _detectBtn.Enabled = false;
            _detectBtn.Text = Lang.T("detect_busy");
            _detectBtn.Invalidate();
            SetStatus(Lang.T("status_detecting"), 2);
            Log(Lang.T("log_detect_start"), Theme.Accent);

            // Detector.Run calls its progress callback on this worker thread, so each message goes
            // through UiLog to reach the UI thread.
            var t = new Thread(delegate()
            {
                // 探测放后台线程，避免界面冻结
                Dictionary<GameKind, string> res = Detector.Run(delegate(string msg, int level)
                {
                    UiLog(msg, level);
                });
                // BeginInvoke throws if the window handle no longer exists; that case is swallowed
                // and the result is dropped.
                try { this.BeginInvoke(new Action(delegate { ApplyDetected(res); })); }
                catch { }
            });
            // A background thread does not keep the process alive after the window closes.
            t.IsBackground = true;
            t.Start();
        }

        // 探测日志回传 UI 线程再写
        private void UiLog(string msg, int level)
        {
            try
            {
                this.BeginInvoke(new Action(delegate
                {
                    // Level 1 is shown in the success colour, level 2 in the warning colour, any
                    // other level dimmed.
                    Color col = (level == 1) ? Theme.Success : (level == 2) ? Theme.Warn : Theme.TextDim;
                    Log(msg, col);
                }));
            }
            catch { }
        }

        private void ApplyDetected(Dictionary<GameKind, string> res)
        {
            // Resets the busy state before anything else so the button is usable again even when
            // nothing was found.
            _detecting = false;
            _detectDone = true;
            _detectBtn.Enabled = true;
            _detectBtn.Text = Lang.T("detect");
            _detectBtn.Invalidate();

            int found = 0;
            foreach (GameKind g in GameInfo.All)
            {
                string p;
                // Games missing from the result keep their previous target.
                if (!res.TryGetValue(g, out p)) continue; // 没找到：保留原有路径，不动它
                _targets[g] = p;
                found++;
            }
            Detector.SaveTargets(res); // --- 持久化，下次启动直接用，不用再点 ---

            if (found == 0)
            {
                SetStatus(Lang.T("status_detect_none"), 3);
                Log(Lang.T("log_detect_none"), Theme.Danger);
            }
            else
            {
                string cp;
                // The field changes only if the current game was among the results.
                if (res.TryGetValue(_current, out cp) && cp != null)
                    _pathField.PathText = cp;
                // Reports found out of total, for example 3 of 7.
                SetStatus(Lang.Fmt("status_detect_done", found, GameInfo.All.Length), 1);
                Log(Lang.Fmt("log_detect_done", found), Theme.Success);
                // 芯片悬停 Tip 同步更新：已探到路径的显示实际路径
                foreach (GameKind g in GameInfo.All)
                {
                    GameChip chip;
                    if (!_chips.TryGetValue(g, out chip)) continue;
                    // Each chip's tooltip shows the detected path, or a not-detected note when
                    // this run did not find it.
                    bool has = res.ContainsKey(g);
                    _tip.SetToolTip(chip, has
                        ? Lang.Fmt("tip_detected", res[g])
                        : Lang.T("tip_not_detected"));
                }
                RefreshInstalled();
            }
        }

        private void PickFilesClicked(object s, EventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Title = Lang.T("pick_file_title");
            // Both language variants list the same extensions in the dialog filter.
            dlg.Filter = Lang.English
                ? "Supported|*.zip;*.tmod;*.pack;*.jar;*.rwmod|All files|*.*"
                : "支持的格式|*.zip;*.tmod;*.pack;*.jar;*.rwmod|所有文件|*.*";
            if (dlg.ShowDialog(this) == DialogResult.OK) HandlePaths(dlg.FileNames);
        }

        private void PickFolderClicked(object s, EventArgs e)
        {
            var dlg = new FolderBrowserDialog();
            dlg.Description = Lang.T("pick_folder_desc");
            if (dlg.ShowDialog(this) == DialogResult.OK) HandlePaths(new string[] { dlg.SelectedPath });
        }

        // ============================ 导入流程 ============================

        private void HandlePaths(string[] paths)
        {
            // A second request while an import runs is dropped without any message.
            if (_busy) return;
            _busy = true;
            _drop.Busy = true;
            _drop.BusyText = Lang.T("drop_busy");
            _drop.Invalidate();
            Cursor = Cursors.WaitCursor;
            try
            {
                var jobs = new List<Job>();
                // CollectJobs may extract archives into temporary folders listed in _extracted;
                // they must stay until Execute has copied from them, which is why they are deleted
                // only in finally.
                foreach (string p in paths) CollectJobs(p, jobs, null);

                // 去重
                var seen = new Dictionary<string, Job>();
                // The key is kind plus source path, so a path reached twice, such as a .tmod
                // dropped together with the folder that holds it, imports once; the later entry
                // replaces the earlier one.
                foreach (Job j in jobs) seen[j.Kind + "|" + j.SourcePath] = j;
                jobs = seen.Values.ToList();

                if (jobs.Count == 0)
                {
                    Log(Lang.T("log_no_recognized"), Theme.Danger);
                    Log(Lang.T("log_supported"), Theme.TextMuted);
                    SetStatus(Lang.T("status_unrecognized"), 3);
                    return;
                }
                Execute(jobs);
            }
            catch (Exception ex)
            {
                Log(Lang.Fmt("log_error", ex.Message), Theme.Danger);
                SetStatus(Lang.T("status_import_error"), 3);
            }
            finally
            {
                // Deletes each extracted folder with its contents and ignores failures; this runs
                // after success, errors and the early return alike.
                foreach (string t in _extracted) try { Directory.Delete(t, true); } catch { }
                _extracted.Clear();
                _busy = false;
                _drop.Busy = false;
                _drop.Invalidate();
                Cursor = Cursors.Default;
            }
        }

        /// <summary>把一个路径（文件或文件夹）解析成 0~N 个 MOD 任务</summary>
        private void CollectJobs(string path, List<Job> jobs, string nameOverride)
        {
            // Files are handled by extension, and folders are tested as mods first and then
            // scanned. Archive contents and entries found by scanning go back through this method,
            // so nested archives are expanded in turn.
            if (File.Exists(path))
            {
                string ext = Path.GetExtension(path).ToLowerInvariant();
                if (ext == ".zip" || ext == ".rwmod")
                {
                    string baseName = Path.GetFileNameWithoutExtension(path);
                    // Each archive gets its own temporary folder; null means both decoding
                    // attempts failed.
                    string tmp = ExtractZip(path);
                    if (tmp == null)
                    {
                        Log(Lang.Fmt("log_extract_fail", Path.GetFileName(path)), Theme.Danger);
                        return;
                    }
                    _extracted.Add(tmp);
                    int before = jobs.Count;
                    // The archive's own file name names the mod, not the random temporary folder
                    // name.
                    Job built = DetectAndBuild(tmp, jobs, baseName);
                    if (built == null)
                    {
                        // 整包无 MOD 元数据：扫描里面的每一个顶层条目
                        foreach (string e in Directory.GetFileSystemEntries(tmp))
                        {
                            string name = Path.GetFileName(e);
                            // Skips macOS metadata entries that some archives contain.
                            if (name.StartsWith("__MACOSX", StringComparison.OrdinalIgnoreCase)) continue;
                            if (name.StartsWith("._")) continue;
                            CollectJobs(e, jobs, null);
                        }
                    }
                    // .rwmod 里什么都没识别出来 → 整个文件当一个 MOD 导入
                    if (built == null && ext == ".rwmod" && jobs.Count == before)
                    {
                        jobs.Add(new Job
                        {
                            Kind = GameKind.RustedWarfare,
                            SourcePath = path,
                            IsDirectory = false,
                            Name = Path.GetFileName(path)
                        });
                        Log(Lang.T("log_rwmod_raw"), Theme.Warn);
                    }
                    return;
                }
                if (ext == ".tmod")
                {
                    AddFileJob(jobs, path, GameKind.Terraria);
                    return;
                }
                if (ext == ".pack")
                {
                    AddFileJob(jobs, path, GameKind.Warhammer3);
                    return;
                }
                if (ext == ".jar")
                {
                    AddFileJob(jobs, path, GameKind.Minecraft);
                    return;
                }
                // Any other file extension is logged as skipped.
                Log(Lang.Fmt("log_skip_format", Path.GetFileName(path)), Theme.Warn);
            }
            else if (Directory.Exists(path))
            {
                // Trailing separators are trimmed so a path like "C:\Mods\" yields "Mods" instead
                // of an empty name.
                string dirName = nameOverride ?? Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
                Job built = DetectAndBuild(path, jobs, dirName);
                if (built != null) return; // 整个文件夹就是一个 MOD

                // 不是单个 MOD → 扫描其中的子文件 / 子文件夹
                bool any = false;
                string[] subDirs = Directory.GetDirectories(path);
                for (int di = 0; di < subDirs.Length; di++)
                {
                    string sub = subDirs[di];
                    string name = Path.GetFileName(sub);
                    if (name.StartsWith("__MACOSX", StringComparison.OrdinalIgnoreCase)) continue;
                    if (name.StartsWith("._")) continue;
                    // Each subfolder is tested as a mod first; if it is not one, it and its
                    // sub-folders down to two more levels are searched for single-file mods.
                    if (DetectAndBuild(sub, jobs, null) != null) any = true;
                    else if (ScanModFiles(sub, jobs, 2)) any = true; // 再下探几层找单文件 MOD
                }
                string[] subFiles = Directory.GetFiles(path);
                for (int fi = 0; fi < subFiles.Length; fi++)
                {
                    string f = subFiles[fi];
                    string ext = Path.GetExtension(f).ToLowerInvariant();
                    // Direct files are matched by extension, including .zip, which ScanModFiles
                    // does not pick up; any is set even if that file later adds no job.
                    if (ext == ".tmod" || ext == ".pack" || ext == ".zip" || ext == ".jar" || ext == ".rwmod")
                    {
                        CollectJobs(f, jobs, null);
                        any = true;
                    }
                }
                // Warns only when no subfolder or file matched at all.
                if (!any) Log(Lang.Fmt("log_skip_no_meta", dirName), Theme.Warn);
            }
        }

        // --- 单文件 MOD（.tmod / .pack / .jar）---
        private void AddFileJob(List<Job> jobs, string path, GameKind kind)
        {
            var job = new Job();
            job.Kind = kind;
            job.SourcePath = path;
            job.IsDirectory = false;
            job.Name = Path.GetFileName(path);
            jobs.Add(job);
        }

        /// <summary>扫描目录里的单文件 MOD（.tmod .pack .jar .rwmod），按深度下探子文件夹</summary>
        private bool ScanModFiles(string dir, List<Job> jobs, int depth)
        {
            bool any = false;
            foreach (string f in Directory.GetFiles(dir))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (ext == ".tmod" || ext == ".pack" || ext == ".jar" || ext == ".rwmod")
                {
                    CollectJobs(f, jobs, null);
                    any = true;
                }
            }
            if (depth > 0)
            {
                foreach (string d in Directory.GetDirectories(dir))
                {
                    string name = Path.GetFileName(d);
                    if (name.StartsWith("__MACOSX", StringComparison.OrdinalIgnoreCase)) continue;
                    if (name.StartsWith("._")) continue;
                    if (ScanModFiles(d, jobs, depth - 1)) any = true;
                }
            }
            return any;
        }

        /// <summary>识别一个文件夹是否为完整 MOD（带元数据）</summary>
        private Job DetectAndBuild(string dir, List<Job> jobs, string nameOverride)
        {
            // An empty or null override falls back to the folder's own name, with trailing
            // separators trimmed.
            string folderName = nameOverride;
            if (folderName == null || folderName == "")
                folderName = Path.GetFileName(dir.TrimEnd(Path.DirectorySeparatorChar));

            GameKind kind = GameKind.Unknown;
            // Marker files are tested in this order and the first match wins, so a folder that has
            // both descriptor.mod and manifest.json counts as GameKind.Stellaris.
            if (File.Exists(Path.Combine(dir, "descriptor.mod"))) kind = GameKind.Stellaris;
            else if (File.Exists(Path.Combine(dir, "manifest.json"))) kind = GameKind.Stardew;
            else if (File.Exists(Path.Combine(dir, "About", "About.xml"))) kind = GameKind.RimWorld;
            else if (File.Exists(Path.Combine(dir, "mod-info.txt"))) kind = GameKind.RustedWarfare;

            // Returns null for an unrecognised folder without adding a job; callers then scan its
            // contents instead.
            if (kind == GameKind.Unknown) return null;

            var job = new Job();
            job.Kind = kind;
            job.SourcePath = dir;
            job.IsDirectory = true;
            job.Name = folderName;
            jobs.Add(job);
            return job;
        }

        private void Execute(List<Job> jobs)
        {
            int ok = 0, fail = 0;
            foreach (Job job in jobs)
            {
                // Switching the game for each job keeps the path field and status on the game
                // being imported; each switch also refreshes the list.
                SelectGame(job.Kind, false);
                try
                {
                    // Jobs of the descriptor.mod kind go to ImportStellaris, folders of the three
                    // folder kinds are copied whole, and everything else is copied as one file.
                    if (job.Kind == GameKind.Stellaris) ImportStellaris(job);
                    else if (job.IsDirectory && (job.Kind == GameKind.Stardew || job.Kind == GameKind.RimWorld || job.Kind == GameKind.RustedWarfare))
                        ImportFolder(job);
                    else ImportSingleFile(job);
                    ok++;
                }
                catch (UnauthorizedAccessException)
                {
                    fail++;
                    Log(Lang.Fmt("log_fail_perm", job.Name), Theme.Danger);
                }
                catch (Exception ex)
                {
                    fail++;
                    Log(Lang.Fmt("log_fail", job.Name, ex.Message), Theme.Danger);
                }
            }
            // Summary of total, succeeded and failed; a single failure turns the summary and
            // status red.
            string summary = Lang.Fmt("summary", jobs.Count, ok, fail);
            Log(summary, (fail > 0) ? Theme.Danger : Theme.Success);
            SetStatus(summary, (fail > 0) ? 3 : 1);
            RefreshInstalled();
        }

        // ============================ 各游戏导入 ============================

        private string GetTarget(GameKind kind)
        {
            // Order: stored target, then Paths.Resolve for this kind (cached, and shown if it is
            // the current game), then the folder is created if it is missing. Null means the
            // caller fails that job.
            string target = null;
            if (_targets.ContainsKey(kind)) target = _targets[kind];
            if (string.IsNullOrEmpty(target))
            {
                // --- 未设置时按默认规则解析 ---
                try { target = Paths.Resolve(kind); } catch { target = null; }
                if (string.IsNullOrEmpty(target))
                {
                    Log(Lang.Fmt("log_target_missing", GameInfo.DisplayName(kind)), Theme.Danger);
                    return null;
                }
                _targets[kind] = target;
                if (kind == _current) _pathField.PathText = target;
            }
            if (!Directory.Exists(target))
            {
                // 目录不存在尝试创建
                try { Directory.CreateDirectory(target); }
                catch { Log(Lang.Fmt("log_dir_create_fail", target), Theme.Danger); return null; }
            }
            return target;
        }

        // --- 群星 Stellaris：复制文件夹 + 生成 .mod 索引文件 ---
        private void ImportStellaris(Job j)
        {
            string target = GetTarget(GameKind.Stellaris);
            if (target == null) throw new Exception(Lang.T("err_target_unavailable"));
            string safeName = Sanitize(j.Name);
            string dest = Path.Combine(target, safeName);
            // The marker file is checked in the source before anything at the destination is
            // deleted.
            if (!File.Exists(Path.Combine(j.SourcePath, "descriptor.mod")))
                throw new Exception(Lang.T("err_no_descriptor"));
            // A mod folder that already is dest is left where it is and only re-indexed.
            bool inPlace = Paths.SamePath(j.SourcePath, dest);
            if (Directory.Exists(dest) && !inPlace)
            {
                // An existing mod folder of the same name is removed first, so files that the new
                // version no longer has do not remain.
                Directory.Delete(dest, true);
                Log(Lang.Fmt("log_overwrite", safeName), Theme.TextMuted);
            }
            if (!inPlace) CopyDirectory(j.SourcePath, dest);
            // Metadata is read from the copied descriptor inside the destination.
            string modFile = WriteModIndex(target, safeName, Path.Combine(dest, "descriptor.mod"));
            // Records keeps imported paths; ScanWarhammer lists .pack files from it, and
            // DeleteClicked removes entries by path.
            Records.Add(GameKind.Stellaris, modFile, safeName);
            Log(Lang.Fmt("log_stellaris_ok", safeName, Path.GetFileName(modFile)), Theme.Success);
        }

        private void ImportFolder(Job j)
        {
            string target = GetTarget(j.Kind);
            if (target == null) throw new Exception(Lang.T("err_target_unavailable"));
            string safeName = Sanitize(j.Name);
            string dest = Path.Combine(target, safeName);
            // An existing folder of the same name is replaced whole, unless it is the source.
            bool inPlace = Paths.SamePath(j.SourcePath, dest);
            if (Directory.Exists(dest) && !inPlace) Directory.Delete(dest, true);
            if (!inPlace) CopyDirectory(j.SourcePath, dest);
            Records.Add(j.Kind, dest, safeName);
            // Each folder kind gets its own note in the success message.
            string note = (j.Kind == GameKind.Stardew) ? Lang.T("note_stardew")
                : (j.Kind == GameKind.RustedWarfare) ? Lang.T("note_rw")
                : Lang.T("note_folder");
            Log(Lang.Fmt("log_folder_ok", GameInfo.DisplayName(j.Kind), safeName, note), Theme.Success);
        }

        private void ImportSingleFile(Job j)
        {
            GameKind kind = j.Kind;
            string target = GetTarget(kind);
            if (target == null) throw new Exception(Lang.T("err_target_unavailable"));
            string fileName = Path.GetFileName(j.SourcePath);
            string dest = Path.Combine(target, fileName);
            // A same-named file already in the target is overwritten. A file dropped from the target
            // itself is not copied onto itself.
            if (!Paths.SamePath(j.SourcePath, dest)) File.Copy(j.SourcePath, dest, true);
            Records.Add(kind, dest, fileName);
            string where = Lang.T("where_mods");
            // Chooses the location hint for the log message by game kind.
            if (kind == GameKind.Warhammer3) where = Lang.T("where_data");
            else if (kind == GameKind.Minecraft) where = Lang.T("where_mc");
            else if (kind == GameKind.RustedWarfare) where = Lang.T("where_rw");
            Log(Lang.Fmt("log_file_ok", GameInfo.DisplayName(kind), fileName, where), Theme.Success);
        }

        /// <summary>
        /// Replaces each character the file system forbids in names with '_' and trims spaces, for
        /// example "My:Mod?" becomes "My_Mod_".
        /// </summary>
        private static string Sanitize(string name)
        {
            string n = name;
            foreach (char c in Path.GetInvalidFileNameChars()) n = n.Replace(c, '_');
            return n.Trim();
        }

        /// <summary>生成群星登记用的 .mod 索引文件（与 MOD 文件夹同级）</summary>
        private string WriteModIndex(string modDir, string folderName, string descriptorPath)
        {
            // Defaults used when the descriptor cannot be read or lacks a key: the folder name,
            // version "1.0.0" and no supported version.
            string name = folderName, ver = "1.0.0", supported = "";
            List<string> tags = new List<string>();
            try
            {
                string txt = File.ReadAllText(descriptorPath);
                // Each key must start a line, so `version` does not match the `supported_version`
                // line. Only the first match is used; for example a line `name="Better UI"` gives
                // Better UI.
                Match m = Regex.Match(txt, "(?m)^[ \\t]*name[ \\t]*=[ \\t]*\"([^\"]*)\"");
                if (m.Success) name = m.Groups[1].Value;
                m = Regex.Match(txt, "(?m)^[ \\t]*version[ \\t]*=[ \\t]*\"([^\"]*)\"");
                if (m.Success) ver = m.Groups[1].Value;
                m = Regex.Match(txt, "(?m)^[ \\t]*supported_version[ \\t]*=[ \\t]*\"([^\"]*)\"");
                if (m.Success) supported = m.Groups[1].Value;
                // The tags block is not tied to a line start; every quoted string between the
                // braces becomes one tag.
                m = Regex.Match(txt, "tags[ \\t]*=[ \\t]*\\{([^}]*)\\}");
                if (m.Success)
                {
                    foreach (Match mt in Regex.Matches(m.Groups[1].Value, "\"([^\"]+)\"")) tags.Add(mt.Groups[1].Value);
                }
            }
            catch { }
            // An index always gets at least one tag.
            if (tags.Count == 0) tags.Add("Gameplay");

            // 与本机游戏版本对应的兼容标记；描述文件没写时用它
            string hostSpec = Paths.StellarisVersionTag();
            // The host tag fills the value only when the descriptor gives none; in that case no
            // warning follows.
            if (string.IsNullOrEmpty(supported)) supported = hostSpec;

            var sb = new System.Text.StringBuilder();
            sb.Append("name=\"").Append(name).Append("\"\r\n");
            // The path is written relative to the game folder as "mod/<folder>"; ScanStellaris
            // removes the "mod" prefix to find the folder again.
            sb.Append("path=\"mod/").Append(folderName).Append("\"\r\n");
            sb.Append("version=\"").Append(ver).Append("\"\r\n");
            sb.Append("tags={\r\n");
            foreach (string t in tags) sb.Append("\t\"").Append(t).Append("\"\r\n");
            sb.Append("}\r\n");
            sb.Append("supported_version=\"").Append(supported).Append("\"\r\n");

            string modFile = Path.Combine(modDir, folderName + ".mod");
            // Written as UTF-8 without a byte-order mark.
            File.WriteAllText(modFile, sb.ToString(), new System.Text.UTF8Encoding(false));
            if (supported != hostSpec)
                Log(Lang.Fmt("log_version_warn", supported, hostSpec.Replace(".*", "")), Theme.Warn);
            return modFile;
        }

        // --- 文件操作 ---
        private static void CopyDirectory(string src, string dst)
        {
            // Recursive copy that overwrites files already present at the destination.
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src))
            {
                string name = Path.GetFileName(f);
                File.Copy(f, Path.Combine(dst, name), true);
            }
            foreach (string d in Directory.GetDirectories(src))
            {
                string name = Path.GetFileName(d);
                CopyDirectory(d, Path.Combine(dst, name));
            }
        }

        private static string ExtractZip(string zipPath)
        {
            // The GUID in "N" format (32 hex digits, no hyphens) gives every extraction its own
            // folder under the system temp path.
            string tmp = Path.Combine(Path.GetTempPath(), "ModImporter_" + Guid.NewGuid().ToString("N"));
            try
            {
                // The first attempt uses the library's default decoding of entry names.
                System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, tmp);
                return tmp;
            }
            catch
            {
                // --- 默认解压失败则回退 GBK ---
                try
                {
                    // Partial output from the failed attempt is removed before the retry.
                    if (Directory.Exists(tmp)) Directory.Delete(tmp, true);
                    Directory.CreateDirectory(tmp);
                    // Retries with code page 936 for entry names; if this also fails, null tells
                    // CollectJobs to log the archive as unreadable.
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, tmp, System.Text.Encoding.GetEncoding(936));
                    return tmp;
                }
                catch { return null; }
            }
        }

        // ============================ 已安装面板 ============================

        private void RefreshClicked(object s, EventArgs e)
        {
            RefreshInstalled();
            Log(Lang.T("log_refreshed"), Theme.TextDim);
        }

        private void ExternalToggled(object s, EventArgs e)
        {
            RefreshInstalled();
        }

        private void ListSelectionChanged(object s, EventArgs e)
        {
            // Only the displayed status changes; the base copy stays untouched so it can be
            // restored.
            int n = _list.Selected.Count;
            if (n > 0)
            {
                _status = Lang.Fmt("status_selected", n);
                _statusKind = 0;
            }
            else
            {
                _status = _baseStatus;
                _statusKind = _baseKind;
            }
            InvalidateFooter();
        }

        /// <summary>扫描当前游戏 MOD 文件夹。</summary>
        private void RefreshInstalled()
        {
            // RefreshInstalled can be reached during construction (through ApplyLanguage) before
            // the list exists.
            if (_list == null) return;
            var items = new List<InstalledMod>();
            string target = "";
            if (_targets.ContainsKey(_current) && _targets[_current] != null) target = _targets[_current];
            string err = "";

            // With no target, the list is emptied, the badge shows that no folder is set, and the
            // toggle is disabled.
            if (string.IsNullOrEmpty(target))
            {
                _list.SetItems(items);
                _rightCard.Badge = Lang.T("badge_no_dir");
                _rightCard.Invalidate();
                if (_toggleExternal != null) _toggleExternal.Enabled = false;
                return;
            }
            // The toggle is enabled only for GameKind.Warhammer3, the one kind whose scan reads
            // it.
            if (!Directory.Exists(target))
            {
                _list.SetItems(items);
                _rightCard.Badge = Lang.T("badge_dir_pending");
                _rightCard.Invalidate();
                if (_toggleExternal != null) _toggleExternal.Enabled = (_current == GameKind.Warhammer3);
                return;
            }

            try
            {
                // A kind with no matching branch leaves the list empty.
                if (_current == GameKind.Stellaris) ScanStellaris(target, items);
                else if (_current == GameKind.Terraria) ScanTerraria(target, items);
                else if (_current == GameKind.Stardew) ScanStardew(target, items);
                else if (_current == GameKind.Warhammer3) ScanWarhammer(target, items);
                else if (_current == GameKind.Minecraft) ScanMinecraft(target, items);
                else if (_current == GameKind.RimWorld) ScanRimWorld(target, items);
                else if (_current == GameKind.RustedWarfare) ScanRustedWarfare(target, items);
            }
            catch (Exception ex)
            {
                // A scan error keeps whatever items were found before it and switches the badge to
                // the read-failure text.
                err = ex.Message;
            }

            // Sorted by name, case-insensitive, using the current culture.
            items.Sort(delegate(InstalledMod a, InstalledMod b)
            {
                return string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
            });
            _list.SetItems(items);
            if (err != "") _rightCard.Badge = Lang.T("badge_read_fail");
            else _rightCard.Badge = Lang.Fmt("badge_count", GameInfo.DisplayName(_current), items.Count);
            _rightCard.Invalidate();
            if (_toggleExternal != null) _toggleExternal.Enabled = (_current == GameKind.Warhammer3);
        }

        private void ScanStellaris(string target, List<InstalledMod> items)
        {
            // Every .mod index in the target becomes one item, named by its name= line or by the
            // file name.
            foreach (string modFile in Directory.GetFiles(target, "*.mod"))
            {
                string txt = "";
                try { txt = File.ReadAllText(modFile); } catch { }
                string name = Path.GetFileNameWithoutExtension(modFile);
                Match mn = Regex.Match(txt, "(?m)^[ \\t]*name[ \\t]*=[ \\t]*\"([^\"]*)\"");
                if (mn.Success) name = mn.Groups[1].Value;
                string folder = null;
                Match mp = Regex.Match(txt, "(?m)^[ \\t]*path[ \\t]*=[ \\t]*\"([^\"]*)\"");
                if (mp.Success)
                {
                    // For example "mod/Foo" becomes "mod\Foo", then "Foo", then target\Foo. A
                    // rooted path in the index is kept as it is, because Path.Combine returns a
                    // rooted second argument unchanged.
                    string pp = mp.Groups[1].Value.Replace('/', '\\');
                    if (pp.StartsWith("mod\\", StringComparison.OrdinalIgnoreCase)) pp = pp.Substring(4);
                    folder = Path.Combine(target, pp);
                }
                bool folderOk = (folder != null && Directory.Exists(folder));
                var item = new InstalledMod();
                item.Kind = GameKind.Stellaris;
                item.Name = name;
                // The size is left unset when the folder is missing.
                if (folderOk) item.Size = DirSize(folder);
                item.Paths.Add(modFile);
                // The folder is added for deletion only when it lies inside the target; an index
                // that points elsewhere removes only the .mod file.
                if (folder != null && IsInsideFolder(target, folder)) item.Paths.Add(folder);
                item.TypeLabel = Lang.T("type_stellaris");
                item.InfoLabel = folderOk ? Path.GetFileName(folder) : Lang.T("info_missing_folder");
                items.Add(item);
            }

            // --- 孤儿文件夹：有 descriptor.mod 但没有对应 .mod 索引 → 游戏里不显示 ---
            foreach (string dir in Directory.GetDirectories(target))
            {
                if (!File.Exists(Path.Combine(dir, "descriptor.mod"))) continue;
                string expect = Path.Combine(target, Path.GetFileName(dir) + ".mod");
                if (File.Exists(expect)) continue;
                var item = new InstalledMod();
                item.Kind = GameKind.Stellaris;
                item.Name = Path.GetFileName(dir);
                item.Size = DirSize(dir);
                item.External = true;
                item.TypeLabel = Lang.T("type_no_index");
                item.InfoLabel = Lang.T("info_not_in_launcher");
                item.Paths.Add(dir);
                items.Add(item);
            }
        }

        // 判断 path 是否位于 baseDir 之内（不含 baseDir 本身）
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                // A separator is added to the base so that "C:\mod" does not match "C:\modX"; the
                // length check excludes the base folder itself.
                string b = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    + Path.DirectorySeparatorChar;
                string p = Path.GetFullPath(path);
                return p.StartsWith(b, StringComparison.OrdinalIgnoreCase) && p.Length > b.Length;
            }
            catch { return false; }
        }

        private void ScanTerraria(string target, List<InstalledMod> items)
        {
            foreach (string tmod in Directory.GetFiles(target, "*.tmod"))
            {
                var item = new InstalledMod();
                item.Kind = GameKind.Terraria;
                item.Name = Path.GetFileNameWithoutExtension(tmod);
                item.Size = new FileInfo(tmod).Length;
                item.TypeLabel = ".tmod";
                item.InfoLabel = Path.GetFileName(tmod);
                item.Paths.Add(tmod);
                items.Add(item);
            }
        }

        private void ScanStardew(string target, List<InstalledMod> items)
        {
            foreach (string dir in Directory.GetDirectories(target))
            {
                string manifest = Path.Combine(dir, "manifest.json");
                if (!File.Exists(manifest)) continue;
                string name = Path.GetFileName(dir);
                try
                {
                    string txt = File.ReadAllText(manifest);
                    // The first "Name" key in the text wins; an empty value keeps the folder name.
                    var m = Regex.Match(txt, "\"Name\"[ \\t]*:[ \\t]*\"([^\"]*)\"");
                    if (m.Success && m.Groups[1].Value.Trim() != "") name = m.Groups[1].Value;
                }
                catch { }
                var item = new InstalledMod();
                item.Kind = GameKind.Stardew;
                item.Name = name;
                item.Size = DirSize(dir);
                item.TypeLabel = Lang.T("type_smapi");
                item.InfoLabel = Path.GetFileName(dir);
                item.Paths.Add(dir);
                items.Add(item);
            }
        }

        private void ScanWarhammer(string target, List<InstalledMod> items)
        {
            // 先列出本工具导入登记过的 .pack；打开开关后再列出目录里的其他 .pack
            var nativeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string[] rec in Records.ForGame(GameKind.Warhammer3))
            {
                if (rec.Length < 3) continue;
                string nativePath = rec[1];
                if (!File.Exists(nativePath)) continue;
                nativeMap[nativePath] = rec[2];
                var item = new InstalledMod();
                item.Kind = GameKind.Warhammer3;
                item.Name = rec[2];
                item.Size = new FileInfo(nativePath).Length;
                item.TypeLabel = ".pack";
                item.InfoLabel = Path.GetFileName(nativePath);
                item.Paths.Add(nativePath);
                items.Add(item);
            }
            if (_toggleExternal != null && _toggleExternal.Checked)
            {
                foreach (string pack in Directory.GetFiles(target, "*.pack"))
                {
                    // Matching is a case-insensitive string comparison, so a file counts as
                    // recorded only if its path is written the same way as in Records.
                    if (nativeMap.ContainsKey(pack)) continue; // 已按登记列出
                    var item = new InstalledMod();
                    item.Kind = GameKind.Warhammer3;
                    item.Name = Path.GetFileNameWithoutExtension(pack);
                    item.Size = new FileInfo(pack).Length;
                    item.External = true;
                    item.TypeLabel = Lang.T("type_other_pack");
                    item.InfoLabel = Lang.T("info_maybe_base");
                    item.Paths.Add(pack);
                    items.Add(item);
                }
            }
        }

        private void ScanMinecraft(string target, List<InstalledMod> items)
        {
            foreach (string jar in Directory.GetFiles(target, "*.jar"))
            {
                var item = new InstalledMod();
                item.Kind = GameKind.Minecraft;
                item.Name = Path.GetFileNameWithoutExtension(jar);
                item.Size = new FileInfo(jar).Length;
                item.TypeLabel = ".jar";
                item.InfoLabel = Path.GetFileName(jar);
                item.Paths.Add(jar);
                items.Add(item);
            }
        }

        private void ScanRimWorld(string target, List<InstalledMod> items)
        {
            // 官方本体与 DLC 不算用户安装的 MOD，不列出。
            string[] officialDlc = { "Core", "Royalty", "Ideology", "Biotech", "Anomaly", "Odyssey", "Ludeon" };
            foreach (string dir in Directory.GetDirectories(target))
            {
                string folderName = Path.GetFileName(dir);
                bool builtIn = false;
                foreach (string dlc in officialDlc)
                {
                    // Folder names are compared without regard to case.
                    if (string.Equals(folderName, dlc, StringComparison.OrdinalIgnoreCase))
                    {
                        builtIn = true;
                        break;
                    }
                }
                if (builtIn) continue;
                if (!File.Exists(Path.Combine(dir, "About", "About.xml"))) continue;
                string name = folderName;
                try
                {
                    string txt = File.ReadAllText(Path.Combine(dir, "About", "About.xml"));
                    // The first <name> element in About.xml is used, trimmed; an empty value keeps
                    // the folder name.
                    var m = Regex.Match(txt, "<name>([^<]+)</name>");
                    if (m.Success && m.Groups[1].Value.Trim() != "") name = m.Groups[1].Value.Trim();
                }
                catch { }
                var item = new InstalledMod();
                item.Kind = GameKind.RimWorld;
                item.Name = name;
                item.Size = DirSize(dir);
                item.TypeLabel = Lang.T("type_rim");
                item.InfoLabel = folderName;
                item.Paths.Add(dir);
                items.Add(item);
            }
        }

        private void ScanRustedWarfare(string target, List<InstalledMod> items)
        {
            foreach (string dir in Directory.GetDirectories(target))
            {
                if (!File.Exists(Path.Combine(dir, "mod-info.txt"))) continue;
                string folder = Path.GetFileName(dir);
                var item = new InstalledMod();
                item.Kind = GameKind.RustedWarfare;
                item.Name = ReadRustedModName(dir, folder);
                item.Size = DirSize(dir);
                item.TypeLabel = Lang.T("type_rw");
                item.InfoLabel = folder;
                item.Paths.Add(dir);
                items.Add(item);
            }
            // Loose .rwmod files in the target are listed as well, named after the file.
            foreach (string f in Directory.GetFiles(target, "*.rwmod"))
            {
                var item = new InstalledMod();
                item.Kind = GameKind.RustedWarfare;
                item.Name = Path.GetFileNameWithoutExtension(f);
                item.Size = new FileInfo(f).Length;
                item.TypeLabel = ".rwmod";
                item.InfoLabel = Path.GetFileName(f);
                item.Paths.Add(f);
                items.Add(item);
            }
        }

        private static string ReadRustedModName(string dir, string fallback)
        {
            // Both file names are tried in order. A read failure moves on to the next name, and
            // the fallback is used if neither gives a name.
            string[] names = new string[] { "mod-info.txt", "mod_info.txt" };
            foreach (string name in names)
            {
                string p = Path.Combine(dir, name);
                if (!File.Exists(p)) continue;
                try
                {
                    string[] lines = File.ReadAllLines(p, System.Text.Encoding.UTF8);
                    for (int i = 0; i < lines.Length && i < 12; i++)
                    {
                        // The first 12 lines are searched for a name, title or "mod name" key
                        // followed by ':' or '='; for example "title: Tank Pack" gives Tank Pack.
                        Match m = Regex.Match(lines[i], @"^\s*(?:name|title|mod\s*name)\s*[:=]\s*(.+)$", RegexOptions.IgnoreCase);
                        if (m.Success)
                        {
                            string v = m.Groups[1].Value.Trim().Trim('"');
                            if (v != "") return v;
                        }
                    }
                    // Otherwise the first non-empty line in the first six that is not a # or //
                    // comment is used as the name.
                    for (int i = 0; i < lines.Length && i < 6; i++)
                    {
                        string v = lines[i].Trim().Trim('"');
                        if (v == "" || v.StartsWith("#") || v.StartsWith("//")) continue;
                        return v;
                    }
                }
                catch { }
            }
            return fallback;
        }

        private void DeleteClicked(object s, EventArgs e)
        {
            List<InstalledMod> sel = _list.Selected;
            if (sel.Count == 0)
            {
                Log(Lang.T("log_select_first"), Theme.Warn);
                SetStatus(Lang.T("status_none_selected"), 2);
                return;
            }
            var names = new System.Text.StringBuilder();
            // At most eight names are listed; beyond that one line gives the total count.
            for (int i = 0; i < sel.Count && i < 8; i++) names.Append("  · ").Append(sel[i].Name).AppendLine();
            if (sel.Count > 8) names.Append(Lang.English ? "  · …total " : "  · …共 ").Append(sel.Count).AppendLine(Lang.English ? "" : " 个");

            string msg = Lang.Fmt("del_msg", sel.Count, names.ToString());
            // Nothing is deleted unless the user answers Yes.
            if (MessageBox.Show(this, msg, Lang.T("del_title"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                != DialogResult.Yes) return;

            // --- 删除改放回收站 ---
            int n = 0, fail = 0;
            foreach (InstalledMod mod in sel)
            {
                try
                {
                    // Every path of the mod goes to the Recycle Bin and is then removed from
                    // Records. A failure stops this mod, but the paths before it have already been
                    // removed.
                    foreach (string p in mod.Paths)
                    {
                        RecyclePath(p);
                        Records.RemoveByPath(p);
                    }
                    n++;
                }
                catch (Exception ex)
                {
                    fail++;
                    Log(Lang.Fmt("log_delete_fail", mod.Name, ex.Message), Theme.Danger);
                }
            }
            // n counts only the mods whose every path was handled without an error.
            Log(Lang.Fmt("log_deleted", n), Theme.Success);
            RefreshInstalled();
            SetStatus(Lang.Fmt("status_delete", n, fail), (fail > 0) ? 3 : 1);
        }

        // --- 把路径送进系统回收站 ---
        private void RecyclePath(string p)
        {
            // Uses the Visual Basic file-system helper so items go to the Recycle Bin; error
            // dialogs are shown only on failure. A path that no longer exists is skipped silently.
            if (Directory.Exists(p))
                FileSystem.DeleteDirectory(p, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            else if (File.Exists(p))
                FileSystem.DeleteFile(p, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }

        private void OpenListedFolder(object s, EventArgs e)
        {
            // Defaults to the field's path; the first path of the first selected item takes its
            // place. A file path is then reduced to its folder, and a missing folder is created.
            string path = _pathField.PathText.Trim();
            List<InstalledMod> sel = _list.Selected;
            if (sel.Count > 0 && sel[0].Paths.Count > 0) path = sel[0].Paths[0];
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                if (File.Exists(path)) path = Path.GetDirectoryName(path);
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                System.Diagnostics.Process.Start("explorer.exe", "\"" + path + "\"");
            }
            catch (Exception ex)
            {
                Log(Lang.Fmt("log_open_fail", ex.Message), Theme.Danger);
            }
        }

        /// <summary>
        /// Recursive total of file lengths. Any error at a level ends counting there and returns
        /// the partial sum.
        /// </summary>
        private static long DirSize(string dir)
        {
            long sum = 0;
            try
            {
                foreach (string f in Directory.GetFiles(dir)) sum += new FileInfo(f).Length;
                foreach (string d in Directory.GetDirectories(dir)) sum += DirSize(d);
            }
            catch { }
            return sum;
        }

        // ============================ 调试 / 自检辅助 ============================

        public string DumpLayout()
        {
            // Reading Handle forces the window to be created so the bounds reported reflect the
            // final layout.
            IntPtr h = Handle; // 确保句柄、最终布局已建立
            PerformLayout();
            var sb = new System.Text.StringBuilder();
            DumpControl(this, 0, sb);
            return sb.ToString();
        }

        private void DumpControl(Control c, int depth, System.Text.StringBuilder sb)
        {
            string pad = new string(' ', depth * 2);
            sb.Append(pad).Append(c.GetType().Name);
            // Only short texts are printed, with line breaks flattened to '/'.
            if (c.Text.Length > 0 && c.Text.Length < 30) sb.Append(" \"").Append(c.Text.Replace("\r\n", "/")).Append("\"");
            sb.Append(" bounds=").Append(c.Bounds).Append(" visible=").Append(c.Visible).AppendLine();
            foreach (Control ch in c.Controls) DumpControl(ch, depth + 1, sb);
        }

        /// <summary>覆盖各游戏目标目录到指定根下（便于自检/测试，不影响真实游戏）</summary>
        public void OverrideTargets(string root)
        {
            // Each game gets a folder named by its display name under root. The change is not
            // saved through Detector.
            foreach (GameKind g in GameInfo.All)
            {
                string p = Path.Combine(root, GameInfo.DisplayName(g));
                Directory.CreateDirectory(p);
                _targets[g] = p;
            }
        }

        /// <summary>自检：以命令行路径触发一次导入（不弹文件选择框）</summary>
        public void ImportFromCommandLine(string[] paths)
        {
            // Runs the import on the calling thread and then prints the whole log to the console.
            HandlePaths(paths);
            Console.WriteLine(_log.Dump());
        }

        /// <summary>自检：切换到某个游戏（会触发已安装面板刷新）</summary>
        public void TestSelect(GameKind kind)
        {
            SelectGame(kind, false);
        }

        /// <summary>自检：打印当前已安装面板的内容</summary>
        public void ListForTest()
        {
            RefreshInstalled();
            Console.WriteLine("== " + _rightCard.Badge + " ==");
            foreach (InstalledMod m in _list.Items)
            {
                Console.WriteLine(m.TypeLabel + " | " + m.Name + " | " + Theme.Size(m.Size) + " | " + m.InfoLabel);
                foreach (string p in m.Paths) Console.WriteLine("     -> " + p);
            }
        }

        /// <summary>自检：造一份演示数据（展示多个 MOD 时的列表效果）</summary>
        public void DemoList()
        {
            var items = new List<InstalledMod>();
            string[] ns = new string[] { Lang.T("demo_n1"), Lang.T("demo_n2"), Lang.T("demo_n3"), Lang.T("demo_n4"), Lang.T("demo_n5") };
            for (int i = 0; i < ns.Length; i++)
            {
                var m = new InstalledMod();
                m.Kind = _current;
                m.Name = ns[i];
                // Demo sizes grow by 7 MiB each: 3, 10, 17, 24 and 31 MiB.
                m.Size = 1048576L * (3 + i * 7);
                m.TypeLabel = GameInfo.DisplayName(_current) + " mod";
                m.InfoLabel = "mod_" + i;
                m.Paths.Add("C:\\demo\\" + i);
                items.Add(m);
            }
            _list.SetItems(items);
            _rightCard.Badge = GameInfo.DisplayName(_current) + " · 5";
            _rightCard.Invalidate();
            // 日志样例
            _log.Clear();
            _log.Add(Lang.T("demo_log1"), Theme.TextDim);
            _log.Add(Lang.T("demo_log2"), Theme.Success);
            _log.Add(Lang.T("demo_log3"), Theme.Success);
            _log.Add(Lang.Fmt("log_version_warn", "3.14.*", "4.5"), Theme.Warn);
            _log.Add(Lang.Fmt("summary", 5, 5, 0), Theme.Success);
        }

        /// <summary>自检：是否已完成自动探测</summary>
        public bool DetectDone { get { return _detectDone; } }

        public void RunDetectForTest()
        {
            // Starts the same background detection as the button; the caller can poll DetectDone.
            DetectClicked(null, EventArgs.Empty);
        }

        public void ShowPromoForTest()
        {
            ShowPromo();
        }

        public string TargetForTest()
        {
            return _pathField.PathText;
        }

        public string LogDumpForTest()
        {
            return _log.Dump();
        }

        public void DeleteForTest(string path)
        {
            RecyclePath(path);
            // Prints whether anything is still at the path after it was sent to the Recycle Bin.
            Console.WriteLine("deleted: " + path + " exists=" + (File.Exists(path) || Directory.Exists(path)));
        }

        public void Log(string msg, Color color)
        {
            _log.Add(msg, color);
            // DoEvents processes pending window messages so each line appears during long
            // synchronous imports; it also lets other input run, which is why HandlePaths checks
            // _busy.
            Application.DoEvents();
        }
    }
}
