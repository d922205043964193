using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace TrYama
{
    /// <summary>
    /// Inspects a game folder and installs, updates, disables or removes the patch there. Every
    /// public action re-runs Detect and Guard before it touches a file.
    /// </summary>
    internal static class Install
    {
        // The placeholders' values, printed by stubs/make_payload.py.
        public const string PAYLOAD_SHA256 = "0292bced136099eafccb3a8689df44faa09cff1a703278e9fa04c24f8b0d9f30";
        public const long PAYLOAD_SIZE = 1024;
        public const string TABLE_SHA256 = "2339755a6589ac2ba931e9be2d6ac34035af60ab5767ac1de62fc273c08f75d3";
        public const long TABLE_SIZE = 8;

        public const string GameName = "Call of Duty: Black Ops Cold War";
        public const string UninstallerName = "Turkce Yamayi Kaldir.exe";

        private const string Exe = "BlackOpsColdWar.exe";
        private const string Bink = "bink2w64.dll";
        private const string Backup = "bink2w64_cw_original.dll";
        private const string Table = "coldwar_tr.dat";
        private const string GameFolder = "Call of Duty Black Ops Cold War";
        private const string Repair = "Battle.net'te oyunun dişli simgesinden Tara ve Onar'ı çalıştırın";

        private static readonly byte[] ProxyMarker = Encoding.ASCII.GetBytes("bink2w64_cw_original");
        private static readonly byte[] TableMagic = Encoding.ASCII.GetBytes("CWTRDAT1");
        private static readonly string[] GameProcesses = { "BlackOpsColdWar" };

        /// <summary>
        /// Export names of the embedded payload. They are filled on first use and then reused.
        /// </summary>
        private static HashSet<string> payloadExports;
        /// <summary>
        /// The key combines path, length and last-write ticks, so a file whose size or write time
        /// changes is hashed again. Entries are never removed. The setup window's checks run on
        /// pool threads at once, so the cache is used under its lock.
        /// </summary>
        private static readonly Dictionary<string, string> HashCache = new Dictionary<string, string>();

        public static string Sha256(string path)
        {
            FileInfo fi = new FileInfo(path);
            // Example: "D:\G\bink2w64.dll|219648|<ticks>".
            string key = path + "|" + fi.Length + "|" + fi.LastWriteTimeUtc.Ticks;
            string cached;
            lock (HashCache) if (HashCache.TryGetValue(key, out cached)) return cached;
            // FileShare.ReadWrite lets the hash be taken while another process holds the file open
            // for writing.
            using (FileStream s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (SHA256 sha = SHA256.Create())
            {
                string hex = Hex(sha.ComputeHash(s));
                lock (HashCache) HashCache[key] = hex;
                return hex;
            }
        }

        public static string Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return Hex(sha.ComputeHash(data));
        }

        private static string Hex(byte[] b)
        {
            StringBuilder sb = new StringBuilder(b.Length * 2);
            foreach (byte x in b) sb.Append(x.ToString("x2"));
            return sb.ToString();
        }

        // Kurulum dosyaları açılırken doğrulanır: bozuk bir kopya oyun dosyalarına yazılmaz.
        private static byte[] Resource(string name, long size, string sha)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream s = asm.GetManifestResourceStream(name))
            using (DeflateStream z = new DeflateStream(s, CompressionMode.Decompress))
            using (MemoryStream m = new MemoryStream())
            {
                z.CopyTo(m);
                byte[] b = m.ToArray();
                // The length is compared first, so a size mismatch fails without hashing. Nothing
                // from a bad resource is returned.
                if (b.Length != size || Sha256(b) != sha)
                    throw new InvalidOperationException("Kurulum dosyası bozulmuş. Yeniden indirin.");
                return b;
            }
        }

        public static byte[] Payload()
        {
            return Resource("payload.z", PAYLOAD_SIZE, PAYLOAD_SHA256);
        }

        public static byte[] TableData()
        {
            return Resource("table.z", TABLE_SIZE, TABLE_SHA256);
        }

        private static bool IsOurProxy(string path)
        {
            FileInfo fi = new FileInfo(path);
            // The 32 MiB cap avoids loading a large file whole. The file must begin with "MZ" and
            // contain the backup's base name somewhere in its bytes.
            if (!fi.Exists || fi.Length > 32L * 1024 * 1024) return false;
            byte[] d = File.ReadAllBytes(path);
            if (d.Length < 2 || d[0] != 'M' || d[1] != 'Z') return false;
            for (int i = 0; i + ProxyMarker.Length <= d.Length; i++)
            {
                int j = 0;
                while (j < ProxyMarker.Length && d[i + j] == ProxyMarker[j]) j++;
                if (j == ProxyMarker.Length) return true;
            }
            return false;
        }

        private static bool IsOurTable(string path)
        {
            // Only the first bytes are checked against "CWTRDAT1". A file shorter than that is
            // treated as not ours.
            if (!File.Exists(path)) return false;
            byte[] head = new byte[TableMagic.Length];
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                if (fs.Read(head, 0, head.Length) != head.Length) return false;
            for (int i = 0; i < head.Length; i++)
                if (head[i] != TableMagic[i]) return false;
            return true;
        }

        /// <summary>
        /// Returns the set of exported names, or null if the bytes are not a parsable PE image.
        /// Out-of-range reads from BitConverter surface as ArgumentException subclasses and are
        /// turned into null.
        /// </summary>
        private static HashSet<string> Exports(byte[] pe)
        {
            try
            {
                if (pe.Length < 64 || pe[0] != 'M' || pe[1] != 'Z') return null;
                // e_lfanew at offset 60 points to the "PE\0\0" signature, 0x00004550 read
                // little-endian.
                int e = BitConverter.ToInt32(pe, 60);
                if (e < 0 || e > pe.Length - 24) return null;
                if (BitConverter.ToUInt32(pe, e) != 0x00004550) return null;
                int sections = BitConverter.ToUInt16(pe, e + 6);
                // The optional header follows the 20-byte COFF header, which starts after the
                // 4-byte signature.
                int opt = e + 24;
                // Magic 0x20B means PE32+, whose data directories start at 112 instead of 96.
                // Entry 0 is the export directory.
                int ddOff = opt + (BitConverter.ToUInt16(pe, opt) == 0x20B ? 112 : 96);
                uint exportRva = BitConverter.ToUInt32(pe, ddOff);
                // The section table starts after the optional header, whose size is stored at
                // signature + 20.
                int table = opt + BitConverter.ToUInt16(pe, e + 20);
                int exportOff = RvaToOffset(pe, table, sections, exportRva);
                if (exportOff < 0) return null;
                // NumberOfNames is at +24 and AddressOfNames at +32. A count above 65536 is
                // treated as malformed.
                int cnt = BitConverter.ToInt32(pe, exportOff + 24);
                int namesOff = RvaToOffset(pe, table, sections, BitConverter.ToUInt32(pe, exportOff + 32));
                if (cnt < 0 || cnt > 65536 || (cnt > 0 && namesOff < 0)) return null;
                HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
                for (int i = 0; i < cnt; i++)
                {
                    int nameOff = RvaToOffset(pe, table, sections, BitConverter.ToUInt32(pe, namesOff + 4 * i));
                    if (nameOff < 0) return null;
                    int end = Array.IndexOf(pe, (byte)0, nameOff);
                    if (end < 0) return null;
                    names.Add(Encoding.ASCII.GetString(pe, nameOff, end - nameOff));
                }
                return names;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps an RVA to a file offset through the 40-byte section headers, or returns -1. The RVA
        /// must fall inside the section's raw data. Example: VirtualAddress 0x3000,
        /// PointerToRawData 0x1400, RVA 0x3010 gives 0x1410.
        /// </summary>
        private static int RvaToOffset(byte[] pe, int table, int sections, uint rva)
        {
            for (int i = 0; i < sections; i++)
            {
                int o = table + 40 * i;
                uint virt = BitConverter.ToUInt32(pe, o + 12);
                uint vsz = BitConverter.ToUInt32(pe, o + 8);
                uint rsz = BitConverter.ToUInt32(pe, o + 16);
                uint raw = BitConverter.ToUInt32(pe, o + 20);
                if (rva >= virt && rva < virt + Math.Max(vsz, rsz) && rva - virt < rsz)
                    return (int)(raw + (rva - virt));
            }
            return -1;
        }

        private static bool IsCompatibleBink(string path)
        {
            // Our own proxy never counts as a compatible original.
            if (!File.Exists(path) || new FileInfo(path).Length > 64L * 1024 * 1024 || IsOurProxy(path)) return false;
            HashSet<string> names = Exports(File.ReadAllBytes(path));
            if (names == null || names.Count == 0) return false;
            if (payloadExports == null) payloadExports = Exports(Payload());
            // The file is compatible only if the payload exports every name it does, so the proxy
            // can stand in for it. A file with no exports is rejected.
            return names.IsSubsetOf(payloadExports);
        }

        public static string RunningGame()
        {
            foreach (string g in GameProcesses)
            {
                Process[] p = Process.GetProcessesByName(g);
                // The handles are disposed right away; only the count is needed.
                foreach (Process q in p) q.Dispose();
                if (p.Length > 0) return g + ".exe";
            }
            return null;
        }

        /// <summary>
        /// Accepts either the game folder or its parent, with surrounding whitespace and trailing
        /// slashes removed. Null or empty input comes back unchanged. Invalid path characters leave
        /// the trimmed input as it is.
        /// </summary>
        public static string NormalizeRoot(string dir)
        {
            if (string.IsNullOrEmpty(dir)) return dir;
            dir = dir.Trim().TrimEnd('\\', '/');
            try { if (!File.Exists(Path.Combine(dir, Exe))) if (File.Exists(Path.Combine(dir, GameFolder, Exe))) return Path.Combine(dir, GameFolder); }
            catch (ArgumentException) { }
            return dir;
        }

        /// <summary>
        /// Ok becomes true only when every check passes. State and NeedsUpdate are meaningful only
        /// then.
        /// </summary>
        public static Detection Detect(string dir)
        {
            Detection d = new Detection();
            d.Root = NormalizeRoot(dir);
            if (string.IsNullOrEmpty(d.Root) || !Directory.Exists(d.Root))
            {
                d.Message = "Klasör bulunamadı.";
                return d;
            }
            string baseExe = Path.Combine(d.Root, Exe);
            if (!File.Exists(baseExe))
            {
                d.Message = "Bu klasörde " + GameName + " bulunamadı. İçinde " + Exe + " olan klasörü seçin.";
                return d;
            }
            string binkPath = Path.Combine(d.Root, Bink);
            string bakPath = Path.Combine(d.Root, Backup);
            string tablePath = Path.Combine(d.Root, Table);
            if (!File.Exists(binkPath))
            {
                d.Message = Bink + " eksik. " + Repair + ".";
                return d;
            }
            bool bakOk = IsCompatibleBink(bakPath);
            // A backup that exists but is not a compatible Bink stops everything, so it is never
            // restored over the game file.
            if (File.Exists(bakPath) && !bakOk)
            {
                d.Message = "Yamanın yedeklediği özgün dosya değişmiş. " + Repair + ", sonra " + Backup + " dosyasını silin.";
                return d;
            }
            // A foreign table blocks every action, so its file is never overwritten or deleted.
            if (File.Exists(tablePath) && !IsOurTable(tablePath))
            {
                d.Message = "Oyun klasöründeki " + Table + " bu yamaya ait değil. Ona dokunulmadı.";
                return d;
            }
            if (IsOurProxy(binkPath))
            {
                if (!bakOk)
                {
                    d.Message = "Yama kurulu ama özgün dosyanın yedeği yok. " + Repair + "; bu yamayı kendiliğinden kaldırır.";
                    return d;
                }
                d.State = PatchState.Installed;
                // Either file differing from the embedded copy, or a missing table, offers an
                // update.
                d.NeedsUpdate = Sha256(binkPath) != PAYLOAD_SHA256 || !File.Exists(tablePath) || Sha256(tablePath) != TABLE_SHA256;
            }
            else if (IsCompatibleBink(binkPath))
                d.State = bakOk ? PatchState.Disabled : PatchState.NotInstalled;
            else
            {
                d.Message = Bink + " bu yamanın yerine geçebileceği bir Bink dosyası değil (başka bir mod ya da farklı bir Bink sürümü olabilir). Ona dokunulmadı.";
                return d;
            }
            d.Ok = true;
            switch (d.State)
            {
                case PatchState.NotInstalled: d.Message = "Oyun hazır. Yama kurulabilir."; break;
                case PatchState.Disabled: d.Message = "Yama devre dışı. Yeniden etkinleştirilebilir."; break;
                default: d.Message = d.NeedsUpdate ? "Yamanın eski bir sürümü kurulu. Güncellenebilir." : "Türkçe yama kurulu ve etkin."; break;
            }
            return d;
        }

        /// <summary>
        /// The data is written to a sibling temp file and checked. It then replaces the target, so
        /// a failed write leaves dest as it was. The hashes use the byte overload, so the path
        /// cache cannot return a stale value.
        /// </summary>
        private static void WriteVerified(string dest, byte[] data, string sha)
        {
            string tmp = dest + ".tryama.tmp";
            if (File.Exists(tmp)) File.Delete(tmp);
            try
            {
                File.WriteAllBytes(tmp, data);
                if (Sha256(File.ReadAllBytes(tmp)) != sha)
                    throw new IOException("Yazılan dosya doğrulanamadı: " + dest);
                if (File.Exists(dest))
                {
                    // Opening with FileShare.None makes a target that is in use fail here, before
                    // anything is replaced.
                    using (new FileStream(dest, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                    File.Replace(tmp, dest, null);
                }
                else File.Move(tmp, dest);
            }
            finally
            {
                // The temp file is removed on success and on failure alike.
                if (File.Exists(tmp)) File.Delete(tmp);
            }
            if (Sha256(File.ReadAllBytes(dest)) != sha)
                throw new IOException("Dosya yazıldıktan sonra doğrulanamadı: " + dest);
        }

        private static void DeleteTable(string root)
        {
            string tablePath = Path.Combine(root, Table);
            if (!File.Exists(tablePath)) return;
            // A table without our header is never deleted.
            if (!IsOurTable(tablePath)) throw new IOException(Table + " bu yamaya ait değil; silinmedi.");
            using (new FileStream(tablePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            File.Delete(tablePath);
        }

        private static void Guard(Detection d)
        {
            if (!d.Ok) throw new InvalidOperationException(d.Message);
            string running = RunningGame();
            if (running != null)
                throw new InvalidOperationException("Oyun açık (" + running + "). Oyunu kapatıp tekrar deneyin.");
        }

        public static void Apply(string dir, Action<string> log)
        {
            Detection d = Detect(dir);
            Guard(d);
            if (d.State == PatchState.Installed && !d.NeedsUpdate)
                throw new InvalidOperationException("Yama zaten kurulu.");

            byte[] payload = Payload();
            byte[] table = TableData();
            string binkPath = Path.Combine(d.Root, Bink);
            string bakPath = Path.Combine(d.Root, Backup);
            string tablePath = Path.Combine(d.Root, Table);
            bool hadTable = File.Exists(tablePath);
            string origSha = null;

            // When updating, the backup already holds the original and is left untouched.
            if (d.State != PatchState.Installed)
            {
                log("Özgün Bink dosyası yedekleniyor...");
                byte[] orig = File.ReadAllBytes(binkPath);
                origSha = Sha256(orig);
                WriteVerified(bakPath, orig, origSha);
            }
            try
            {
                log("Çeviri tablosu yazılıyor...");
                WriteVerified(tablePath, table, TABLE_SHA256);
                log("Türkçe yama yazılıyor...");
                WriteVerified(binkPath, payload, PAYLOAD_SHA256);
            }
            catch
            {
                // Rollback runs only if the game's Bink is still the original. The table is
                // removed only if it did not exist before. The backup is removed only when coming
                // from NotInstalled, because Disabled already had one. origSha is null when
                // Installed, and the first test keeps it out of the comparison.
                if (d.State != PatchState.Installed && Sha256(binkPath) == origSha)
                {
                    if (!hadTable && IsOurTable(tablePath)) File.Delete(tablePath);
                    if (d.State == PatchState.NotInstalled && File.Exists(bakPath)) File.Delete(bakPath);
                }
                throw;
            }
            log("Kaldırıcı bırakılıyor...");
            DropUninstaller(d.Root);
            log("Kurulum doğrulandı.");
        }

        public static void Disable(string dir, Action<string> log)
        {
            Detection d = Detect(dir);
            Guard(d);
            if (d.State != PatchState.Installed) throw new InvalidOperationException("Yama zaten etkin değil.");
            log("Özgün Bink dosyası geri konuyor...");
            // The backup is kept, so re-enabling needs no fresh copy of the original.
            byte[] o = File.ReadAllBytes(Path.Combine(d.Root, Backup));
            // The expected hash comes from the same bytes, so this confirms only that the write
            // succeeded.
            WriteVerified(Path.Combine(d.Root, Bink), o, Sha256(o));
            DeleteTable(d.Root);
            log("Yama devre dışı. Kaldırıcıdan tek tıkla yeniden etkinleştirebilirsiniz.");
        }

        public static void Uninstall(string dir, Action<string> log)
        {
            Detection d = Detect(dir);
            Guard(d);
            if (d.State == PatchState.NotInstalled) throw new InvalidOperationException("Yama kurulu değil.");
            string binkPath = Path.Combine(d.Root, Bink);
            string bakPath = Path.Combine(d.Root, Backup);
            if (d.State == PatchState.Installed)
            {
                log("Özgün Bink dosyası geri konuyor...");
                byte[] o = File.ReadAllBytes(bakPath);
                WriteVerified(binkPath, o, Sha256(o));
            }
            // This is checked before anything is deleted, so the backup survives a restore that
            // did not take.
            if (!IsCompatibleBink(binkPath)) throw new IOException("Özgün dosya doğrulanamadı; yedek silinmedi.");
            DeleteTable(d.Root);
            File.Delete(bakPath);
            log("Çeviri tablosu ve yedek silindi.");
            RemoveUninstaller(d.Root);
            log("Yama kaldırıldı. Oyun dosyaları özgün hâlinde.");
        }

        public static string UninstallerPath(string root)
        {
            return Path.Combine(root, UninstallerName);
        }

        private static void DropUninstaller(string root)
        {
            string self = Assembly.GetExecutingAssembly().Location;
            string dest = UninstallerPath(root);
            // Skipped when already running from that path, since the running file would be its own
            // source and target.
            if (string.Equals(Path.GetFullPath(self), Path.GetFullPath(dest), StringComparison.OrdinalIgnoreCase)) return;
            byte[] data = File.ReadAllBytes(self);
            WriteVerified(dest, data, Sha256(data));
        }

        private static void RemoveUninstaller(string root)
        {
            string exe = UninstallerPath(root);
            if (!File.Exists(exe)) return;
            string self = Assembly.GetExecutingAssembly().Location;
            // A running executable cannot delete itself. cmd retries up to 60 times, each time
            // waiting about one second through "ping -n 2", and exits once the file is gone.
            if (string.Equals(Path.GetFullPath(self), Path.GetFullPath(exe), StringComparison.OrdinalIgnoreCase))
            {
                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe", "/c for /L %i in (1,1,60) do @(ping 127.0.0.1 -n 2 >nul & del /f /q \"" + exe + "\" 2>nul & if not exist \"" + exe + "\" exit)");
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                Process.Start(psi);
                return;
            }
            File.Delete(exe);
        }

        public static bool RunningAsUninstaller()
        {
            string name = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            // Uninstaller mode depends only on the executable's file name, matching
            // UninstallerName.
            return name.IndexOf("Kaldir", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string SelfRoot()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static IEnumerable<string> UninstallLocations()
        {
            List<string> locs = new List<string>();
            string[] subkeys =
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
            };
            // Both machine and user hives are read, in both the 64-bit and WOW6432Node views.
            // Unreadable keys are skipped.
            RegistryKey[] hives = { Registry.LocalMachine, Registry.CurrentUser };
            foreach (RegistryKey hive in hives)
            {
                foreach (string sub in subkeys)
                {
                    try
                    {
                        using (RegistryKey u = hive.OpenSubKey(sub))
                        {
                            if (u == null) continue;
                            foreach (string name in u.GetSubKeyNames())
                            {
                                using (RegistryKey k = u.OpenSubKey(name))
                                {
                                    string display = k == null ? null : k.GetValue("DisplayName") as string;
                                    if (display == null) continue;
                                    // The display name must contain both "Cold War" and "Black
                                    // Ops", ignoring case.
                                    if (display.IndexOf("Cold War", StringComparison.OrdinalIgnoreCase) < 0) continue;
                                    if (display.IndexOf("Black Ops", StringComparison.OrdinalIgnoreCase) < 0) continue;
                                    // InstallLocation may be null. probe skips it.
                                    locs.Add(k.GetValue("InstallLocation") as string);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            return locs;
        }

        public static List<string> Scan()
        {
            List<string> found = new List<string>();
            Action<string> probe = delegate(string p)
            {
                if (string.IsNullOrEmpty(p)) return;
                try
                {
                    p = NormalizeRoot(Path.GetFullPath(p));
                    if (!File.Exists(Path.Combine(p, Exe))) return;
                    // Paths are compared case-insensitively, and the first one found is kept.
                    if (!found.Exists(delegate(string x) { return string.Equals(x, p, StringComparison.OrdinalIgnoreCase); })) found.Add(p);
                }
                catch { }
            };
            // Registry locations come first, then fixed drives only.
            foreach (string p in UninstallLocations()) probe(p);
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                try
                {
                    if (di.DriveType != DriveType.Fixed) continue;
                    string r = di.RootDirectory.FullName;
                    // The empty entry probes the game folder directly under the drive root.
                    string[] rest = { "Program Files (x86)", "Program Files", "Games", "Battle.net", "" };
                    foreach (string parent in rest)
                        probe(Path.Combine(Path.Combine(r, parent), GameFolder));
                }
                catch { }
            }
            return found;
        }

        /// <summary>
        /// Builds a plain-text diagnostic report. It never throws for a missing folder, because
        /// root ?? "" stands in for null.
        /// </summary>
        public static string Report(string dir)
        {
            StringBuilder sb = new StringBuilder();
            string root = NormalizeRoot(dir);
            sb.AppendLine("klasor: " + root);
            string[] probe = { Exe, Bink, Backup, Table, UninstallerName };
            foreach (string name in probe)
            {
                string p = Path.Combine(root ?? "", name);
                if (!File.Exists(p)) { sb.AppendLine(name + ": yok"); continue; }
                long n = new FileInfo(p).Length;
                // The game executable is listed only by size. Its identity rests on its name
                // alone.
                sb.AppendLine(name + ": " + n + " bayt" + (name == Exe ? "" : ", sha256 " + Sha256(p)));
            }
            sb.AppendLine("kimlik: exe yalniz adiyla (" + Exe + "), surum/hash aranmaz");
            sb.AppendLine("bink proxy ile uyumlu: " + IsCompatibleBink(Path.Combine(root ?? "", Bink)));
            sb.AppendLine("yama sha256: " + PAYLOAD_SHA256);
            sb.AppendLine("tablo sha256: " + TABLE_SHA256);
            Detection d = Detect(dir);
            sb.AppendLine("durum: " + (d.Ok ? d.State.ToString() : "uygun degil") + " | " + d.Message);
            sb.AppendLine("acik oyun sureci: " + (RunningGame() ?? "yok"));
            return sb.ToString();
        }
    }
}
