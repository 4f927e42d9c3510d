// Stand-in for the device's code loader: writes a package's parts into the in-memory device record
// of its port instead of a real device, reporting each part as the real loader would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CodeLoader;
using FirmwarePackages;

namespace CodeLoaderManagers
{
    public class UpdaterManager
    {
        /// <summary>
        /// Stands for no usable package: it has no port and an empty package.
        /// </summary>
        public static readonly UpdaterManager Invalid = new UpdaterManager(string.Empty, FirmwarePackage.Empty);

        private static readonly Dictionary<FirmwareCoreImageSlot, SectionType> SectionOfSlot =
            new Dictionary<FirmwareCoreImageSlot, SectionType>
            {
                {FirmwareCoreImageSlot.Base, SectionType.SelvilioCore},
                {FirmwareCoreImageSlot.Device, SectionType.BasebandRo},
                {FirmwareCoreImageSlot.Secondary, SectionType.BasebandSecMain},
                {FirmwareCoreImageSlot.Application, SectionType.ApplicationSecMain},
                {FirmwareCoreImageSlot.NonSecure, SectionType.ApplicationRo}
            };

        private readonly IProgress<CodeLoaderReport> _progress;
        private readonly SessionConnectionParameters _connectionParameters;
        private readonly EndpointBaudParameters _baudParameters;
        private readonly EndpointThrottlingParameters _throttlingParameters;

        /// <summary>
        /// Throws ArgumentException for a package with no core image.
        /// </summary>
        public UpdaterManager(string port, FirmwarePackage package, IProgress<CodeLoaderReport> progress,
                              SessionConnectionParameters connectionParameters, EndpointBaudParameters baudParameters,
                              EndpointThrottlingParameters throttlingParameters)
            : this(port, package)
        {
            if (package.Cores.IsEmpty)
            {
                throw new ArgumentException("The package holds no core image.", nameof(package));
            }
            _progress = progress;
            _connectionParameters = connectionParameters;
            _baudParameters = baudParameters;
            _throttlingParameters = throttlingParameters;
        }

        private UpdaterManager(string port, FirmwarePackage package)
        {
            Port = port;
            Package = package;
        }

        public string Port { get; set; }

        public FirmwarePackage Package { get; set; }

        /// <summary>
        /// Writes every core of the package, then its configuration and front-end configuration
        /// when it has them.
        /// </summary>
        public Task UpdateAll(ProgramPolicy policy)
        {
            return Update(policy, true);
        }

        /// <summary>
        /// Writes the cores of the package only.
        /// </summary>
        public Task UpdateCores(ProgramPolicy policy)
        {
            return Update(policy, false);
        }

        private async Task Update(ProgramPolicy policy, bool withConfiguration)
        {
            if (string.IsNullOrEmpty(Port))
            {
                throw new InvalidOperationException("No serial port is selected.");
            }

            var device = DeviceRecord.ForPort(Port);
            var parts = GetParts(withConfiguration);
            for (var i = 0; i < parts.Count; i++)
            {
                var section = parts[i].Key;
                var data = parts[i].Value;
                byte[] held;
                if (policy == ProgramPolicy.Incremental && device.TryGetValue(section, out held) && held.SequenceEqual(data))
                {
                    Report(section, SectionUpdateStatus.NotRequired, (i + 1) * 100 / parts.Count, "already loaded");
                    continue;
                }

                Report(section, SectionUpdateStatus.InProgress, i * 100 / parts.Count, "writing");
                // Lets the caller's thread show the report before the part is written.
                await Task.Yield();
                device[section] = data;
                Report(section, SectionUpdateStatus.Completed, (i + 1) * 100 / parts.Count, "written");
            }
        }

        private List<KeyValuePair<SectionType, byte[]>> GetParts(bool withConfiguration)
        {
            var parts = Package.Cores
                               .Select(c => new KeyValuePair<SectionType, byte[]>(SectionOfSlot[c.ImageSlot], c.Data))
                               .ToList();
            if (withConfiguration)
            {
                var configuration = Package.Configuration;
                if (configuration.KeysWithSetValue.Length > 0)
                {
                    var lines = configuration.KeysWithSetValue.Select(k => k + "=" + configuration.Values[k] + "\n");
                    parts.Add(new KeyValuePair<SectionType, byte[]>(SectionType.Configuration,
                                                                    Encoding.UTF8.GetBytes(string.Concat(lines))));
                }
                if (Package.FrontEndConfig.Length > 0)
                {
                    parts.Add(new KeyValuePair<SectionType, byte[]>(SectionType.FrontEndConfiguration, Package.FrontEndConfig));
                }
            }
            return parts;
        }

        private void Report(SectionType section, SectionUpdateStatus status, int percentage, string text)
        {
            _progress.Report(new CodeLoaderReport(string.Format("{0}: {1}", section, text), percentage,
                                                  new CodeLoaderStatus(section, status)));
        }
    }
}
