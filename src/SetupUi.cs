/*
 * Two windows that share one skin and hand every file operation to Install on thread-pool threads,
 * marshalling results back with BeginInvoke. SetupForm scans for candidate folders once it is
 * shown, and writing a folder into the path box triggers Check. Check runs Install.Detect and then
 * SetButtons, which maps the detection to button text and enabled states. Run performs apply,
 * disable or remove, streams log lines through Log and ends with a fresh Check. UninstallForm
 * works on one fixed folder, refreshes through Reload after each action and closes after a
 * successful removal.
 */
namespace TrYama
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The setup window. It finds the game folder, checks it, and runs apply, disable or remove on
    /// a worker thread.
    /// </summary>
    internal sealed class SetupForm : Form
    {
        /// <summary>
        /// The box text is the only source of the folder for both Check and Run.
        /// </summary>
        private readonly TextBox _path = new TextBox();
        private readonly Label _status;
        private readonly Dot _dot = new Dot();
        private readonly ThinBar _bar = new ThinBar();
        private readonly TextBox _log = new TextBox();
        private readonly Button _apply, _disable, _remove, _browse;
        /// <summary>
        /// The detection last applied by SetButtons; it is null while a check is pending, and Run
        /// does nothing unless it is non-null and Ok.
        /// </summary>
        private Detection _det;
        /// <summary>
        /// Raised by one for each check; a finishing check compares the id it captured with this
        /// value on the UI thread.
        /// </summary>
        private int _checkId;

        public SetupForm()
        {
            Text = "Cold War Türkçe Yama";
            ClientSize = new System.Drawing.Size(940, 520);
            Theme.Frame(this);

            // The poster keeps a 107:147 ratio at full height: 520 × 107 / 147 ≈ 378.5, which
            // rounds to 379.
            int split = (int)Math.Round(520 * 107.0 / 147.0);   // poster column width

            var poster = new PosterPanel();
            poster.SetBounds(0, 0, split, 520);
            Theme.EnableDrag(poster, this);
            Controls.Add(poster);

            Controls.Add(Theme.CloseBox(this, 900, 10));

            Controls.Add(Theme.Text(Install.GameName.ToUpperInvariant(), Theme.Small, Theme.Muted, 425, 46, 480, 18));
            Controls.Add(Theme.Text("Türkçe Yama", Theme.H1, Theme.Paper, 425, 64, 480, 32));

            Controls.Add(Theme.Text("Oyun klasörü", Theme.Small, Theme.Muted, 425, 112, 300, 16));
            Controls.Add(Theme.Field(_path, 425, 132, 372, 32));
            _browse = Theme.MakeButton("Gözat", false);
            _browse.SetBounds(807, 132, 98, 32);
            _browse.Click += (s, a) => Browse();
            Controls.Add(_browse);

            _dot.SetBounds(425, 180, 10, 10);
            Controls.Add(_dot);
            _status = Theme.Text("Oyun aranıyor...", Theme.Body, Theme.Muted, 443, 172, 462, 40);
            Controls.Add(_status);

            Controls.Add(Theme.Note(
                "Oyunu her zamanki gibi İngilizce başlatın; menüler ve altyazılar Türkçe görünür.\n" +
                "Oyun kodu ve paketleri değişmez; bink2w64.dll değişir, yanına çeviri tablosu konur.\n" +
                "Battle.net'te Tara ve Onar yamayı kapatır; ardından kurulumu yeniden çalıştırın.\n" +
                "Kaldırmak için oyun klasöründeki \"" + Install.UninstallerName + "\" dosyasını açın.", 425, 224, 480, 80));

            _bar.SetBounds(425, 314, 480, 4);
            Controls.Add(_bar);

            _log.Multiline = true; _log.ReadOnly = true; _log.Font = Theme.Log;
            _log.ScrollBars = ScrollBars.None;
            Controls.Add(Theme.Field(_log, 425, 330, 480, 110));

            _apply = Theme.MakeButton("Yamayı kur", true);
            _apply.SetBounds(425, 458, 156, 40);
            _apply.Click += (s, a) => Run("apply");
            _disable = Theme.MakeButton("Devre dışı bırak", false);
            _disable.SetBounds(587, 458, 156, 40);
            _disable.Click += (s, a) => Run("disable");
            _remove = Theme.MakeButton("Kaldır", false);
            _remove.SetBounds(749, 458, 156, 40);
            _remove.Click += (s, a) => Run("remove");
            Controls.Add(_apply); Controls.Add(_disable); Controls.Add(_remove);
            // A null detection disables all three actions and gives the apply button its default
            // text.
            SetButtons(null);

            // Each keystroke in the path box starts a new check. The _checkId guard keeps only the
            // latest one. While Run works the box is read-only and no check starts, so the buttons
            // stay off; the check after Run reads the box.
            _path.TextChanged += (s, a) => { if (!_path.ReadOnly) Check(); };
            // The scan result is written into the path box, and that edit starts the first Check.
            Shown += (s, a) => ScanStores();
        }

        private void Log(string s)
        {
            // Install calls this from a worker thread, so the append is posted to the UI thread;
            // the worker does not wait for it.
            if (InvokeRequired) { BeginInvoke(new Action(() => Log(s))); return; }
            _log.AppendText(s + Environment.NewLine);
        }

        private void SetStatus(System.Drawing.Color c, string text)
        {
            _dot.Set(c);
            _status.Text = text;
        }

        /// <summary>
        /// Mapping: not Ok gives all buttons off; NotInstalled enables only apply; Disabled enables
        /// apply (as re-enable) and remove; Installed enables disable and remove, with apply on
        /// only when NeedsUpdate. Any other state keeps the default apply text.
        /// </summary>
        private void SetButtons(Detection d)
        {
            _det = d;
            bool ok = d != null && d.Ok;
            _apply.Text = !ok ? "Yamayı kur"
                : d.State == PatchState.Disabled ? "Yeniden etkinleştir"
                : d.State == PatchState.Installed ? (d.NeedsUpdate ? "Yamayı güncelle" : "Kurulu")
                : "Yamayı kur";
            _apply.Enabled = ok && (d.State != PatchState.Installed || d.NeedsUpdate);
            _disable.Enabled = ok && d.State == PatchState.Installed;
            _remove.Enabled = ok && d.State != PatchState.NotInstalled;
            // Repaints the apply button so the new text shows.
            _apply.Invalidate();
        }

        private void ScanStores()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                string pick = null;
                // The first candidate is kept as a fallback and replaced by the first one whose
                // Detect is Ok. For example, A (not Ok) then B (Ok) picks B, and A alone picks A.
                // Errors from Scan or Detect are swallowed, leaving whatever was picked so far.
                try { foreach (string c in Install.Scan()) { if (pick == null) pick = c; if (Install.Detect(c).Ok) { pick = c; break; } } } catch { }
                BeginInvoke(new Action(() =>
                {
                    if (pick != null) _path.Text = pick;
                    else SetStatus(Theme.Warn, "Oyun otomatik bulunamadı. Gözat ile içinde BlackOpsColdWar.exe olan klasörü seçin.");
                }));
            });
        }

        private void Browse()
        {
            using (var dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Call of Duty Black Ops Cold War klasörünü seçin (içinde BlackOpsColdWar.exe olan)";
                // The dialog starts at the current path only when that folder exists.
                if (FolderExists(_path.Text)) dlg.SelectedPath = _path.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK) _path.Text = dlg.SelectedPath;
            }
        }

        /// <summary>Null, empty and any exception all count as missing.</summary>
        private static bool FolderExists(string p) { try { return !string.IsNullOrEmpty(p) && Directory.Exists(p); } catch { return false; } }

        private void Check(string error = null)
        {
            // The id and the folder are captured on the UI thread, so later edits cannot change
            // what this check examines.
            int id = Interlocked.Increment(ref _checkId);
            string dir = _path.Text;
            // Buttons stay off until this check lands, so Run cannot act on a detection that
            // belongs to an earlier folder.
            SetButtons(null);
            SetStatus(Theme.Muted, "Oyun dosyaları doğrulanıyor...");

            ThreadPool.QueueUserWorkItem(delegate
            {
                Detection d;
                // An exception becomes a Detection carrying only its message, so the UI thread
                // still receives something to show.
                try { d = Install.Detect(dir); }
                catch (Exception ex) { d = new Detection { Message = ex.Message }; }
                BeginInvoke(new Action(() =>
                {
                    // Stale results are dropped. Typing two characters starts checks 1 and 2, and
                    // if check 1 finishes last it sees _checkId == 2 and returns.
                    if (id != _checkId) return;
                    SetButtons(d);
                    // Colour: when Ok, Disabled gives Warn and every other state gives Ok,
                    // including NotInstalled and Installed with NeedsUpdate; when not Ok, Accent.
                    SetStatus(
                        d.Ok
                            ? (d.State == PatchState.Installed && !d.NeedsUpdate ? Theme.Ok
                               : d.State == PatchState.Disabled ? Theme.Warn : Theme.Ok)
                            : Theme.Accent,
                        d.Message);
                    // An error passed in from Run overrides the status text and colour, while the
                    // buttons still follow the fresh detection.
                    if (error != null) SetStatus(Theme.Accent, error);
                }));
            });
        }

        private void Run(string action)
        {
            if (_det == null || !_det.Ok) return;
            // Disable and remove ask for confirmation first; apply starts without asking.
            if (action == "disable" && MessageBox.Show(this, "Yama devre dışı bırakılsın mı? Oyun İngilizce açılır; kaldırıcıdan tek tıkla geri açabilirsiniz.", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            if (action == "remove" && MessageBox.Show(this, "Türkçe yama tamamen kaldırılsın mı?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            // The folder is read before the box is locked, so the action uses exactly the path
            // that was checked.
            string dir = _path.Text;
            // Check re-enables the three action buttons afterwards. Browse and the path box are not
            // handled by SetButtons, so they are released by hand.
            _apply.Enabled = _disable.Enabled = _remove.Enabled = _browse.Enabled = false;
            _path.ReadOnly = true;
            // There is no intermediate progress: 15 while working, then 100 on success or 0 on
            // failure.
            _bar.Value = 15;
            SetStatus(Theme.Muted, "Çalışıyor...");

            ThreadPool.QueueUserWorkItem(delegate
            {
                string error = null;
                try
                {
                    // Any action other than "apply" or "disable" goes to Uninstall.
                    if (action == "apply") Install.Apply(dir, Log);
                    else if (action == "disable") Install.Disable(dir, Log);
                    else Install.Uninstall(dir, Log);
                }
                catch (Exception ex) { error = ex.Message; }
                // The box is unlocked before Check runs, so keystrokes start checks again; Check
                // itself is called directly and does not depend on the ReadOnly guard.
                BeginInvoke(new Action(() =>
                {
                    _browse.Enabled = true;
                    _path.ReadOnly = false;
                    _bar.Value = error == null ? 100 : 0;
                    if (error != null) Log("HATA: " + error);
                    Check(error);
                }));
            });
        }
    }

    /// <summary>The uninstaller window, same skin.</summary>
    internal sealed class UninstallForm : Form
    {
        /// <summary>
        /// The folder handed in by the caller; there is no path box, so every action and reload
        /// uses it.
        /// </summary>
        private readonly string _root;
        private readonly Dot _dot = new Dot();
        private readonly Label _status;
        private readonly TextBox _log = new TextBox();
        private readonly Button _remove, _toggle;
        /// <summary>
        /// The latest result from Reload; Run acts only when it is Ok.
        /// </summary>
        private Detection _det;

        public UninstallForm(string root)
        {
            _root = root;
            Text = "Cold War Türkçe Yama";
            ClientSize = new System.Drawing.Size(700, 360);
            Theme.Frame(this);

            int split = (int)Math.Round(360 * 107.0 / 147.0);   // uninstaller: narrower left column

            var poster = new PosterPanel();
            poster.SetBounds(0, 0, split, 360);
            Theme.EnableDrag(poster, this);
            Controls.Add(poster);

            Controls.Add(Theme.CloseBox(this, 658, 10));

            Controls.Add(Theme.Text(Install.GameName.ToUpperInvariant(), Theme.Small, Theme.Muted, 305, 40, 355, 18));
            Controls.Add(Theme.Text("Türkçe yamayı kaldır", Theme.H1, Theme.Paper, 305, 58, 355, 30));

            _dot.SetBounds(305, 104, 10, 10);
            Controls.Add(_dot);
            _status = Theme.Text("Durum okunuyor...", Theme.Body, Theme.Muted, 323, 96, 337, 34);
            Controls.Add(_status);

            _log.Multiline = true; _log.ReadOnly = true; _log.Font = Theme.Log;
            Controls.Add(Theme.Field(_log, 305, 138, 355, 128));

            _remove = Theme.MakeButton("Yamayı kaldır", true);
            _remove.SetBounds(305, 286, 180, 40);
            _remove.Click += (s, a) => Run(true);
            _toggle = Theme.MakeButton("Devre dışı bırak", false);
            _toggle.SetBounds(493, 286, 167, 40);
            _toggle.Click += (s, a) => Run(false);
            Controls.Add(_remove); Controls.Add(_toggle);
            // Both buttons stay off until the first Reload reports a state.
            _remove.Enabled = _toggle.Enabled = false;

            Shown += (s, a) => Reload(null);
        }

        private void Log(string s)
        {
            if (InvokeRequired) { BeginInvoke(new Action(() => Log(s))); return; }
            _log.AppendText(s + Environment.NewLine);
        }

        /// <summary>
        /// Unlike SetupForm there is no request counter here; each finished detection is applied as
        /// it arrives.
        /// </summary>
        private void Reload(string error)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                Detection d;
                try { d = Install.Detect(_root); } catch (Exception ex) { d = new Detection { Message = ex.Message }; }
                BeginInvoke(new Action(() =>
                {
                    _det = d;
                    // Actions are offered only when the folder is Ok and holds either an installed
                    // or a disabled patch.
                    bool has = d.Ok && d.State != PatchState.NotInstalled;
                    _remove.Enabled = has; _toggle.Enabled = has;
                    _toggle.Text = d.Ok && d.State == PatchState.Disabled ? "Yeniden etkinleştir" : "Devre dışı bırak";
                    _toggle.Invalidate();
                    // Accent for an error or an unusable folder, Ok when Installed, and Warn for
                    // the remaining states, Disabled or NotInstalled.
                    _dot.Set(error != null || !d.Ok ? Theme.Accent
                        : d.State == PatchState.Installed ? Theme.Ok : Theme.Warn);
                    // An error message wins; otherwise NotInstalled shows the removal text, and
                    // any other state shows the detection message.
                    _status.Text = error ?? (d.Ok && d.State == PatchState.NotInstalled ? "Yama kaldırıldı." : d.Message);
                }));
            });
        }

        private void Run(bool remove)
        {
            if (_det == null || !_det.Ok) return;
            // The toggle re-enables through Apply when the patch is Disabled, and disables
            // otherwise; re-enabling asks no question because q is null.
            bool enable = !remove && _det.State == PatchState.Disabled;
            string q = remove ? "Türkçe yama tamamen kaldırılsın mı?"
                     : enable ? null : "Yama devre dışı bırakılsın mı? Oyun İngilizce açılır; buradan tek tıkla geri açabilirsiniz.";
            if (q != null && MessageBox.Show(this, q, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // Buttons stay off until Reload sets them again from the new state.
            _remove.Enabled = _toggle.Enabled = false;

            ThreadPool.QueueUserWorkItem(delegate
            {
                string error = null;
                try
                {
                    if (remove) Install.Uninstall(_root, Log);
                    else if (enable) Install.Apply(_root, Log);
                    else Install.Disable(_root, Log);
                }
                catch (Exception ex) { error = ex.Message; }
                // Log posts itself to the UI thread, so it can be called here on the worker.
                if (error != null) Log("HATA: " + error);
                // A successful removal shows a final message and closes the window without
                // reloading; a failed removal falls through to Reload with the error.
                if (remove && error == null)
                {
                    BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(this, "Türkçe yama kaldırıldı. Oyun dosyaları özgün hâlinde.", Text);
                        Close();
                    }));
                    return;
                }
                // This call runs on the worker thread, but Reload queues its own work item and
                // applies its result through BeginInvoke.
                Reload(error);
            });
        }
    }
}
