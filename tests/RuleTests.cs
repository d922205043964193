namespace TrYama.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Xunit;

    public class RuleTests
    {
        private static byte[][] Snapshot(GameFolder g)
        {
            return g.Files().Select(n => File.ReadAllBytes(g.FilePath(n))).ToArray();
        }

        /// <summary>Apply throws with the message given, and leaves every file's bytes as they were.</summary>
        private static void AssertApplyRefuses(GameFolder g, string message)
        {
            string[] names = g.Files();
            byte[][] before = Snapshot(g);
            var ex = Assert.Throws<InvalidOperationException>(() => Install.Apply(g.Root, s => { }));
            Assert.StartsWith(message, ex.Message);
            Assert.Equal(names, g.Files());
            Assert.Equal(before, Snapshot(g));
        }

        [Fact]
        public void DetectRefusesAFolderItCannotPatchSafely()
        {
            byte[] foreignBink = (byte[])GameFolder.OriginalBink.Clone();
            int at = Encoding.ASCII.GetString(foreignBink).IndexOf("BinkClose", StringComparison.Ordinal);
            foreignBink[at + 8] = (byte)'X';
            Action<GameFolder>[] cases =
            {
                g => File.Delete(g.FilePath("bink2w64.dll")),
                g => File.WriteAllBytes(g.FilePath("bink2w64_cw_original.dll"), new byte[] { 1, 2, 3 }),
                g => File.WriteAllBytes(g.FilePath("coldwar_tr.dat"), Encoding.ASCII.GetBytes("NOTOURS!")),
                g => File.WriteAllBytes(g.FilePath("bink2w64.dll"), Install.Payload()),
                g => File.WriteAllBytes(g.FilePath("bink2w64.dll"), foreignBink),
            };
            foreach (Action<GameFolder> spoil in cases)
            {
                using (var g = new GameFolder())
                {
                    spoil(g);
                    Detection d = Install.Detect(g.Root);
                    Assert.False(d.Ok);
                    AssertApplyRefuses(g, d.Message);
                }
            }
        }

        [Fact]
        public void ChangedTableOffersAnUpdateThatKeepsTheBackup()
        {
            using (var g = new GameFolder())
            {
                Install.Apply(g.Root, s => { });
                File.WriteAllBytes(g.FilePath("coldwar_tr.dat"), Encoding.ASCII.GetBytes("CWTRDAT1 old"));
                Detection d = Install.Detect(g.Root);
                Assert.Equal(PatchState.Installed, d.State);
                Assert.True(d.NeedsUpdate);
                Install.Apply(g.Root, s => { });
                Assert.Equal(Install.TableData(), File.ReadAllBytes(g.FilePath("coldwar_tr.dat")));
                Assert.Equal(GameFolder.OriginalBink, File.ReadAllBytes(g.FilePath("bink2w64_cw_original.dll")));
                Assert.False(Install.Detect(g.Root).NeedsUpdate);
            }
        }

        [Fact]
        public void RunningGameBlocksApply()
        {
            using (var g = new GameFolder())
            {
                string game = g.FilePath("BlackOpsColdWar");
                File.Copy("/bin/sleep", game);
                using (Process p = Process.Start(new ProcessStartInfo(game, "30") { UseShellExecute = false }))
                {
                    try { AssertApplyRefuses(g, "Oyun açık"); }
                    finally { p.Kill(); }
                }
            }
        }

        [Fact]
        public void DetectFindsTheGameFolderInsideTheFolderGiven()
        {
            string parent = Path.Combine(Path.GetTempPath(), "tryama-" + Guid.NewGuid().ToString("N"));
            string root = Path.Combine(parent, "Call of Duty Black Ops Cold War");
            Directory.CreateDirectory(root);
            try
            {
                File.WriteAllBytes(Path.Combine(root, "BlackOpsColdWar.exe"), new byte[0]);
                File.WriteAllBytes(Path.Combine(root, "bink2w64.dll"), GameFolder.OriginalBink);
                Detection d = Install.Detect(parent);
                Assert.True(d.Ok);
                Assert.Equal(root, d.Root);
            }
            finally { Directory.Delete(parent, true); }
        }
    }
}
