using System;
using System.IO;

namespace MGSILauncher
{
    public static class MGSIConfig
    {
        /// <summary>
        /// The launcher's data folder in the user's application data, created when missing.
        /// </summary>
        public static string ConfigDir
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MGSILauncher");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
