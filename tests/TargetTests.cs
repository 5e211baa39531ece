/*
 * Checks Paths.Resolve against a fake home and Steam setup, the Stellaris version tag read from an
 * installed launcher-settings.json and written into a new index, and the saved targets.
 * SaveTargets merges with earlier saves, and LoadTargets ignores lines it cannot use.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ModImporter.Tests
{
    /// <summary>Paths.Resolve, the Stellaris version tag and the saved targets.</summary>
    public class TargetTests : Machine
    {
        [Fact]
        public void ResolveReadsPerUserPlacesAndSteamLibraries()
        {
            Directory.CreateDirectory(Path.Combine(Home, "Paradox Interactive", "Stellaris"));
            Directory.CreateDirectory(Path.Combine(Home, ".config", ".minecraft"));
            string lib = Dir("lib2");
            SetSteam(Dir("Steam"), lib);
            // RimWorld exists only in the second library.
            string rim = Dir("lib2", "steamapps", "common", "RimWorld");

            // Per-user places get their mods subfolder appended, RimWorld gets Mods under its
            // install folder, and Terraria and Warhammer3 resolve to null.
            Assert.Equal(Path.Combine(Home, "Paradox Interactive", "Stellaris", "mod"), Paths.Resolve(GameKind.Stellaris));
            Assert.Equal(Path.Combine(Home, ".config", ".minecraft", "mods"), Paths.Resolve(GameKind.Minecraft));
            Assert.Equal(Path.Combine(rim, "Mods"), Paths.Resolve(GameKind.RimWorld));
            Assert.Null(Paths.Resolve(GameKind.Terraria));
            Assert.Null(Paths.Resolve(GameKind.Warhammer3));

            Write(Path.Combine(rim, "Mods", "Hats", "About", "About.xml"), "<name>Hats</name>");
            using (var f = new MainForm())
            {
                Assert.Equal(Paths.Resolve(GameKind.Stellaris), f.TargetForTest());
                // The Stellaris mod folder does not exist yet, and the badge says so.
                Assert.Equal("目录待创建", Field<Card>(f, "_rightCard").Badge);
                f.TestSelect(GameKind.RimWorld);
                // The Hats mod written above is counted once.
                Assert.Equal("环世界 · 1", Field<Card>(f, "_rightCard").Badge);
            }
        }

        [Fact]
        public void NewStellarisIndexTakesTheInstalledVersionTag()
        {
            // With no Steam install set, the tag falls back to 3.14.*.
            Assert.Equal("3.14.*", Paths.StellarisVersionTag());
            SetSteam(Dir("Steam"));
            Write(Path.Combine(Root, "Steam", "steamapps", "common", "Stellaris", "launcher-settings.json"),
                "{ \"gameId\": \"stellaris\", \"rawVersion\": \"v3.12.4\" }");
            // rawVersion v3.12.4 gives major and minor 3.12 followed by .*.
            Assert.Equal("3.12.*", Paths.StellarisVersionTag());

            string mod = Dir("src", "Big Mod");
            Write(Path.Combine(mod, "descriptor.mod"), "name=\"Big Mod\"\nversion=\"2.0\"\n");
            using (var f = new MainForm())
            {
                f.OverrideTargets(Dir("out"));
                f.ImportFromCommandLine(new[] { mod });
            }
            string index = File.ReadAllText(Path.Combine(Root, "out", "群星", "Big Mod.mod"));
            Assert.Contains("supported_version=\"3.12.*\"", index);
            // The mod's own version line is kept next to the new tag.
            Assert.Contains("version=\"2.0\"", index);
        }

        [Fact]
        public void SavedTargetsSurviveASaveOfOtherGames()
        {
            string st = Dir("stellaris-mods");
            Detector.SaveTargets(new Dictionary<GameKind, string> { { GameKind.Stellaris, st } });
            // Saving other games keeps the Stellaris entry, and the null Terraria entry is not
            // kept, which leaves two entries.
            Detector.SaveTargets(new Dictionary<GameKind, string> { { GameKind.RimWorld, "/rim" }, { GameKind.Terraria, null } });
            // Unknown game names and a line without = are skipped on load.
            File.AppendAllText(Lang.PrefFile("targets.txt"), "Unknown=/x\r\nFoo=/y\r\nno line\r\n");

            var saved = Detector.LoadTargets();
            Assert.Equal(2, saved.Count);
            Assert.Equal(st, saved[GameKind.Stellaris]);
            Assert.Equal("/rim", saved[GameKind.RimWorld]);

            Directory.CreateDirectory(Path.Combine(Home, "Paradox Interactive", "Stellaris"));
            // The saved target takes priority over the Stellaris place that now exists under Home.
            using (var f = new MainForm()) Assert.Equal(st, f.TargetForTest());
        }
    }
}
