/*
 * Opens MainForm with no game folders set and checks its parts, chip switching, the language
 * switch and how it persists, each game's rules for the installed list, the ways the promo overlay
 * closes, and log clearing. Controls are found by walking the control tree with All, and buttons
 * by their visible text, so changing a label changes which button a lookup finds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModImporter.Tests
{
    /// <summary>The main window and the jobs that need no game folder.</summary>
    public class StartTests : Machine
    {
        /// <summary>
        /// Collects depth-first, each control followed by its descendants, so indexes such as [5]
        /// follow the order of the Controls collections.
        /// </summary>
        private static List<T> All<T>(Control c) where T : Control
        {
            var found = new List<T>();
            foreach (Control ch in c.Controls)
            {
                if (ch is T) found.Add((T)ch);
                found.AddRange(All<T>(ch));
            }
            return found;
        }

        /// <summary>
        /// Single throws when no button or more than one button has the text, so each call also
        /// asserts that the text is unique.
        /// </summary>
        private static PillButton Button(Form f, string text) { return All<PillButton>(f).Single(b => b.Text == text); }

        [Fact]
        public void StartShowsEveryPartAndChipsSwitchTheGame()
        {
            using (var f = new MainForm())
            {
                Assert.Equal(new[] { "群星", "战锤3", "泰拉瑞亚", "星露谷", "我的世界", "环世界", "铁锈战争" }, All<GameChip>(f).Select(c => c.Title));
                Assert.Single(All<PathField>(f));
                // These calls are made only for the uniqueness check inside Button.
                foreach (string b in new[] { "浏览", "自动检测", "打开目录", "选择文件", "选择文件夹" }) Button(f, b);
                Assert.Single(All<DropCard>(f));
                Assert.Single(All<ModList>(f));
                // A fresh window starts with exactly two log lines, and the second holds the ready
                // message.
                string[] log = f.LogDumpForTest().Trim().Split('\n');
                Assert.Equal(2, log.Length);
                Assert.Contains(Lang.T("status_ready2"), log[1]);
                // The first chip's game is selected at start, and it has no folder.
                Assert.Equal(Lang.Fmt("status_no_dir", "群星"), Field<string>(f, "_status"));

                // Index 5 is the sixth chip in the order checked above.
                Click(All<GameChip>(f)[5]);
                Assert.Equal(Lang.Fmt("status_no_dir", "环世界"), Field<string>(f, "_status"));
                Assert.True(All<GameChip>(f)[5].Selected);
                Assert.False(All<GameChip>(f)[0].Selected);
                Assert.Equal("未找到目录", Field<Card>(f, "_rightCard").Badge);
            }
        }

        [Fact]
        public void LanguageSwitchChangesTextsAndIsBackOnTheNextStart()
        {
            using (var f = new MainForm())
            {
                // Showing the form and pumping messages creates the controls, so Invalidated fires
                // when they repaint.
                f.Show();
                Application.DoEvents();
                var repainted = new List<Control>();
                foreach (Control c in new Control[] { All<GameChip>(f)[0], Button(f, "清空") })
                    c.Invalidated += delegate(object s, InvalidateEventArgs e) { repainted.Add((Control)s); };
                // Switching the language must repaint both a chip and the clear button.
                Click(Button(f, "EN"));
                Assert.Equal(2, repainted.Distinct().Count());
                Assert.Equal("Stellaris", All<GameChip>(f)[0].Title);
                // Each lookup asserts that the English label exists, including the toggle that now
                // offers Chinese.
                Button(f, "Browse");
                Button(f, "中");
                Assert.Equal("Stellaris: install folder not found — use Browse to set it", Field<string>(f, "_status"));
            }
            // --layout runs in a new process and shows English button text, so the language choice
            // was saved.
            Assert.Contains("PillButton \"Auto-detect\"", RunProgram("--layout"));
        }

        [Fact]
        public void InstalledListsFollowEachGamesRules()
        {
            using (var f = new MainForm())
            {
                // OverrideTargets(Root) makes each game's folder Root joined with the game's chip
                // title, which the paths below follow.
                f.OverrideTargets(Root);
                string st = Path.Combine(Root, "群星");
                Write(Path.Combine(st, "Indexed", "descriptor.mod"), "name=\"x\"");
                Write(Path.Combine(st, "Indexed.mod"), "name=\"Indexed Mod\"\npath=\"mod/Indexed\"\n");
                Write(Path.Combine(st, "Loose", "descriptor.mod"), "name=\"y\"");
                // Gone.mod is an index whose folder does not exist.
                Write(Path.Combine(st, "Gone.mod"), "name=\"Gone\"\npath=\"mod/Gone\"\n");
                string rim = Path.Combine(Root, "环世界");
                Write(Path.Combine(rim, "Core", "About", "About.xml"), "<name>Core</name>");
                Write(Path.Combine(rim, "Core_Fix", "About", "About.xml"), "<name> Fixed Core </name>");
                string rw = Path.Combine(Root, "铁锈战争");
                Write(Path.Combine(rw, "tanks", "mod-info.txt"), "# comment\ntitle=\"Tank Pack\"\n");
                Write(Path.Combine(rw, "plain", "mod-info.txt"), "\n# c\nPlain Units\n");

                f.TestSelect(GameKind.Stellaris);
                var list = Field<ModList>(f, "_list");
                // Rows sort by name: Gone is marked as missing its folder, Indexed Mod covers two
                // paths (its folder and its index), and Loose has a folder but no index, so it is
                // external with the no-index type.
                Assert.Equal(new[] { "Gone", "Indexed Mod", "Loose" }, list.Items.Select(m => m.Name));
                Assert.Equal(Lang.T("info_missing_folder"), list.Items[0].InfoLabel);
                Assert.Equal(2, list.Items[1].Paths.Count);
                Assert.True(list.Items[2].External);
                Assert.Equal(Lang.T("type_no_index"), list.Items[2].TypeLabel);
                Assert.Equal("群星 · 3", Field<Card>(f, "_rightCard").Badge);

                // A shift-click after the list shrinks starts afresh from that row.
                f.Show();
                // With 52-pixel rows, y = 114 falls in the third row, Loose, and sets the anchor
                // there.
                Raise(list, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 20, 2 * 52 + 10, 0));
                f.TestSelect(GameKind.RimWorld);
                // Only Fixed Core is listed, with the spaces around its name trimmed.
                Assert.Equal(new[] { "Fixed Core" }, list.Items.Select(m => m.Name));
                // The list now has one row, so a shift-click on row 0 cannot extend from the old
                // anchor at row 2 and selects just that row.
                WithShift(f, delegate { Raise(list, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 20, 10, 0)); });
                Assert.Equal(new[] { "Fixed Core" }, list.Selected.Select(m => m.Name));

                f.TestSelect(GameKind.RustedWarfare);
                // For plain the name is the first line that is neither blank nor a comment; for
                // tanks the quotes around the title value are dropped; rows sort by name.
                Assert.Equal(new[] { "Plain Units", "Tank Pack" }, list.Items.Select(m => m.Name));
            }
        }

        [Fact]
        public void PromoClosesOnEscItsCloseButtonOrAClickOutsideTheCard()
        {
            using (var f = new MainForm())
            {
                f.Show();
                var promo = Field<PromoOverlay>(f, "_promo");
                f.ShowPromoForTest();
                Assert.True(promo.Visible);
                // Escape reaches the overlay through the form's key handler.
                Raise(f, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Assert.False(promo.Visible);

                f.ShowPromoForTest();
                Click(All<IconButton>(promo).Single());
                Assert.False(promo.Visible);

                f.ShowPromoForTest();
                // The point (2,2) lies outside the card, so the click closes the overlay.
                Raise(promo, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
                Assert.False(promo.Visible);
            }
        }

        [Fact]
        public void ClearEmptiesTheLog()
        {
            using (var f = new MainForm())
            {
                // Clearing leaves the log as an empty string.
                Click(Button(f, "清空"));
                Assert.Equal("", f.LogDumpForTest());
            }
        }
    }
}
