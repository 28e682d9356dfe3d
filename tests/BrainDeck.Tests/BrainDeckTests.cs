/*
 * Exercises the installer, client and uninstaller under Mono. Some tests run the setup assembly or
 * the extracted client as child processes; others call Installer, BrowserLauncher and Product
 * directly. Each test instance gets its own temp folder, which the constructor makes the data
 * folder and the parent of the working folder. Dispose puts both settings back and deletes the
 * folder. Refusal and rollback tests compare folder snapshots taken before and after an install to
 * show that nothing changed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BrainDeck.Tests
{
    // One class, so that the tests, which point XDG_DATA_HOME (LocalApplicationData under Mono) and the working folder
    // at a temp folder of their own, run one after another.
    public sealed class BrainDeckTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's files apart from every other run.
        /// </summary>
        readonly string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BrainDeck-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Kept only so Dispose can restore them.
        /// </summary>
        readonly string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME"), oldFolder = Environment.CurrentDirectory;
        /// <summary>
        /// The setup program run in child processes is the assembly that holds Installer.
        /// </summary>
        string Setup { get { return typeof(Installer).Assembly.Location; } }

        public BrainDeckTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", temp);
            // Mono's StartMenu folder is "", so the shortcut step works relative to the working folder.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(temp, "work")).FullName;
        }

        /// <summary>
        /// The working folder is moved back out of temp before temp is deleted with everything in
        /// it.
        /// </summary>
        public void Dispose() { Environment.CurrentDirectory = oldFolder; Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData); Directory.Delete(temp, true); }

        int Run(string program, params string[] args)
        {
            // Arguments are joined with single spaces and no quoting.
            var info = new ProcessStartInfo(program, string.Join(" ", args)) { UseShellExecute = false };
            // Points the child's temp folder at temp, so the uninstaller's BrainDeck-uninstall-*
            // folder can be found and is deleted with the rest.
            info.EnvironmentVariables["TMPDIR"] = temp;
            // A child that runs longer than 60 seconds fails the test instead of hanging it.
            using (Process p = Process.Start(info)) { Assert.True(p.WaitForExit(60000)); return p.ExitCode; }
        }

        /// <summary>
        /// Lists top-level files only, sorted by path, each with its contents in Base64. A missing
        /// folder gives null, so "gone" and "empty" compare differently.
        /// </summary>
        static string Snapshot(string folder) { return Directory.Exists(folder) ? string.Join("\n", Directory.GetFiles(folder).OrderBy(f => f).Select(f => f + " " + Convert.ToBase64String(File.ReadAllBytes(f)))) : null; }

        static string PreviousInstall()
        {
            // Fakes an earlier 2.41.0 install in which every product file holds its version and
            // name.
            string folder = Directory.CreateDirectory(Product.InstallPath).FullName;
            foreach (string name in Product.Files) File.WriteAllText(Path.Combine(folder, name), "2.41.0 " + name);
            // The marker records the hash of each file as written, so the installer treats these
            // files as its own and unmodified.
            File.WriteAllText(Path.Combine(folder, Product.MarkerName), "{\"product\":\"BrainDeck\",\"version\":\"2.41.0\",\"hashes\":{" + string.Join(",", Product.Files.Select(n => "\"" + n + "\":\"" + Product.Hash(Path.Combine(folder, n)) + "\"")) + "}}");
            return folder;
        }

        static void AssertRefused(string reason, string folder)
        {
            // Install(false) must throw an IOException naming the reason and leave the folder's
            // files byte for byte as before.
            string before = Snapshot(folder);
            Assert.Contains(reason, Assert.Throws<IOException>(() => Installer.Install(false)).Message);
            Assert.Equal(before, Snapshot(folder));
        }

        [Fact]
        public void ExtractOnlyWritesTheClientTheIconAndTheUninstaller()
        {
            string folder = Path.Combine(temp, "extracted");
            Assert.Equal(0, Run("mono", Setup, "--extract-only", folder));
            Assert.Equal("BrainDeck", System.Reflection.AssemblyName.GetAssemblyName(Path.Combine(folder, "BrainDeck.exe")).Name);
            // The icon must be the embedded resource, and the uninstaller must be a copy of the
            // setup program itself.
            Assert.Equal(Product.Resource("BrainDeck.ico"), File.ReadAllBytes(Path.Combine(folder, "BrainDeck.ico")));
            Assert.Equal(File.ReadAllBytes(Setup), File.ReadAllBytes(Path.Combine(folder, "Uninstall.exe")));
        }

        [Fact]
        public void ClientOpensChromeAsAnAppWindowWithItsOwnProfile()
        {
            // The fake Chrome sits under the data folder, where FindBrowser looks for a per-user
            // install.
            string chrome = Path.Combine(temp, "Google", "Chrome", "Application", "chrome.exe"), folder = Path.Combine(temp, "extracted");
            Directory.CreateDirectory(Path.GetDirectoryName(chrome));
            // The script writes its arguments one per line to a .tmp file and then renames it, so
            // the .args file only appears once it is complete.
            File.WriteAllText(chrome, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\n");
            Assert.Equal(0, Run("chmod", "+x", chrome));
            Assert.Equal(0, Run("mono", Setup, "--extract-only", folder));
            Assert.Equal(0, Run("mono", Path.Combine(folder, "BrainDeck.exe")));
            // Polls for up to about ten seconds, 100 tries of 100 ms, because the client returns
            // without waiting for the browser.
            for (int i = 0; i < 100 && !File.Exists(chrome + ".args"); i++) Thread.Sleep(100);
            // Expects the profile under the data folder's BrainDeck/chrome-profile and the product
            // URL opened in app mode.
            Assert.Equal(new[] { "--user-data-dir=" + Path.Combine(temp, "BrainDeck", "chrome-profile"), "--profile-directory=Default", "--no-first-run", "--no-default-browser-check", "--app=" + Product.Url }, File.ReadAllLines(chrome + ".args"));
        }

        [Fact]
        public void InstallRefusesWhatIsNotItsOwnAndChangesNothing()
        {
            string folder = Directory.CreateDirectory(Product.InstallPath).FullName;
            // A file the product did not write makes the install refuse.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "mine");
            AssertRefused("уже містить інші файли", folder);
            File.Delete(Path.Combine(folder, "notes.txt"));
            // A product file changed after its hash was recorded is refused by name.
            PreviousInstall(); File.AppendAllText(Path.Combine(folder, "BrainDeck.exe"), " changed");
            AssertRefused("Файл BrainDeck.exe змінено", folder);
            PreviousInstall();
            // A clean earlier install whose registry InstallLocation points somewhere else is
            // refused too.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Product.RegistryKey)) key.SetValue("InstallLocation", temp);
            try
            {
                AssertRefused("належить іншому встановленню", folder);
                // The key still holds only the value the test wrote, so the refusal wrote nothing
                // to the registry.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Product.RegistryKey)) Assert.Equal(new[] { "InstallLocation" }, key.GetValueNames());
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(Product.RegistryKey, false); }
        }

        [Fact]
        public void AFailedStepPutsBackWhatWasThere()
        {
            // Mono has no COM, so the shortcut step fails after the files are in place.
            Assert.Throws<NotImplementedException>(() => Installer.Install(false));
            // On a fresh machine the failed install removes the folder it created.
            Assert.False(Directory.Exists(Product.InstallPath));
            string before = Snapshot(PreviousInstall());
            Assert.Throws<NotImplementedException>(() => Installer.Install(false));
            // Over an earlier install, the failure restores its files exactly and leaves no
            // uninstall registry key.
            Assert.Equal(before, Snapshot(Product.InstallPath));
            Assert.Null(Registry.CurrentUser.OpenSubKey(Product.RegistryKey));
        }

        [Fact]
        public void UninstallHandsTheEmbeddedScriptOverOnlyForAnInstalledFolder()
        {
            string folder = Product.InstallPath, uninstall = Path.Combine(folder, "Uninstall.exe");
            Assert.Equal(0, Run("mono", Setup, "--extract-only", folder));
            // With no marker file, the uninstaller exits 1 without extracting anything.
            Assert.Equal(1, Run("mono", uninstall, "--quiet"));
            Assert.Empty(Directory.GetDirectories(temp, "BrainDeck-uninstall-*"));
            File.WriteAllText(Path.Combine(folder, Product.MarkerName), "{\"product\":\"BrainDeck\"}");
            Assert.Equal(1, Run("mono", uninstall, "--quiet")); // Windows PowerShell is not there to start
            // Single also checks that exactly one handover folder was made before PowerShell
            // failed to start.
            Assert.Equal(Product.Resource("uninstall.ps1"), File.ReadAllBytes(Path.Combine(Directory.GetDirectories(temp, "BrainDeck-uninstall-*").Single(), "uninstall.ps1")));
        }

        [Fact]
        public void FindBrowserTakesEdgeFirstAndTheAppPathsEntryFirst()
        {
            // Nothing is installed in the fresh data folder, so the lookup finds no browser and
            // StartInfo rejects null.
            Assert.Null(BrowserLauncher.FindBrowser());
            Assert.Contains("лише Microsoft Edge або Google Chrome", Assert.Throws<ArgumentException>(() => BrowserLauncher.StartInfo(null)).Message);
            Func<string, string> touch = path => { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, ""); return path; };
            string chrome = touch(Path.Combine(temp, "Google", "Chrome", "Application", "chrome.exe"));
            Assert.Equal(chrome, BrowserLauncher.FindBrowser());
            const string appPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe";
            string registered = touch(Path.Combine(temp, "Chromium", "chrome.exe"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(appPaths)) key.SetValue(null, registered);
            try
            {
                // A registered App Paths entry beats the per-user Chrome folder.
                Assert.Equal(registered, BrowserLauncher.FindBrowser());
                string edge = touch(Path.Combine(temp, "Microsoft", "Edge", "Application", "msedge.exe"));
                // Edge wins over both Chrome locations and gets its own edge-profile folder.
                Assert.Equal(edge, BrowserLauncher.FindBrowser());
                Assert.Equal(Path.Combine(temp, "BrainDeck", "edge-profile"), BrowserLauncher.ProfilePath(edge));
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(appPaths, false); }
        }

        [Fact]
        public void QuoteKeepsSpacesQuotesAndTrailingBackslashesForTheWindowsCommandLine()
        {
            Assert.Equal("\"C:\\Program Files\\BrainDeck\\Uninstall.exe\"", Product.Quote(@"C:\Program Files\BrainDeck\Uninstall.exe"));
            // A trailing backslash is doubled, so it cannot escape the closing quote.
            Assert.Equal("\"C:\\Users\\Ім'я\\\\\"", Product.Quote(@"C:\Users\Ім'я\"));
            Assert.Equal("\"say \\\"hi\\\"\"", Product.Quote("say \"hi\""));
            // Traced: for a\"b, the backslash before the quote becomes two and the quote becomes
            // \", giving "a\\\"b".
            Assert.Equal("\"a\\\\\\\"b\"", Product.Quote("a\\\"b"));
        }
    }
}
