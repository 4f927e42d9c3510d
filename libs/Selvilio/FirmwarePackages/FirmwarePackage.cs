using System.Collections.Immutable;
using System.Linq;

namespace FirmwarePackages
{
    /// <summary>
    /// The contents of a firmware package: its core images, configuration, front-end
    /// configuration and About text.
    /// </summary>
    public class FirmwarePackage
    {
        public static readonly FirmwarePackage Empty =
            new FirmwarePackage(ImmutableArray<FirmwareCore>.Empty, FirmwareConfiguration.Empty, new byte[0], string.Empty);

        public FirmwarePackage(ImmutableArray<FirmwareCore> cores, FirmwareConfiguration configuration,
                               byte[] frontEndConfig, string about)
        {
            Cores = cores;
            Configuration = configuration;
            FrontEndConfig = frontEndConfig;
            About = about;
        }

        public ImmutableArray<FirmwareCore> Cores { get; }

        public FirmwareConfiguration Configuration { get; }

        public byte[] FrontEndConfig { get; }

        public string About { get; }

        /// <summary>
        /// The core for the slot, or a core with empty data when the package has none for it.
        /// </summary>
        public FirmwareCore GetCoreOfType(FirmwareCoreImageSlot imageSlot)
        {
            return Cores.FirstOrDefault(c => c.ImageSlot == imageSlot) ?? new FirmwareCore(imageSlot, new byte[0]);
        }
    }
}
