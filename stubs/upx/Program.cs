// Stand-in for the UPX unpacker, which no package registry serves: called as `upx.exe -d "<file>"`,
// it says that it cannot unpack and leaves the file as it is.
using System;

namespace upx
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Error.WriteLine("upx: this build cannot unpack " + string.Join(" ", args));
            return 1;
        }
    }
}
