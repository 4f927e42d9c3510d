/*
 * These tests cover reading firmware package files and describing them. Each test writes a zip
 * archive of named entries to a temporary path, reads it with FirmwarePackageFile.ReadPackage and
 * checks the resulting FirmwarePackage. xUnit makes a new instance of the class for each test, so
 * every test gets its own path, and Dispose deletes that file afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FirmwarePackages;
using SelvilioToolsFileFormats;
using Xunit;

namespace Selvilio.Tests
{
    public class FirmwarePackageTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's archive apart from the others; nothing is
        /// written to this path until a test does so.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fwpkg");

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so this also succeeds after the
            // missing-file test, which never creates one.
            File.Delete(_path);
        }

        /// <summary>
        /// Creates the archive at _path with one entry per name and bytes, in the given order;
        /// ZipArchiveMode.Create refuses an existing file, so call this at most once per test.
        /// </summary>
        private void WritePackage(params (string Name, byte[] Data)[] entries)
        {
            using (var archive = ZipFile.Open(_path, ZipArchiveMode.Create))
            {
                foreach (var (name, data) in entries)
                {
                    using (var stream = archive.CreateEntry(name).Open())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
        }

        [Fact]
        public void ReadPackage_ReadsCoresConfigurationAboutAndFrontEnd()
        {
            // Entries named after slots become cores; configuration.txt mixes a normal key, a key
            // with an empty value, a CRLF ending, a blank line and spaces around the equals sign.
            WritePackage(("Base.bin", new byte[] {1, 2, 3}),
                         ("Application.bin", new byte[] {4, 5}),
                         ("about.txt", Encoding.UTF8.GetBytes("Release 7")),
                         ("configuration.txt", Encoding.UTF8.GetBytes("band=3\nempty=\r\n\npower = 20\n")),
                         ("frontend.bin", new byte[] {9, 9, 9, 9}));

            var package = FirmwarePackageFile.ReadPackage(_path);

            // Only Base and Application entries were written, so exactly these two cores are
            // expected, in the order they were added.
            Assert.Equal(new[] {FirmwareCoreImageSlot.Base, FirmwareCoreImageSlot.Application},
                         package.Cores.Select(c => c.ImageSlot));
            Assert.Equal(new byte[] {1, 2, 3}, package.GetCoreOfType(FirmwareCoreImageSlot.Base).Data);
            // The archive has no Device entry, so GetCoreOfType falls back to a core with empty
            // data.
            Assert.Empty(package.GetCoreOfType(FirmwareCoreImageSlot.Device).Data);
            // "empty=" is expected to give no key with a set value, and the spaced "power = 20" is
            // expected to give the key power.
            Assert.Equal(new[] {"band", "power"}, package.Configuration.KeysWithSetValue);
            Assert.Equal("Release 7", package.About);
            Assert.Equal(4, package.FrontEndConfig.Length);
        }

        [Fact]
        public void ReadPackage_ThrowsForFileThatIsNotAPackage()
        {
            // Plain text is not a zip archive, so ReadPackage is expected to refuse it.
            File.WriteAllText(_path, "not an archive");

            var ex = Assert.Throws<InvalidDataException>(() => FirmwarePackageFile.ReadPackage(_path));
            Assert.Contains("not a firmware package", ex.Message);
        }

        [Fact]
        public void ReadPackage_ThrowsForMissingFile()
        {
            // Nothing was written to _path in this test, so the file does not exist.
            var ex = Assert.Throws<FileNotFoundException>(() => FirmwarePackageFile.ReadPackage(_path));
            Assert.Contains("does not exist", ex.Message);
        }

        [Fact]
        public void GetPackageDescription_TellsEmptyPackageAndDescribesLoadedOne()
        {
            // No frontend.bin entry is written, so the description is expected to report 0
            // front-end bytes.
            WritePackage(("Device.bin", new byte[10]),
                         ("about.txt", Encoding.UTF8.GetBytes("Field build")),
                         ("configuration.txt", Encoding.UTF8.GetBytes("band=3")));

            var description = FirmwarePackageDisplay.GetPackageDescription(FirmwarePackageFile.ReadPackage(_path));

            // GetPackageDescription checks for Empty by reference, so this passes the shared Empty
            // instance itself.
            Assert.Equal("No firmware package loaded.", FirmwarePackageDisplay.GetPackageDescription(FirmwarePackage.Empty));
            Assert.Contains("Field build", description);
            Assert.Contains("Device image: 10 bytes", description);
            Assert.Contains("Configuration: band", description);
            Assert.Contains("Front-end configuration: 0 bytes", description);
        }
    }
}
