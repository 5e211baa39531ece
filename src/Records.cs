using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ModImporter
{
    /// <summary>
    /// 导入登记：what each import placed, kept across runs in records.txt beside lang.txt, one
    /// record a line: kind, path and name separated by tabs. Paths compare ignoring case.
    /// </summary>
    internal static class Records
    {
        /// <summary>Registers a placed path; importing the same path again replaces its record.</summary>
        public static void Add(GameKind kind, string path, string name)
        {
            List<string[]> all = Load();
            Drop(all, path);
            all.Add(new string[] { kind.ToString(), path, name });
            Save(all);
        }

        /// <summary>The records of one game: [0] kind, [1] path, [2] name.</summary>
        public static List<string[]> ForGame(GameKind kind)
        {
            return Load().FindAll(delegate (string[] r) { return r[0] == kind.ToString(); });
        }

        public static void RemoveByPath(string path)
        {
            List<string[]> all = Load();
            if (Drop(all, path) > 0) Save(all);
        }

        private static int Drop(List<string[]> all, string path)
        {
            return all.RemoveAll(delegate (string[] r) { return r.Length > 1 && string.Equals(r[1], path, StringComparison.OrdinalIgnoreCase); });
        }

        private static List<string[]> Load()
        {
            var all = new List<string[]>();
            try
            {
                string file = Lang.PrefFile("records.txt");
                if (!File.Exists(file)) return all;
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                    if (line != "") all.Add(line.Split('\t'));
            }
            catch { }
            return all;
        }

        private static void Save(List<string[]> all)
        {
            var sb = new StringBuilder();
            foreach (string[] r in all) sb.Append(string.Join("\t", r)).Append("\r\n");
            // Like Lang.Save, a failed write is ignored.
            try { File.WriteAllText(Lang.PrefFile("records.txt"), sb.ToString(), new UTF8Encoding(false)); } catch { }
        }
    }
}
