/*
 * Runs the built program with --import over one source of each supported kind, plus an
 * unrecognised file and an archive holding no mod, then checks the summary, the per-game badges,
 * the rewritten Stellaris index, a second import of mods already placed, and --delete. Each step
 * builds on the one before: the second import and the delete use the paths that the first import
 * created under the output root.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace ModImporter.Tests
{
    /// <summary>The built program's --import and --delete switches, end to end.</summary>
    public class CommandLineTests : Machine
    {
        [Fact]
        public void ImportPlacesEveryKindOfModAndDeleteRemovesOne()
        {
            string stellaris = Dir("in", "Star Mod");
            Write(Path.Combine(stellaris, "descriptor.mod"), "name=\"Star Mod\"\nversion=\"1.2\"\ntags={\n\t\"Balance\"\n}\n");
            Write(Path.Combine(Root, "zipme", "Farm", "manifest.json"), "{ \"Name\": \"Farm Helper\" }");
            string zip = Path.Combine(Root, "in", "farm.zip");
            ZipFile.CreateFromDirectory(Path.Combine(Root, "zipme"), zip);
            // Write returns the written file's path, so two GetDirectoryName calls climb from
            // About.xml past About to the Hats folder itself.
            string rim = Path.GetDirectoryName(Path.GetDirectoryName(Write(Path.Combine(Root, "in", "Hats", "About", "About.xml"), "<name>Hats</name>")));
            string rw = Path.GetDirectoryName(Write(Path.Combine(Root, "in", "Tanks", "mod-info.txt"), "title: Tank Pack"));
            string[] files = { "a.tmod", "b.pack", "c.jar", "notes.txt" };
            // notes.txt is the one source no game accepts, so nine sources go in but only eight
            // become jobs.
            foreach (string f in files) Write(Path.Combine(Root, "in", f), f);
            // An archive with no mod inside goes in whole, even after other jobs were found.
            string raw = Path.Combine(Root, "in", "raw.rwmod");
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(Write(Path.Combine(Root, "rawme", "readme.txt"), "hi")), raw);
            string root = Dir("out");

            string output = RunProgram("--import", root, stellaris, zip, rim, rw,
                Path.Combine(Root, "in", "a.tmod"), Path.Combine(Root, "in", "b.pack"), Path.Combine(Root, "in", "c.jar"), Path.Combine(Root, "in", "notes.txt"), raw);

            // Eight jobs spread over seven games; the last badge counts 2 because both the Tanks
            // folder and raw.rwmod end up there.
            Assert.Contains("完成 · 共 8 个，成功 8，失败 0", output);
            Assert.Contains("跳过（不认识的格式）：notes.txt", output);
            foreach (string badge in new[] { "群星 · 1", "战锤3 · 1", "泰拉瑞亚 · 1", "星露谷 · 1", "我的世界 · 1", "环世界 · 1", "铁锈战争 · 2" })
                Assert.Contains("== " + badge + " ==", output);
            Assert.Contains(" | Farm Helper | ", output);
            Assert.Contains(" | Tank Pack | ", output);
            string index = File.ReadAllText(Path.Combine(root, "群星", "Star Mod.mod"));
            // The index is rewritten with CRLF line ends, gets a path line inserted right after
            // name, keeps version and tags, and ends with supported_version; 3.14.* is the tag
            // used when no installed Stellaris is found.
            Assert.Equal("name=\"Star Mod\"\r\npath=\"mod/Star Mod\"\r\nversion=\"1.2\"\r\ntags={\r\n\t\"Balance\"\r\n}\r\nsupported_version=\"3.14.*\"\r\n", index);

            // Mods dropped from where they already are stay whole.
            string[] placed = { Path.Combine(root, "群星", "Star Mod"), Path.Combine(root, "环世界", "Hats"), Path.Combine(root, "我的世界", "c.jar") };
            // Importing the three placed items again succeeds for all three and leaves them where
            // they are, as the next three checks confirm.
            Assert.Contains("完成 · 共 3 个，成功 3，失败 0", RunProgram("--import", root, placed[0], placed[1], placed[2]));
            Assert.True(File.Exists(Path.Combine(placed[0], "descriptor.mod")));
            Assert.True(File.Exists(Path.Combine(placed[1], "About", "About.xml")));
            Assert.Equal("c.jar", File.ReadAllText(placed[2]));

            string jar = Path.Combine(root, "我的世界", "c.jar");
            // --delete prints the path and whether it still exists afterwards.
            Assert.Contains("deleted: " + jar + " exists=False", RunProgram("--delete", jar));
            Assert.False(File.Exists(jar));
        }
    }
}
