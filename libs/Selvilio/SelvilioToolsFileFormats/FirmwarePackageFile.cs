/*
 * Turns a .fwpkg file into a FirmwarePackage. ReadPackage checks that the file exists and opens it
 * as a ZIP archive. It then looks up one entry for each image slot, followed by the configuration,
 * front-end and About entries, and puts an empty value in place of any entry that is absent. The
 * configuration text goes through ParseConfiguration before it becomes a FirmwareConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FirmwarePackages;

namespace SelvilioToolsFileFormats
{
    /// <summary>
    /// Reads .fwpkg files: ZIP archives with one entry per core image named after its slot
    /// (Base.bin, Device.bin, ...), and optional about.txt, configuration.txt (key=value lines)
    /// and frontend.bin.
    /// </summary>
    public static class FirmwarePackageFile
    {
        private const string AboutEntry = "about.txt";
        private const string ConfigurationEntry = "configuration.txt";
        private const string FrontEndConfigEntry = "frontend.bin";

        /// <summary>
        /// Throws FileNotFoundException for a missing file and InvalidDataException for one that
        /// is not a ZIP archive, each with a message that says so.
        /// </summary>
        public static FirmwarePackage ReadPackage(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(string.Format("The firmware package {0} does not exist.", path), path);
            }

            // Only InvalidDataException is wrapped with the path; ZipArchive throws it for a file
            // that is not a ZIP archive, and other failures, such as IO errors, pass out
            // unchanged.
            try
            {
                // Every entry is read inside this block because entry streams rely on the open
                // archive, and disposing the archive also closes the file stream.
                using (var archive = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
                {
                    // Slots are tried in enum order, so Cores follows that order (Base, Device,
                    // Secondary, Application, NonSecure) whatever order the archive holds them in;
                    // a slot with no entry gives no core at all, not an empty one.
                    var cores = Enum.GetValues(typeof (FirmwareCoreImageSlot))
                                    .Cast<FirmwareCoreImageSlot>()
                                    .Select(slot => new {Slot = slot, Entry = archive.GetEntry(slot + ".bin")})
                                    .Where(core => core.Entry != null)
                                    .Select(core => new FirmwareCore(core.Slot, ReadBytes(core.Entry)))
                                    .ToImmutableArray();
                    var configurationEntry = archive.GetEntry(ConfigurationEntry);
                    var configuration = configurationEntry == null
                                            ? FirmwareConfiguration.Empty
                                            : new FirmwareConfiguration(ParseConfiguration(ReadText(configurationEntry)));
                    var frontEndEntry = archive.GetEntry(FrontEndConfigEntry);
                    var aboutEntry = archive.GetEntry(AboutEntry);
                    return new FirmwarePackage(cores,
                                               configuration,
                                               frontEndEntry == null ? new byte[0] : ReadBytes(frontEndEntry),
                                               aboutEntry == null ? string.Empty : ReadText(aboutEntry));
                }
            }
            catch (InvalidDataException ex)
            {
                throw new InvalidDataException(
                    string.Format("{0} is not a firmware package (a ZIP archive): {1}", path, ex.Message), ex);
            }
        }

        /// <summary>
        /// One key=value pair a line; blank lines are skipped and a line without '=' is a key
        /// with an empty value.
        /// </summary>
        private static ImmutableDictionary<string, string> ParseConfiguration(string text)
        {
            var values = new Dictionary<string, string>();
            // Splitting on '\n' and then trimming also strips the '\r' of Windows line ends, so "a
            // = 1\r" gives key "a" with value "1".
            foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var separator = line.IndexOf('=');
                // Only the first '=' separates, so "url=x=y" gives the value "x=y". A line without
                // '=', such as "flag", gives an empty value, which FirmwareConfiguration treats as
                // not set. A later line with the same key overwrites the earlier one.
                var key = separator < 0 ? line : line.Substring(0, separator).Trim();
                values[key] = separator < 0 ? string.Empty : line.Substring(separator + 1).Trim();
            }
            return values.ToImmutableDictionary();
        }

        private static byte[] ReadBytes(ZipArchiveEntry entry)
        {
            using (var stream = entry.Open())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static string ReadText(ZipArchiveEntry entry)
        {
            // StreamReader reads the text as UTF-8 unless the entry starts with a byte order mark
            // that names another encoding.
            using (var reader = new StreamReader(entry.Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
