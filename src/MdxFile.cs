namespace MGSILauncher
{
    /// <summary>
    /// A music track of the MDX folder and the MD5 hash it has once the music pack is unpacked.
    /// </summary>
    public class MdxFile
    {
        public string Filename { get; set; }
        public string PatchedHash { get; set; }
        public string CurrentHash { get; set; }
        public bool Patched { get; set; }

        public MdxFile(string filename, string patchedHash)
        {
            Filename = filename;
            PatchedHash = patchedHash;
        }
    }
}
