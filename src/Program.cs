/*
 * Starts the program in one of two ways: with any command-line argument it runs a console mode,
 * and with none it opens a Windows Forms window. In window mode the uninstaller window is chosen
 * when Install.RunningAsUninstaller() is true, and the setup window otherwise. In console mode the
 * first argument picks the action and the optional second names the folder, which defaults to
 * Install.SelfRoot(). Every message goes through the Out delegate, which writes lines to standard
 * output.
 */
namespace TrYama
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    internal static class Program
    {
        /// <summary>
        /// Assigned only in Cli, so it stays null on the window path; Cli passes it to the Install
        /// actions as their log callback.
        /// </summary>
        private static Action<string> Out;

        [STAThread]
        private static int Main(string[] args)
        {
            // A single argument of any value is enough to skip the window entirely.
            if (args.Length > 0) return Cli(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (Install.RunningAsUninstaller()) Application.Run(new UninstallForm(Install.SelfRoot()));
            else Application.Run(new SetupForm());
            return 0;
        }

        private static int Cli(string[] args)
        {
            string mode = args[0];
            string dir = args.Length > 1 ? args[1] : Install.SelfRoot();
            // The writer uses UTF-8 without a byte-order mark and flushes on each write, so
            // non-ASCII messages arrive intact and at once when output is piped.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
            Out = delegate(string s) { Console.Out.WriteLine(s); };
            try
            {
                // Exit codes: 0 on success, 2 when --check finds the folder unsuitable, 64 for an
                // unknown mode, and 1 when any action throws.
                switch (mode)
                {
                    case "--scan":
                        // Every candidate is printed with its state, or the fallback text when it
                        // is not Ok; the exit code is 0 whatever the results.
                        foreach (string c in Install.Scan())
                        {
                            Detection d = Install.Detect(c);
                            Out(c + " | " + (d.Ok ? d.State.ToString() : "UYGUN DEGIL") + " | " + d.Message);
                        }
                        return 0;
                    case "--check":
                        Detection chk = Install.Detect(dir);
                        Out((chk.Ok ? chk.State.ToString() : "UYGUN DEGIL") + " | " + chk.Message);
                        return chk.Ok ? 0 : 2;
                    case "--rapor":
                        Out(Install.Report(dir));
                        return 0;
                    case "--install":
                        Install.Apply(dir, Out);
                        return 0;
                    case "--disable":
                        Install.Disable(dir, Out);
                        return 0;
                    case "--uninstall":
                    // --silent behaves like --uninstall and uses the same folder argument or
                    // default.
                    case "--silent":
                        Install.Uninstall(dir, Out);
                        return 0;
                    default:
                        Out("Bilinmeyen komut: " + mode);
                        return 64;
                }
            }
            catch (Exception ex) { Out("HATA: " + ex.Message); return 1; }
            finally { Console.Out.Flush(); }
        }
    }
}
