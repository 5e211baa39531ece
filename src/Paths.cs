using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ModImporter
{
    /// <summary>
    /// Where each game keeps its mods. Only known places are read (per-user folders and the Steam
    /// libraries); no disk scan, since ResolveAll runs at start-up.
    /// </summary>
    internal static class Paths
    {
        /// <summary>
        /// The game's own mod folder, or null when the game is not present. libs: the Steam
        /// libraries when the caller has read them already; null reads them here.
        /// </summary>
        public static string Resolve(GameKind kind, List<string> libs = null)
        {
            // A game counts as present when the folder that holds its mods folder exists; the
            // mods folder itself may still be missing.
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string home = null, mods = null;
            if (kind == GameKind.Stellaris) { home = Path.Combine(docs, "Paradox Interactive", "Stellaris"); mods = "mod"; }
            else if (kind == GameKind.Terraria) { home = Path.Combine(docs, "My Games", "Terraria", "tModLoader"); mods = "Mods"; }
            else if (kind == GameKind.Minecraft) { home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".minecraft"); mods = "mods"; }
            if (home != null) return Directory.Exists(home) ? Path.Combine(home, mods) : null;

            string install = FindInstall(InstallFolder(kind), libs ?? SteamLibraries());
            return install == null ? null : ModsIn(kind, install);
        }

        /// <summary>Folder name under steamapps\common for the games whose mods live in their install folder.</summary>
        public static string InstallFolder(GameKind kind)
        {
            if (kind == GameKind.Warhammer3) return "Total War WARHAMMER III";
            if (kind == GameKind.Stardew) return "Stardew Valley";
            if (kind == GameKind.RimWorld) return "RimWorld";
            if (kind == GameKind.RustedWarfare) return "Rusted Warfare";
            return null;
        }

        /// <summary>The mods folder inside an install folder.</summary>
        public static string ModsIn(GameKind kind, string install)
        {
            if (kind == GameKind.Warhammer3) return Path.Combine(install, "data");
            if (kind == GameKind.RustedWarfare) return Path.Combine(install, "mods");
            return Path.Combine(install, "Mods");
        }

        /// <summary>steamapps\common\&lt;folder&gt; in the first Steam library that has it.</summary>
        private static string FindInstall(string folder, List<string> libs)
        {
            if (folder == null) return null;
            foreach (string lib in libs)
            {
                string dir = Path.Combine(lib, "steamapps", "common", folder);
                if (Directory.Exists(dir)) return dir;
            }
            return null;
        }

        /// <summary>
        /// The Steam folder from the registry (HKCU\Software\Valve\Steam, SteamPath) and every
        /// library "path" listed in its steamapps\libraryfolders.vdf.
        /// </summary>
        public static List<string> SteamLibraries()
        {
            var libs = new List<string>();
            string steam = null;
            try { steam = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string; }
            catch { }
            if (string.IsNullOrEmpty(steam)) return libs;
            libs.Add(steam);
            try
            {
                string vdf = File.ReadAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"));
                foreach (Match m in Regex.Matches(vdf, "\"path\"\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase))
                {
                    // vdf escapes backslashes: "D:\\SteamLibrary"
                    string lib = m.Groups[1].Value.Replace("\\\\", "\\");
                    if (!libs.Exists(delegate (string x) { return SamePath(x, lib); })) libs.Add(lib);
                }
            }
            catch { }
            return libs;
        }

        internal static bool SamePath(string a, string b)
        {
            char[] seps = { '\\', '/' };
            return string.Equals(a.Replace('\\', '/').TrimEnd(seps), b.Replace('\\', '/').TrimEnd(seps), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The installed game's version as "major.minor.*", from launcher-settings.json in the
        /// Stellaris install folder ("rawVersion": "v3.14.15926" gives "3.14.*").
        /// </summary>
        public static string StellarisVersionTag()
        {
            try
            {
                string install = FindInstall("Stellaris", SteamLibraries());
                if (install != null)
                {
                    string json = File.ReadAllText(Path.Combine(install, "launcher-settings.json"));
                    Match m = Regex.Match(json, "\"rawVersion\"\\s*:\\s*\"v?(\\d+)\\.(\\d+)");
                    if (m.Success) return m.Groups[1].Value + "." + m.Groups[2].Value + ".*";
                }
            }
            catch { }
            // No install or no version found: fall back to the tag the code's comments use.
            return "3.14.*";
        }
    }
}
