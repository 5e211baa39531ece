using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ModImporter
{
    /// <summary>
    /// Saved target folders (targets.txt beside lang.txt, one Kind=path line a game).
    /// </summary>
    internal static class Detector
    {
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
