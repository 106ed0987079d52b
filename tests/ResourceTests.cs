using System;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using MGSILauncher;
using Xunit;

namespace MGSILauncher.Tests
{
    public class ResourceTests
    {
        private static readonly string Shipped = AppDomain.CurrentDomain.BaseDirectory;

        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Theory]
        [InlineData("Resources/mgsi-music-a9.ips")]
        [InlineData("Resources/mgsi-cheatequip.ips")]
        [InlineData("Resources/mgsi-nomouseinput.ips")]
        [InlineData("Resources/mgsi-nomousecapture-mgsi-a1.ips")]
        [InlineData("Resources/mgsi-nomousecapture-ddraw-a1.ips")]
        [InlineData("upx.exe")]
        public void CopyResourceWritesTheShippedFileOverAnOlderOne(string shippedFile)
        {
            string path = Path.Combine(TempDir(), Path.GetFileName(shippedFile));
            File.WriteAllText(path, "an older file");

            GameFiles.CopyResource(Path.GetFileName(shippedFile), path, true);

            Assert.Equal(File.ReadAllBytes(Path.Combine(Shipped, shippedFile)), File.ReadAllBytes(path));
        }

        [Fact]
        public void ShippedSavePackUnpacksToVersionAndCollection()
        {
            string dir = TempDir();
            string archive = Path.Combine(dir, "MGSILauncherSaves.tar.gz");
            string saves = Path.Combine(dir, "Saves");
            GameFiles.CopyResource("MGSILauncherSaves.tar.gz", archive, true);

            // As SavesWindow.ExtractTGZ unpacks it.
            using (Stream inStream = File.OpenRead(archive))
            using (Stream gzipStream = new GZipInputStream(inStream))
            {
                TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzipStream);
                tarArchive.ExtractContents(saves);
                tarArchive.Close();
            }

            Assert.True(int.TryParse(File.ReadAllText(Path.Combine(saves, "version")), out int version));
            Assert.Equal(2, version);
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(saves, "Placeholder", "Blank")));
        }
    }
}
