// Stand-in for the device: what was written to it, kept in memory per port.
using System.Collections.Concurrent;
using CodeLoader;

namespace CodeLoaderManagers
{
    internal static class DeviceRecord
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<SectionType, byte[]>> Devices =
            new ConcurrentDictionary<string, ConcurrentDictionary<SectionType, byte[]>>();

        /// <summary>
        /// The parts written to the device on this port, with their bytes.
        /// </summary>
        public static ConcurrentDictionary<SectionType, byte[]> ForPort(string port)
        {
            return Devices.GetOrAdd(port, _ => new ConcurrentDictionary<SectionType, byte[]>());
        }
    }
}
