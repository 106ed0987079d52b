using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MGSILauncher
{
    /// <summary>
    /// Where the game's files and the launcher's copies of them live. The launcher runs from the
    /// game's folder.
    /// </summary>
    public static class GameFiles
    {
        public static string LauncherDir { get { return Path.GetDirectoryName(typeof(GameFiles).Assembly.Location); } }
        public static bool IsGog { get { return Directory.EnumerateFiles(LauncherDir, "goggame-*.info").Any(); } }
        public static string BackupDir { get { return Path.Combine(MGSIConfig.ConfigDir, "Backup"); } }
        public static string MdxDir { get { return Path.Combine(LauncherDir, "MDX"); } }
        public static string SaveDir { get { return Path.Combine(LauncherDir, "savedata"); } }
        public static string LauncherSaveDir { get { return Path.Combine(MGSIConfig.ConfigDir, "Saves"); } }

        public static void CheckBackupDir()
        {
            Directory.CreateDirectory(BackupDir);
        }

        /// <summary>
        /// Writes the embedded resource of that name to path; an existing file stays unless
        /// overwrite is true.
        /// </summary>
        public static void CopyResource(string name, string path, bool overwrite)
        {
            if (!overwrite && File.Exists(path)) { return; }

            using (Stream resource = typeof(GameFiles).Assembly.GetManifestResourceStream(name))
            using (Stream file = File.Create(path))
            {
                resource.CopyTo(file);
            }
        }

        public static void OpenInExplorer(string path)
        {
            Process.Start("explorer.exe", "\"" + path + "\"");
        }
    }
}
