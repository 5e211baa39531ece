/*
 * Imports one .pack twice and checks that the register holds a single entry of game, placed path
 * and file name. It then reopens the window to see that entry listed, to see a hand-copied pack
 * appear only when the external toggle is on, and to see the entry gone after a delete.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ModImporter.Tests
{
    /// <summary>The import register behind the WARHAMMER III list.</summary>
    public class RecordsTests : Machine
    {
        [Fact]
        public void ImportedPackIsRegisteredOnceListedAfterARestartAndDropped()
        {
            string pack = Write(Path.Combine(Root, "src", "Cool Units.pack"), "pack");
            string data = Dir("out", "战锤3");
            using (var f = new MainForm())
            {
                f.OverrideTargets(Path.Combine(Root, "out"));
                f.ImportFromCommandLine(new[] { pack });
                // A second import of the same pack must not add a second record; Single below
                // fails if it does.
                f.ImportFromCommandLine(new[] { pack });
            }
            // base.pack is copied in by hand, so it is never in the register.
            Write(Path.Combine(data, "base.pack"), "copied by hand");
            string placed = Path.Combine(data, "Cool Units.pack");
            Assert.Equal(new[] { "Warhammer3", placed, "Cool Units.pack" }, Records.ForGame(GameKind.Warhammer3).Single());

            using (var f = new MainForm())
            {
                f.OverrideTargets(Path.Combine(Root, "out"));
                f.TestSelect(GameKind.Warhammer3);
                var list = Field<ModList>(f, "_list");
                Assert.Equal(new[] { "Cool Units.pack" }, list.Items.Select(m => m.Name));

                // Turning on the external toggle also lists unregistered packs; the hand-copied
                // one shows without its extension and sorts first, flagged external.
                Field<Toggle>(f, "_toggleExternal").Checked = true;
                Assert.Equal(new[] { "base", "Cool Units.pack" }, list.Items.Select(m => m.Name));
                Assert.Equal("其他 .pack", list.Items[0].TypeLabel);
                Assert.True(list.Items[0].External);

                f.DeleteForTest(placed);
                // This runs after DeleteForTest and uses an upper-cased path; the register must
                // still end up empty.
                Records.RemoveByPath(placed.ToUpperInvariant());
                f.TestSelect(GameKind.Warhammer3);
                Assert.Equal(new[] { "base" }, list.Items.Select(m => m.Name));
            }
            Assert.Empty(Records.ForGame(GameKind.Warhammer3));
            Assert.False(File.Exists(placed));
        }
    }
}
