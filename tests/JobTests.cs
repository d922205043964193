namespace TrYama.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    /// <summary>A stand-in game folder in a temp dir: the game's exe and the stand-in Bink.</summary>
    public sealed class GameFolder : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "tryama-" + Guid.NewGuid().ToString("N"));

        public GameFolder()
        {
            Directory.CreateDirectory(Root);
            File.WriteAllBytes(Path.Combine(Root, "BlackOpsColdWar.exe"), new byte[0]);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bink2w64.dll"), Path.Combine(Root, "bink2w64.dll"));
        }

        public string FilePath(string name) { return Path.Combine(Root, name); }

        public void Dispose() { Directory.Delete(Root, true); }
    }

    public class JobTests
    {
        /// <summary>Runs the built program under mono, as a user does; returns exit code and output.</summary>
        internal static int Run(out string output, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + typeof(Install).Assembly.Location + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void CheckTellsTheStateOrThatTheFolderIsNotSuitable()
        {
            using (var g = new GameFolder())
            {
                string output;
                Assert.Equal(0, Run(out output, "--check", g.Root));
                Assert.StartsWith("NotInstalled", output);
                File.Delete(g.FilePath("BlackOpsColdWar.exe"));
                File.Delete(g.FilePath("bink2w64.dll"));
                Assert.Equal(2, Run(out output, "--check", g.Root));
                Assert.StartsWith("UYGUN DEGIL", output);
            }
        }
    }
}
