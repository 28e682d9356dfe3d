/*
 * Installs a per-user copy of the program under the user's local application data, with no
 * administrator rights. It also registers the program in the current user's uninstall list and
 * creates Start menu and optional desktop shortcuts. Main chooses a mode from its arguments:
 * extract files to a folder, uninstall through a PowerShell script, install silently, or show a
 * setup window whose button calls Install. Install first checks that the folder, shortcuts and
 * registry entry belong to this product, using a JSON marker that holds SHA-256 hashes of the
 * installed files. It then stages the new files in a temp folder, backs up and replaces the old
 * ones, and on any failure restores files, shortcuts and registry values before rethrowing.
 * BrowserLauncher finds Edge or Chrome and builds a start command that opens the product URL in an
 * app window with its own profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BrainDeck
{
    /// <summary>
    /// Constants and helpers shared by the installer, the uninstaller and the browser launcher.
    /// </summary>
    public static class Product
    {
        public const string Name = "BrainDeck";
        public const string Version = "2.42.0";
        public const string Url = "https://app.example/?app=windows";
        public const string RegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Name;
        public const string MarkerName = "install.json";
        /// <summary>
        /// The files the installer owns. Each one is hashed into the marker, backed up and replaced
        /// by Install. The marker itself is not in this list and is handled separately.
        /// </summary>
        public static readonly string[] Files = { "BrainDeck.exe", "Uninstall.exe", "BrainDeck.ico" };
        public static string InstallPath { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", Name); } }
        /// <summary>
        /// DataPath is separate from InstallPath, so the browser profiles kept there are never
        /// among the files that Install replaces or rolls back.
        /// </summary>
        public static string DataPath { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Name); } }
        public static string StartShortcut { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", Name, Name + ".lnk"); } }
        public static string DesktopShortcut { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Name + ".lnk"); } }
        /// <summary>
        /// Compares full paths with trailing backslashes removed and no case sensitivity, so
        /// "C:\A\" equals "c:\a". GetFullPath throws on a malformed path, and that error reaches
        /// the caller.
        /// </summary>
        public static bool SamePath(string a, string b) { return string.Equals(Path.GetFullPath(a).TrimEnd('\\'), Path.GetFullPath(b).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase); }

        /// <summary>
        /// Quotes one argument using the Windows command-line rule: backslashes are literal unless
        /// a quote follows them. Before an embedded quote, a run of n backslashes becomes 2n+1. At
        /// the end of the argument, the run is doubled because the closing quote follows. For
        /// example, a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
        /// </summary>
        public static string Quote(string argument)
        {
            var b = new StringBuilder("\""); int slashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\') { slashes++; continue; }
                if (c == '"') { b.Append('\\', slashes * 2 + 1); }
                else { b.Append('\\', slashes); }
                b.Append(c); slashes = 0;
            }
            b.Append('\\', slashes * 2).Append('"'); return b.ToString();
        }

        /// <summary>
        /// Returns the file's SHA-256 as 64 lowercase hex characters. The rollback code compares
        /// two results of this method with !=, which is sound because both use the same casing.
        /// </summary>
        public static string Hash(string path) { using (FileStream f = File.OpenRead(path)) using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(f)).Replace("-", string.Empty).ToLowerInvariant(); }
        /// <summary>
        /// Reads an embedded resource wholly into memory. A resource that is not there becomes an
        /// IOException instead of a null stream.
        /// </summary>
        public static byte[] Resource(string name)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (s == null) throw new IOException("Не знайдено файл установника: " + name);
                using (MemoryStream m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
            }
        }

        /// <summary>
        /// Returns null when the folder has no marker, and callers treat that as "not installed
        /// here". A marker that exists but lacks a "product" string equal to Name (ordinal,
        /// case-sensitive) throws, so another program's folder is never taken over.
        /// </summary>
        public static Dictionary<string, object> ReadMarker(string folder)
        {
            string path = Path.Combine(folder, MarkerName);
            if (!File.Exists(path)) return null;
            var marker = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
            if (marker == null || !marker.ContainsKey("product") || !string.Equals(marker["product"] as string, Name, StringComparison.Ordinal)) throw new IOException("Ця папка не належить BrainDeck.");
            return marker;
        }

        /// <summary>
        /// Without a marker, the folder must be missing or empty. With a marker, every owned file
        /// that exists must still match its recorded hash. A missing file passes, and the install
        /// simply puts it back. A hand-edited file stops the update, so the user's change is not
        /// lost.
        /// </summary>
        public static void ValidateOwnedFiles(string folder, Dictionary<string, object> marker)
        {
            if (marker == null)
            {
                if (Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any()) throw new IOException("Папка BrainDeck уже містить інші файли. Установник нічого не перезаписав.");
                return;
            }
            // The serializer returns nested JSON objects as dictionaries. Any other shape makes
            // the cast yield null, which counts as a damaged marker.
            var hashes = marker.ContainsKey("hashes") ? marker["hashes"] as Dictionary<string, object> : null;
            if (hashes == null) throw new IOException("Пошкоджено опис установлення BrainDeck.");
            foreach (string name in Files)
            {
                string path = Path.Combine(folder, name);
                if (File.Exists(path) && (!hashes.ContainsKey(name) || !string.Equals(hashes[name] as string, Hash(path), StringComparison.OrdinalIgnoreCase))) throw new IOException("Файл " + name + " змінено після встановлення. Щоб зберегти його, оновлення зупинено.");
            }
        }
    }

    public static class BrowserLauncher
    {
        /// <summary>
        /// Reads the default value of the App Paths key for an executable. It tries the current
        /// user, then the local machine, with the 64-bit view before the 32-bit view in each. Only
        /// a rooted path to a file that exists is accepted. Keys that cannot be read are skipped,
        /// and the method returns null when nothing matches.
        /// </summary>
        static string AppPath(string executable)
        {
            string key = @"Software\Microsoft\Windows\CurrentVersion\App Paths\" + executable;
            foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view), app = root.OpenSubKey(key))
                    {
                        string value = app == null ? null : app.GetValue(null) as string;
                        if (!string.IsNullOrEmpty(value) && Path.IsPathRooted(value) && File.Exists(value)) return value;
                    }
                }
                catch (System.Security.SecurityException) { }
                catch (UnauthorizedAccessException) { }
                catch (ArgumentException) { }
            }
            return null;
        }

        /// <summary>
        /// Edge always wins over Chrome. The order is Edge's App Path, Edge in Program Files,
        /// Program Files (x86) and local app data, then Chrome in the same order. Null entries from
        /// AppPath are filtered out, and the result is null when no browser is found.
        /// </summary>
        public static string FindBrowser()
        {
            var edge = new List<string> { AppPath("msedge.exe") };
            var chrome = new List<string> { AppPath("chrome.exe") };
            foreach (string root in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) })
            {
                edge.Add(Path.Combine(root, "Microsoft", "Edge", "Application", "msedge.exe"));
                chrome.Add(Path.Combine(root, "Google", "Chrome", "Application", "chrome.exe"));
            }
            return edge.Concat(chrome).FirstOrDefault(path => !string.IsNullOrEmpty(path) && File.Exists(path));
        }

        /// <summary>
        /// Gives each browser its own profile folder, for example ...\BrainDeck\edge-profile. Any
        /// executable other than msedge.exe or chrome.exe throws ArgumentException.
        /// </summary>
        public static string ProfilePath(string browser)
        {
            string file = Path.GetFileName(browser), name;
            if (string.Equals(file, "msedge.exe", StringComparison.OrdinalIgnoreCase)) name = "edge";
            else if (string.Equals(file, "chrome.exe", StringComparison.OrdinalIgnoreCase)) name = "chrome";
            else throw new ArgumentException("BrainDeck підтримує лише Microsoft Edge або Google Chrome.");
            return Path.Combine(Product.DataPath, name + "-profile");
        }

        /// <summary>
        /// --user-data-dir keeps the app away from the user's normal browser profile. --app opens
        /// the URL in a window without the browser's toolbars.
        /// </summary>
        public static string[] LaunchArguments(string browser) { return new[] { "--user-data-dir=" + ProfilePath(browser), "--profile-directory=Default", "--no-first-run", "--no-default-browser-check", "--app=" + Product.Url }; }
        /// <summary>
        /// Each argument goes through Quote, so profile paths with spaces or trailing backslashes
        /// arrive intact. The executable is started directly, not through the shell.
        /// </summary>
        public static ProcessStartInfo StartInfo(string browser) { string arguments = string.Join(" ", LaunchArguments(browser).Select(Product.Quote)); return new ProcessStartInfo(browser, arguments) { UseShellExecute = false }; }
    }

    public static class Installer
    {
        /// <summary>
        /// Creates a WScript.Shell COM object through late binding and calls CreateShortcut. This
        /// returns a shortcut object for the path, which loads an existing .lnk if one is there.
        /// Nothing is written to disk until Save is called.
        /// </summary>
        static object Shortcut(string path)
        {
            Type shell = Type.GetTypeFromProgID("WScript.Shell", true); object instance = Activator.CreateInstance(shell);
            return shell.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, instance, new object[] { path });
        }
        static string ShortcutTarget(string path) { object o = Shortcut(path); return Convert.ToString(o.GetType().InvokeMember("TargetPath", BindingFlags.GetProperty, null, o, null)); }
        /// <summary>
        /// An absent shortcut passes. An existing one must point at the installed BrainDeck.exe, or
        /// Install stops before it changes anything.
        /// </summary>
        static void CheckShortcut(string path) { if (File.Exists(path) && !Product.SamePath(ShortcutTarget(path), Path.Combine(Product.InstallPath, Product.Name + ".exe"))) throw new IOException("Ярлик " + Path.GetFileName(path) + " належить іншій програмі. Установник його не змінив."); }
        /// <summary>
        /// Creates the Start menu subfolder first, sets the target, working directory, icon and
        /// description, and then Save writes the .lnk.
        /// </summary>
        static void WriteShortcut(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)); object o = Shortcut(path); Type t = o.GetType();
            t.InvokeMember("TargetPath", BindingFlags.SetProperty, null, o, new object[] { Path.Combine(Product.InstallPath, Product.Name + ".exe") });
            t.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, o, new object[] { Product.InstallPath });
            t.InvokeMember("IconLocation", BindingFlags.SetProperty, null, o, new object[] { Path.Combine(Product.InstallPath, Product.Name + ".ico") });
            t.InvokeMember("Description", BindingFlags.SetProperty, null, o, new object[] { "BrainDeck — навчання мов" });
            t.InvokeMember("Save", BindingFlags.InvokeMethod, null, o, null);
        }
        /// <summary>
        /// Writes the embedded exe and icon, and copies the running installer as Uninstall.exe.
        /// Main treats a process with that name as the uninstaller. The copy does not overwrite, so
        /// it throws if Uninstall.exe already exists in the folder, whereas WriteAllBytes does
        /// overwrite.
        /// </summary>
        public static void Extract(string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "BrainDeck.exe"), Product.Resource("BrainDeck.exe"));
            File.WriteAllBytes(Path.Combine(folder, "BrainDeck.ico"), Product.Resource("BrainDeck.ico"));
            File.Copy(Assembly.GetExecutingAssembly().Location, Path.Combine(folder, "Uninstall.exe"), false);
        }
        public static void Install(bool desktop)
        {
            string folder = Product.InstallPath;
            // An installer started from the install folder would copy files over itself in the
            // replace loop below, so this case is refused.
            if (Product.SamePath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), folder)) throw new IOException("Запусти новий установник із папки Завантаження.");
            // Every ownership check runs before anything is written, so a refusal leaves the
            // system untouched. The desktop shortcut is checked whenever it will be written or
            // already exists.
            Product.ValidateOwnedFiles(folder, Product.ReadMarker(folder));
            CheckShortcut(Product.StartShortcut); if (desktop || File.Exists(Product.DesktopShortcut)) CheckShortcut(Product.DesktopShortcut);
            var oldValues = new Dictionary<string, object>(); var oldKinds = new Dictionary<string, RegistryValueKind>();
            bool had;
            // An existing uninstall entry must point at this same folder. All its values are saved
            // together with their registry kinds, so that a rollback can restore them exactly.
            using (RegistryKey old = Registry.CurrentUser.OpenSubKey(Product.RegistryKey)) { had = old != null; if (old != null) { string oldLocation = old.GetValue("InstallLocation") as string; if (string.IsNullOrEmpty(oldLocation) || !Product.SamePath(oldLocation, folder)) throw new IOException("Запис BrainDeck у Windows належить іншому встановленню. Його не змінено."); foreach (string n in old.GetValueNames()) { oldValues[n] = old.GetValue(n); oldKinds[n] = old.GetValueKind(n); } } }
            // Stage the complete release before replacing the user's current installation.
            string stage = Path.Combine(Path.GetTempPath(), "BrainDeck-install-" + Guid.NewGuid().ToString("N"));
            string backup = Path.Combine(stage, "backup");
            // The current shortcut bytes are kept so a rollback can rewrite each .lnk byte for
            // byte. A null value means there was no shortcut.
            var replaced = new List<string>(); bool existing = Directory.Exists(folder); byte[] oldStart = File.Exists(Product.StartShortcut) ? File.ReadAllBytes(Product.StartShortcut) : null;
            byte[] oldDesktop = File.Exists(Product.DesktopShortcut) ? File.ReadAllBytes(Product.DesktopShortcut) : null;
            // The flag is set before the key is created, so a failure partway through writing the
            // values is still undone.
            bool registryWritten = false;
            try
            {
                Extract(stage); Directory.CreateDirectory(backup); Directory.CreateDirectory(folder);
                // The hashes come from the staged copies, so the marker records exactly the bytes
                // about to be installed.
                var hashes = Product.Files.ToDictionary(name => name, name => Product.Hash(Path.Combine(stage, name)));
                File.WriteAllText(Path.Combine(stage, Product.MarkerName), new JavaScriptSerializer().Serialize(new
                {
                    product = Product.Name,
                    version = Product.Version,
                    hashes = hashes
                }), Encoding.UTF8);
                // The marker is copied last, after every owned file. Each name is added to
                // replaced before its copy, so a copy that fails halfway is also rolled back.
                foreach (string name in Product.Files.Concat(new[] { Product.MarkerName }))
                {
                    string target = Path.Combine(folder, name);
                    if (File.Exists(target)) File.Copy(target, Path.Combine(backup, name));
                    replaced.Add(name); File.Copy(Path.Combine(stage, name), target, true);
                }
                WriteShortcut(Product.StartShortcut); if (desktop) WriteShortcut(Product.DesktopShortcut);
                registryWritten = true;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Product.RegistryKey))
                {
                    key.SetValue("DisplayName", Product.Name); key.SetValue("DisplayVersion", Product.Version); key.SetValue("Publisher", Product.Name); key.SetValue("InstallLocation", folder);
                    // EstimatedSize is in kilobytes, measured from the newly copied files. For
                    // example, 3,500,000 bytes in total is stored as 3417.
                    key.SetValue("DisplayIcon", Path.Combine(folder, "BrainDeck.exe")); key.SetValue("UninstallString", Product.Quote(Path.Combine(folder, "Uninstall.exe")) + " --uninstall"); key.SetValue("QuietUninstallString", Product.Quote(Path.Combine(folder, "Uninstall.exe")) + " --uninstall --quiet"); key.SetValue("URLInfoAbout", Product.Url); key.SetValue("NoModify", 1, RegistryValueKind.DWord); key.SetValue("NoRepair", 1, RegistryValueKind.DWord); key.SetValue("EstimatedSize", (int)(Product.Files.Sum(name => new FileInfo(Path.Combine(folder, name)).Length) / 1024), RegistryValueKind.DWord);
                }
            }
            catch
            {
                // If a backup exists, it is put back when the current file differs from it. If
                // there is no backup, the file is new and is deleted.
                foreach (string name in replaced)
                {
                    string target = Path.Combine(folder, name), saved = Path.Combine(backup, name);
                    if (File.Exists(saved))
                    {
                        if (!File.Exists(target) || Product.Hash(target) != Product.Hash(saved)) File.Copy(saved, target, true);
                    }
                    else if (File.Exists(target)) File.Delete(target);
                }
                // The desktop shortcut is restored only when it was requested, because only then
                // was it overwritten.
                RestoreShortcut(Product.StartShortcut, oldStart); if (desktop) RestoreShortcut(Product.DesktopShortcut, oldDesktop);
                if (registryWritten)
                {
                    // If no entry existed before, the key is deleted. Otherwise every current
                    // value is cleared and the saved values are rewritten with their original
                    // kinds.
                    if (!had) Registry.CurrentUser.DeleteSubKey(Product.RegistryKey, false);
                    else using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Product.RegistryKey)) { foreach (string n in key.GetValueNames()) key.DeleteValue(n); foreach (string n in oldValues.Keys) key.SetValue(n, oldValues[n], oldKinds[n]); }
                }
                // The install folder is removed only if this run created it and it is empty.
                if (!existing && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any()) Directory.Delete(folder);
                // Rethrowing keeps the original exception, so callers show its message.
                throw;
            }
            finally
            {
                // Only the known file names are deleted from the staging and backup folders, and
                // each folder is removed only if it is then empty. Anything unexpected keeps its
                // folder in place instead of being deleted recursively.
                foreach (string name in Product.Files.Concat(new[] { Product.MarkerName }))
                    foreach (string root in new[] { stage, backup })
                    {
                        string leftover = Path.Combine(root, name); if (File.Exists(leftover)) File.Delete(leftover);
                    }
                if (Directory.Exists(backup) && !Directory.EnumerateFileSystemEntries(backup).Any()) Directory.Delete(backup);
                if (Directory.Exists(stage) && !Directory.EnumerateFileSystemEntries(stage).Any()) Directory.Delete(stage);
            }
        }
        /// <summary>
        /// A null byte array means no shortcut existed before, so any shortcut now there is
        /// deleted. Otherwise the saved bytes are written back.
        /// </summary>
        static void RestoreShortcut(string path, byte[] bytes) { if (bytes == null) { if (File.Exists(path)) File.Delete(path); } else File.WriteAllBytes(path, bytes); }
        /// <summary>
        /// Requires a valid marker in the install folder and asks for confirmation unless quiet. It
        /// then writes the embedded script to a new temp folder and starts Windows PowerShell
        /// hidden, passing this process's id. It does not wait for the script to finish.
        /// </summary>
        static void Uninstall(bool quiet)
        {
            if (Product.ReadMarker(Product.InstallPath) == null) throw new IOException("BrainDeck не встановлений для цього користувача.");
            if (!quiet && MessageBox.Show("Видалити програму BrainDeck?\n\nКартки, вхід і власний профіль додатка збережуться.", Product.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            string temp = Path.Combine(Path.GetTempPath(), "BrainDeck-uninstall-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(temp);
            string script = Path.Combine(temp, "uninstall.ps1"); File.WriteAllBytes(script, Product.Resource("uninstall.ps1"));
            var info = new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"WindowsPowerShell\v1.0\powershell.exe"),
                "-NoProfile -NonInteractive -WindowStyle Hidden -ExecutionPolicy Bypass -File " + Product.Quote(script) + " -InstallerProcessId " + Process.GetCurrentProcess().Id);
            info.UseShellExecute = false; info.CreateNoWindow = true; Process.Start(info);
        }

        /// <summary>
        /// WinForms needs a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            try
            {
                // --extract-only is honored only when it comes with exactly one folder argument.
                if (args.Length == 2 && args[0] == "--extract-only") { Extract(Path.GetFullPath(args[1])); return 0; }
                bool quiet = args.Contains("--quiet");
                // The copy named Uninstall.exe uninstalls even when it gets no arguments, which is
                // how the registry's UninstallString can rely on it.
                if (args.Contains("--uninstall") || string.Equals(Path.GetFileName(Assembly.GetExecutingAssembly().Location), "Uninstall.exe", StringComparison.OrdinalIgnoreCase)) { Uninstall(quiet); return 0; }
                // A quiet install creates the desktop shortcut unless --no-desktop is given. The
                // exit code is 0 on success and 1 on any error, and errors are shown only when not
                // quiet.
                if (quiet) { Install(!args.Contains("--no-desktop")); return 0; }
                Application.Run(new SetupWindow());
                return 0;
            }
            catch (Exception e) { if (!args.Contains("--quiet")) MessageBox.Show(e.Message, Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Error); return 1; }
        }
    }

    /// <summary>
    /// A fixed-size setup dialog whose only action runs Install with the checkbox value.
    /// </summary>
    sealed class SetupWindow : Form
    {
        public SetupWindow()
        {
            Text = "Встановити " + Product.Name; Icon = new Icon(new MemoryStream(Product.Resource(Product.Name + ".ico"))); Font = new Font("Segoe UI", 10); ClientSize = new Size(470, 310); FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; StartPosition = FormStartPosition.CenterScreen; BackColor = Color.FromArgb(247, 247, 240);
            var title = new Label { Text = Product.Name, Font = new Font(Font.FontFamily, 23, FontStyle.Bold), AutoSize = true, Location = new Point(28, 25) };
            var text = new Label { Text = "Власний вхід, незалежний від браузера.\nКартки й прогрес синхронізуються через твій акаунт.\nЗавантажені картки доступні без інтернету.", AutoSize = false, Size = new Size(420, 78), Location = new Point(28, 85) };
            var requirement = new Label { Text = "Без прав адміністратора · Microsoft Edge / Google Chrome", ForeColor = Color.DimGray, AutoSize = false, Size = new Size(420, 46), Location = new Point(28, 167) };
            var desktop = new CheckBox { Text = "Ярлик на робочому столі", Checked = true, AutoSize = true, Location = new Point(28, 215) };
            var install = new Button { Text = "Встановити", Size = new Size(130, 37), Location = new Point(309, 253), BackColor = Color.FromArgb(71, 104, 73), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            install.Click += delegate
            {
                // The button is disabled so a second click cannot start another Install while one
                // is running. It is enabled again only after a failure. By then, Install has
                // already rolled back its changes.
                install.Enabled = false;
                try
                {
                    Installer.Install(desktop.Checked);
                    if (MessageBox.Show("BrainDeck встановлено. Відкрити зараз?", Product.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    {
                        // The shell starts the installed exe as a separate process, so the setup
                        // window can close straight away.
                        Process.Start(new ProcessStartInfo(Path.Combine(Product.InstallPath, Product.Name + ".exe")) { UseShellExecute = true });
                    }
                    Close();
                }
                catch (Exception e) { MessageBox.Show(e.Message, Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Error); install.Enabled = true; }
            };
            // AcceptButton makes the Enter key start the install.
            Controls.AddRange(new Control[] { title, text, requirement, desktop, install }); AcceptButton = install;
        }
    }
}
