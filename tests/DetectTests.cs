/*
 * Exercises Detector.Run in two ways. The first goes through MainForm on a fake home and Steam
 * setup where five of the seven games can be found without a scan. Detection finishes after
 * RunDetectForTest returns, so the test pumps messages until DetectDone is set. The second calls
 * Detector.Run directly on a machine with nothing set up and checks the order of its log lines and
 * levels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ModImporter.Tests
{
    /// <summary>Auto-detect: Detector.Run, as the Auto-detect button starts it.</summary>
    public class DetectTests : Machine
    {
        [Fact]
        public void FindsKnownPlacesAndSteamLibrariesWithoutAScan()
        {
            Directory.CreateDirectory(Path.Combine(Home, "Paradox Interactive", "Stellaris"));
            string lib = Dir("lib2");
            SetSteam(Dir("Steam"), lib);
            // Three games sit in the second library and Rusted Warfare in the Steam folder itself;
            // together with Stellaris under Home that makes five, while Terraria and Minecraft
            // stay absent.
            foreach (string game in new[] { "Total War WARHAMMER III", "Stardew Valley", "RimWorld" }) Dir("lib2", "steamapps", "common", game);
            Dir("Steam", "steamapps", "common", "Rusted Warfare");

            using (var f = new MainForm())
            {
                // Reading Handle forces the window handle to exist before detection starts.
                IntPtr handle = f.Handle;
                f.RunDetectForTest();
                // The button shows its in-progress text as soon as detection starts.
                Assert.Equal("检测中…", Field<PillButton>(f, "_detectBtn").Text);
                // The button's scan glyph has all four reticle corners closed.
                using (var bmp = new Bitmap(100, 100))
                {
                    using (Graphics g = Graphics.FromImage(bmp)) Ico.Draw(g, Glyph.Scan, new RectangleF(0, 0, 100, 100), Color.White, 2f);
                    // Two points near the bottom-right corner check both of its arms; every point
                    // must have a drawn pixel with alpha above zero.
                    foreach (Point p in new[] { new Point(14, 14), new Point(80, 14), new Point(14, 80), new Point(80, 86), new Point(86, 80) })
                        Assert.True(bmp.GetPixel(p.X, p.Y).A > 0, p.ToString());
                }
                // A 30-second deadline keeps the loop from hanging, and DoEvents lets the form
                // process queued messages while detection finishes.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!f.DetectDone && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }

                Assert.Equal("自动检测完成：找到 5 / 7 个游戏目录", Field<string>(f, "_status"));
                Assert.Equal(Path.Combine(Home, "Paradox Interactive", "Stellaris", "mod"), f.TargetForTest());
                string log = f.LogDumpForTest();
                Assert.Contains(Lang.Fmt("det_libs", Path.Combine(Root, "Steam") + "  |  " + lib), log);
                Assert.Contains(Lang.Fmt("det_known", "环世界", Path.Combine(lib, "steamapps", "common", "RimWorld", "Mods")), log);
                // No scan line appears, because the known places and the libraries were enough.
                Assert.DoesNotContain(Lang.T("det_scanning"), log);
            }
            // All five found folders were saved as targets.
            Assert.Equal(5, Detector.LoadTargets().Count);
        }

        [Fact]
        public void NothingFoundLogsNoLibraryAndEndsAfterTheScan()
        {
            var lines = new List<string>();
            Dictionary<GameKind, string> res = Detector.Run(delegate (string msg, int level) { lines.Add(level + " " + msg); });
            Assert.Equal("2 " + Lang.T("det_no_lib"), lines[1]);
            Assert.Equal("0 " + Lang.T("det_scanning"), lines[2]);
            // Only the first five characters of det_done are compared, because the rest of that
            // line is formatted with counts.
            Assert.StartsWith("0 " + Lang.T("det_done").Substring(0, 5), lines[lines.Count - 1]);
            // Nothing is found on a machine without the games; an install folder elsewhere on this
            // disk can only come from the scan, with its det_add line.
            Assert.Equal(lines.Count - 4, res.Count);
            Assert.All(res.Keys, delegate (GameKind g) { Assert.NotNull(Paths.InstallFolder(g)); });
        }
    }
}
