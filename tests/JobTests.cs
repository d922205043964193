// The jobs share the registry, the process list and the display, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TrYama.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>A stand-in game folder in a temp dir: the game's exe and the stand-in Bink.</summary>
    public sealed class GameFolder : IDisposable
    {
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        public static readonly byte[] OriginalBink = File.ReadAllBytes(Path.Combine(Stubs, "bink2w64.dll"));

        public readonly string Root;

        public GameFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "tryama-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            File.WriteAllBytes(FilePath("BlackOpsColdWar.exe"), new byte[0]);
            File.WriteAllBytes(FilePath("bink2w64.dll"), OriginalBink);
        }

        public string FilePath(string name) { return Path.Combine(Root, name); }

        /// <summary>The folder's file names, sorted.</summary>
        public string[] Files() { return Directory.GetFiles(Root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray(); }

        public void Dispose() { Directory.Delete(Root, true); }
    }

    public class JobTests
    {
        private const string Uninstaller = "Turkce Yamayi Kaldir.exe";

        /// <summary>Runs the program under mono, as a user does; returns the exit code and output.</summary>
        internal static int Run(out string output, string exe, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["PATH"] = GameFolder.Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        internal static string Run(params string[] args)
        {
            string output;
            Assert.Equal(0, Run(out output, typeof(Install).Assembly.Location, args));
            return output;
        }

        private static void AssertUntouched(GameFolder g)
        {
            Assert.Equal(new[] { "BlackOpsColdWar.exe", "bink2w64.dll" }, g.Files());
            Assert.Equal(GameFolder.OriginalBink, File.ReadAllBytes(g.FilePath("bink2w64.dll")));
        }

        [Fact]
        public void CheckTellsTheStateOrThatTheFolderIsNotSuitable()
        {
            using (var g = new GameFolder())
            {
                string output;
                Assert.StartsWith("NotInstalled", Run("--check", g.Root));
                File.Delete(g.FilePath("BlackOpsColdWar.exe"));
                File.Delete(g.FilePath("bink2w64.dll"));
                Assert.Equal(2, Run(out output, typeof(Install).Assembly.Location, "--check", g.Root));
                Assert.StartsWith("UYGUN DEGIL", output);
            }
        }

        [Fact]
        public void ScanListsTheRegisteredGameFolder()
        {
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\TrYamaTest";
            using (var g = new GameFolder())
            {
                try
                {
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                    {
                        k.SetValue("DisplayName", "Call of Duty: Black Ops Cold War");
                        k.SetValue("InstallLocation", g.Root);
                    }
                    Assert.Contains(g.Root + " | NotInstalled | ", Run("--scan"));
                }
                finally { Registry.CurrentUser.DeleteSubKeyTree(key, false); }
            }
        }

        [Fact]
        public void ReportListsEachFileWithSizeAndHashAndTheState()
        {
            using (var g = new GameFolder())
            {
                string report = Run("--rapor", g.Root);
                Assert.Contains("BlackOpsColdWar.exe: 0 bayt", report);
                Assert.Contains("bink2w64.dll: 1024 bayt, sha256 " + Install.Sha256(GameFolder.OriginalBink), report);
                Assert.Contains("coldwar_tr.dat: yok", report);
                Assert.Contains("durum: NotInstalled", report);
            }
        }

        [Fact]
        public void InstallBacksUpTheBinkAndWritesProxyTableAndUninstaller()
        {
            using (var g = new GameFolder())
            {
                Run("--install", g.Root);
                Assert.Equal(GameFolder.OriginalBink, File.ReadAllBytes(g.FilePath("bink2w64_cw_original.dll")));
                Assert.Equal(Install.Payload(), File.ReadAllBytes(g.FilePath("bink2w64.dll")));
                Assert.Equal(Install.TableData(), File.ReadAllBytes(g.FilePath("coldwar_tr.dat")));
                Assert.True(File.Exists(g.FilePath(Uninstaller)));
                Assert.StartsWith("Installed", Run("--check", g.Root));
            }
        }

        [Fact]
        public void DisablePutsTheOriginalBackAndInstallReEnables()
        {
            using (var g = new GameFolder())
            {
                Run("--install", g.Root);
                Run("--disable", g.Root);
                Assert.Equal(GameFolder.OriginalBink, File.ReadAllBytes(g.FilePath("bink2w64.dll")));
                Assert.False(File.Exists(g.FilePath("coldwar_tr.dat")));
                Assert.Equal(GameFolder.OriginalBink, File.ReadAllBytes(g.FilePath("bink2w64_cw_original.dll")));
                Assert.StartsWith("Disabled", Run("--check", g.Root));
                Run("--install", g.Root);
                Assert.StartsWith("Installed", Run("--check", g.Root));
            }
        }

        [Fact]
        public void UninstallFromInstalledOrDisabledLeavesOnlyTheGame()
        {
            using (var g = new GameFolder())
            {
                // From Installed, by the uninstaller copy, which has cmd.exe remove it after exit.
                Run("--install", g.Root);
                string output;
                Assert.Equal(0, Run(out output, g.FilePath(Uninstaller), "--uninstall"));
                Assert.Contains("Yama kaldırıldı.", output);
                for (int i = 0; i < 50 && File.Exists(g.FilePath(Uninstaller)); i++) System.Threading.Thread.Sleep(100);
                AssertUntouched(g);
                // From Disabled, through the alias.
                Run("--install", g.Root);
                Run("--disable", g.Root);
                Run("--silent", g.Root);
                AssertUntouched(g);
            }
        }

        [Fact]
        public void UnknownCommandExits64()
        {
            string output;
            Assert.Equal(64, Run(out output, typeof(Install).Assembly.Location, "--nope"));
            Assert.StartsWith("Bilinmeyen komut", output);
        }

        /// <summary>Pumps the window's messages until the condition holds, for ten seconds at most.</summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 1000 && !condition(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        private static Button ButtonOf(Form f, string text)
        {
            return f.Controls.OfType<Button>().First(b => b.Text == text);
        }

        [Fact]
        public void SetupWindowInstallsIntoTheTypedFolder()
        {
            using (var g = new GameFolder())
            using (var f = new SetupForm())
            {
                f.Show();
                Button apply = ButtonOf(f, "Yamayı kur");
                f.Controls.OfType<TextBox>().First(t => !t.Multiline).Text = g.Root;
                WaitFor(() => apply.Enabled);
                apply.PerformClick();
                WaitFor(() => apply.Text == "Kurulu" && Install.Detect(g.Root).State == PatchState.Installed);
            }
        }

        [Fact]
        public void SetupWindowKeepsTheButtonsOffWhilePathIsEditedDuringWork()
        {
            using (var g = new GameFolder())
            using (var other = new GameFolder())
            using (var f = new SetupForm())
            {
                f.Show();
                Button apply = ButtonOf(f, "Yamayı kur");
                TextBox path = f.Controls.OfType<TextBox>().First(t => !t.Multiline);
                ThinBar bar = f.Controls.OfType<ThinBar>().Single();
                bool enabledWhileWorking = false;
                foreach (Button b in new[] { apply, ButtonOf(f, "Devre dışı bırak"), ButtonOf(f, "Kaldır") })
                    b.EnabledChanged += (s, a) => enabledWhileWorking |= b.Enabled && bar.Value == 15;
                path.Text = g.Root;
                WaitFor(() => apply.Enabled);
                apply.PerformClick();
                path.Text = other.Root;
                WaitFor(() => Install.Detect(g.Root).State == PatchState.Installed && apply.Enabled && bar.Value == 100);
                Assert.False(enabledWhileWorking);
            }
        }

        [Fact]
        public void UninstallerWindowReEnablesADisabledPatch()
        {
            using (var g = new GameFolder())
            {
                Run("--install", g.Root);
                Run("--disable", g.Root);
                using (var f = new UninstallForm(g.Root))
                {
                    f.Show();
                    Button toggle = ButtonOf(f, "Devre dışı bırak");
                    WaitFor(() => toggle.Enabled && toggle.Text == "Yeniden etkinleştir");
                    toggle.PerformClick();
                    WaitFor(() => Install.Detect(g.Root).State == PatchState.Installed && toggle.Text == "Devre dışı bırak");
                }
            }
        }
    }
}
