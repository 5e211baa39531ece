using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModImporter.Tests
{
    /// <summary>
    /// A made-up machine inside the temporary HOME that the README's test command sets (Documents,
    /// ApplicationData and Mono's registry all live under HOME). Every test starts and ends clean.
    /// </summary>
    public abstract class Machine : IDisposable
    {
        protected static readonly string Home = Environment.GetEnvironmentVariable("HOME") ?? "";
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "mi-" + Guid.NewGuid().ToString("N"));

        protected Machine()
        {
            if (!Home.StartsWith(Path.GetTempPath()))
                throw new InvalidOperationException("Run the tests with HOME in a temporary folder, as README's test command does.");
            Reset();
            Directory.CreateDirectory(Root);
        }

        public void Dispose()
        {
            Reset();
            Directory.Delete(Root, true);
        }

        private static void Reset()
        {
            Lang.English = false;
            foreach (string f in new[] { "lang.txt", "targets.txt", "records.txt" }) File.Delete(Lang.PrefFile(f));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve", false);
            foreach (string d in new[] { "Paradox Interactive", "My Games", Path.Combine(".config", ".minecraft") })
                if (Directory.Exists(Path.Combine(Home, d))) Directory.Delete(Path.Combine(Home, d), true);
        }

        /// <summary>Creates a folder under Root (or an absolute path) and returns it.</summary>
        protected string Dir(params string[] parts)
        {
            string p = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(p);
            return p;
        }

        protected static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Registry SteamPath plus a libraryfolders.vdf naming the other libraries.</summary>
        protected static void SetSteam(string steam, params string[] libs)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", steam);
            string vdf = "\"libraryfolders\"\n{\n";
            for (int i = 0; i < libs.Length; i++) vdf += "\t\"" + i + "\"\n\t{\n\t\t\"path\"\t\t\"" + libs[i] + "\"\n\t}\n";
            Write(Path.Combine(steam, "steamapps", "libraryfolders.vdf"), vdf + "}\n");
        }

        protected static void Click(Control c) { Raise(c, "OnClick", EventArgs.Empty); }

        /// <summary>Calls a control's protected On… handler, as a user's input would.</summary>
        protected static void Raise(Control c, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        /// <summary>Runs act while Shift is held down on the display, as a user's shift-click would.</summary>
        protected static void WithShift(Form f, Action act)
        {
            f.Activate();
            Process.Start("xdotool", "keydown shift").WaitForExit();
            try
            {
                DateTime end = DateTime.Now.AddSeconds(5);
                while (Control.ModifierKeys != Keys.Shift && DateTime.Now < end) Application.DoEvents();
                Assert.Equal(Keys.Shift, Control.ModifierKeys);
                act();
            }
            finally { Process.Start("xdotool", "keyup shift").WaitForExit(); }
        }

        protected static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Runs the built program under Mono with the given switches; returns what it printed.</summary>
        protected static string RunProgram(params string[] args)
        {
            var si = new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            using (Process p = Process.Start(si))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
