using System.Collections.Generic;

namespace MGSILauncher
{
    /// <summary>
    /// An IPS patch from the embedded resources, applied to Target in the game folder.
    /// </summary>
    public class AvailablePatch
    {
        public string Filename { get; set; }
        public string Description { get; set; }
        public string Target { get; set; } = "mgsi.exe";
        // Applied together with this patch, each to its own target.
        public List<AvailablePatch> ExtraPatches { get; set; } = new List<AvailablePatch>();
        // Follows the patch's check box in the patch drop-down.
        public bool Enabled { get; set; }
    }
}
