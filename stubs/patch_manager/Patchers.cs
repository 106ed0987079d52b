// Stand-in for the patch_manager library, which no package registry serves: only the members that
// the launcher calls. IpsPatcher applies an IPS file; PatchApplier applies patchers to a copy of a file.
using System.Collections.Generic;
using System.IO;
using System.Text;
using patch_manager.Common.Streams;

namespace patch_manager.Patchers
{
    public interface IPatcher
    {
        void Patch(Stream stream);
    }

    public class IpsPatcher : IPatcher
    {
        private readonly string PatchPath;

        public IpsPatcher(string patchPath)
        {
            PatchPath = patchPath;
        }

        /// <summary>
        /// Records are a 3-byte offset, a 2-byte size and that many bytes; a size of 0 marks a
        /// run-length record of a 2-byte count and the one byte to repeat. "EOF" ends the patch.
        /// </summary>
        public void Patch(Stream stream)
        {
            using (Stream patch = File.OpenRead(PatchPath))
            {
                if (Encoding.ASCII.GetString(patch.ReadBytes(5)) != "PATCH")
                {
                    throw new InvalidDataException(PatchPath + " is not an IPS patch.");
                }

                int offset;
                while ((offset = patch.ReadBigEndian(3)) != 0x454F46)
                {
                    int size = patch.ReadBigEndian(2);
                    byte[] data;
                    if (size == 0)
                    {
                        data = new byte[patch.ReadBigEndian(2)];
                        byte value = patch.ReadBytes(1)[0];
                        for (int i = 0; i < data.Length; i++) { data[i] = value; }
                    }
                    else
                    {
                        data = patch.ReadBytes(size);
                    }

                    stream.Position = offset;
                    stream.Write(data, 0, data.Length);
                }
            }
        }
    }
}

namespace patch_manager.Common.Streams
{
    public static class StreamReading
    {
        public static byte[] ReadBytes(this Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) { throw new EndOfStreamException(); }
                read += n;
            }
            return buffer;
        }

        public static int ReadBigEndian(this Stream stream, int bytes)
        {
            int value = 0;
            foreach (byte b in stream.ReadBytes(bytes)) { value = (value << 8) | b; }
            return value;
        }
    }
}

namespace patch_applier
{
    using patch_manager.Patchers;

    public static class PatchApplier
    {
        public static void Patch(List<IPatcher> patchers, string targetPath, string outputPath)
        {
            using (var memory = new MemoryStream())
            {
                using (Stream target = File.OpenRead(targetPath)) { target.CopyTo(memory); }
                foreach (IPatcher patcher in patchers) { patcher.Patch(memory); }
                File.WriteAllBytes(outputPath, memory.ToArray());
            }
        }
    }
}
