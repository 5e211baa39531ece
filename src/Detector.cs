using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ModImporter
{
    /// <summary>
    /// Auto-detect of each game's mod folder, and the saved target folders (targets.txt beside
    /// lang.txt, one Kind=path line a game).
    /// </summary>
    internal static class Detector
    {
        /// <summary>
        /// Finds each game's mod folder: known places and Steam libraries first, then, while a game
        /// whose mods live in its install folder is still missing, a breadth-first scan of the fixed
        /// drives for about 13 seconds. log(msg, level): 1 success, 2 warning, else dim.
        /// </summary>
        public static Dictionary<GameKind, string> Run(Action<string, int> log)
        {
            var res = new Dictionary<GameKind, string>();
            log(Lang.T("det_reading"), 0);
            List<string> libs = Paths.SteamLibraries();
            if (libs.Count > 0) log(Lang.Fmt("det_libs", string.Join("  |  ", libs.ToArray())), 0);
            else log(Lang.T("det_no_lib"), 2);

            var missing = new Dictionary<string, GameKind>(StringComparer.OrdinalIgnoreCase);
            foreach (GameKind g in GameInfo.All)
            {
                string p = null;
                try { p = Paths.Resolve(g, libs); } catch { }
                if (p != null)
                {
                    res[g] = p;
                    log(Lang.Fmt("det_known", GameInfo.DisplayName(g), p), 1);
                }
                else if (Paths.InstallFolder(g) != null) missing[Paths.InstallFolder(g)] = g;
            }
            if (missing.Count == 0) return res;

            log(Lang.T("det_scanning"), 0);
            Stopwatch sw = Stopwatch.StartNew();
            int visited = 0;
            var queue = new Queue<string>();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try { if (d.DriveType == DriveType.Fixed && d.IsReady) queue.Enqueue(d.RootDirectory.FullName); }
                catch { }
            }
            while (queue.Count > 0 && missing.Count > 0 && sw.Elapsed.TotalSeconds < 13)
            {
                string dir = queue.Dequeue();
                visited++;
                string[] subs;
                try { subs = Directory.GetDirectories(dir); } catch { continue; } // 无权限：跳过
                foreach (string sub in subs)
                {
                    try { if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) != 0) continue; } // 链接：跳过
                    catch { continue; }
                    GameKind g;
                    string name = Path.GetFileName(sub);
                    if (missing.TryGetValue(name, out g))
                    {
                        missing.Remove(name);
                        res[g] = Paths.ModsIn(g, sub);
                        log(Lang.Fmt("det_add", GameInfo.DisplayName(g), res[g]), 1);
                    }
                    else queue.Enqueue(sub);
                }
            }
            log(Lang.Fmt("det_done", visited, sw.Elapsed.TotalSeconds.ToString("0.0")), 0);
            return res;
        }

        /// <summary>The saved folders; a missing or unreadable file, or an unknown game, loads as nothing.</summary>
        public static Dictionary<GameKind, string> LoadTargets()
        {
            var res = new Dictionary<GameKind, string>();
            try
            {
                string file = Lang.PrefFile("targets.txt");
                if (!File.Exists(file)) return res;
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    foreach (GameKind g in GameInfo.All)
                        if (line.Substring(0, eq) == g.ToString()) res[g] = line.Substring(eq + 1);
                }
            }
            catch { }
            return res;
        }

        /// <summary>Writes the given non-empty entries over what is saved; other games keep their lines.</summary>
        public static void SaveTargets(Dictionary<GameKind, string> targets)
        {
            Dictionary<GameKind, string> all = LoadTargets();
            foreach (var kv in targets)
                if (!string.IsNullOrEmpty(kv.Value)) all[kv.Key] = kv.Value;
            var sb = new StringBuilder();
            foreach (GameKind g in GameInfo.All)
                if (all.ContainsKey(g)) sb.Append(g).Append('=').Append(all[g]).Append("\r\n");
            try { File.WriteAllText(Lang.PrefFile("targets.txt"), sb.ToString(), new UTF8Encoding(false)); } catch { }
        }
    }
}
