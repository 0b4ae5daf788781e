/*
 * Checks ZipUtil on a temporary folder with its own GUID name. One test zips a tree holding a
 * subfolder and an empty folder with a password, then unzips it. The other builds by hand an
 * archive whose entry points above the output folder. Dispose removes the folder after each test.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace AlphaControlAgent.Tests
{
    public class ZipUtilTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        /// <summary>
        /// xUnit creates one instance per test and disposes it afterwards, so each test gets and
        /// removes its own root.
        /// </summary>
        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void ZipsAndUnzipsWithAPassword()
        {
            string input = Path.Combine(root, "package");
            Directory.CreateDirectory(Path.Combine(input, "sub"));
            // The empty folder adds no file, so the count checked below stays at two.
            Directory.CreateDirectory(Path.Combine(input, "empty"));
            File.WriteAllText(Path.Combine(input, "a.txt"), "first");
            File.WriteAllText(Path.Combine(input, "sub", "b.txt"), "second");
            // The archive is written inside the folder being zipped.
            string zip = Path.Combine(input, "package.zip");
            string output = Path.Combine(root, "out");

            ZipUtil.ZipFiles(input, "package.zip", "secret");
            ZipUtil.ZipFiles(input, "package.zip", "secret"); // the first archive is not zipped into the second

            // A wrong password gives false rather than throwing. With a last argument of false the
            // archive is kept, so the next call can still use it.
            Assert.False(ZipUtil.UnZipFiles(zip, output, "wrong", false));
            Assert.True(ZipUtil.UnZipFiles(zip, output, "secret", true));
            // Only a.txt and b.txt come out: the archive holds neither the empty folder's files
            // nor an earlier archive.
            Assert.Equal(2, Directory.GetFiles(output, "*", SearchOption.AllDirectories).Length);
            // Entries sit under a folder named after the zipped directory, here "package".
            Assert.Equal("first", File.ReadAllText(Path.Combine(output, "package", "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(output, "package", "sub", "b.txt")));
            // A last argument of true removed the archive after extracting it.
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void EntriesOutsideTheOutputFolderAreSkipped()
        {
            Directory.CreateDirectory(root);
            string zip = Path.Combine(root, "evil.zip");
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zip)))
            {
                // Joined to the output folder, this name would land in root, above "out". A null
                // password below reads this archive, which was written without encryption.
                zipStream.PutNextEntry(new ZipEntry("../outside.txt"));
                zipStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }

            ZipUtil.UnZipFiles(zip, Path.Combine(root, "out"), null, false);

            // The search covers all of root, so the file must not appear anywhere, not just
            // outside "out".
            Assert.Empty(Directory.GetFiles(root, "outside.txt", SearchOption.AllDirectories));
        }
    }
}
