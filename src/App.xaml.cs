using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace MGSILauncher
{
    /// <summary>
    /// Opens the main window, or, started elevated by RetryAsAdmin, does one job of PatchWindow's
    /// in the game folder and ends.
    /// </summary>
    public partial class App : Application
    {
        private void Start(object sender, StartupEventArgs e)
        {
            if (e.Args.Length == 0)
            {
                new MainWindow().Show();
                return;
            }

            PatchWindow patchWindow = new PatchWindow();
            if (e.Args[0] == "--music-patch-mdx-unpack")
            {
                patchWindow.ExtractMusicPack();
            }
            else if (e.Args[0] == "--music-patch-exe-patch" && e.Args.Length > 1)
            {
                patchWindow.PopulatePatchesCollection(e.Args[1].Split(';'));
                patchWindow.PatchExe();
            }
            Shutdown();
        }

        /// <summary>
        /// Tries to create a file in the folder and removes it again.
        /// </summary>
        public static bool IsDirectoryWritable(string path, bool throwIfFails)
        {
            try
            {
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch
            {
                if (throwIfFails) { throw; }
                return false;
            }
        }

        /// <summary>
        /// Starts the launcher again with administrator rights; a declined prompt changes nothing.
        /// </summary>
        public static void RetryAsAdmin(string arguments, bool wait)
        {
            ProcessStartInfo info = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, arguments)
            {
                UseShellExecute = true,
                Verb = "runas"
            };

            try
            {
                Process process = Process.Start(info);
                if (wait) { process.WaitForExit(); }
            }
            catch (Win32Exception)
            {
                // The elevation prompt was declined.
            }
        }
    }
}
