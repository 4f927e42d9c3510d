// Stand-in for the device's code loader: a boot check against the in-memory device record of a
// port instead of a real device restarting.
using System;
using System.Linq;
using System.Threading.Tasks;
using CodeLoader;

namespace CodeLoaderManagers
{
    public sealed class BootDetectionManager : IDisposable
    {
        public static readonly BootDetectionResult Success = new BootDetectionResult("The UE booted and verified its images.");

        /// <summary>
        /// The Application, Secondary and Device images, which the boot verifies.
        /// </summary>
        private static readonly SectionType[] VerifiedSections =
        {
            SectionType.ApplicationSecMain,
            SectionType.BasebandSecMain,
            SectionType.BasebandRo
        };

        private readonly string _port;

        public BootDetectionManager(string port)
        {
            _port = port;
        }

        /// <summary>
        /// Success when the device on the port holds every verified image, else a result naming
        /// the missing ones.
        /// </summary>
        public Task<BootDetectionResult> ListenForSuccessfulBootImageVerification(TimeSpan timeout, Action<string> progress)
        {
            var device = DeviceRecord.ForPort(_port);
            var missing = VerifiedSections.Where(s => !device.ContainsKey(s)).ToArray();
            return Task.FromResult(missing.Length == 0
                                       ? Success
                                       : new BootDetectionResult(string.Format("The UE on {0} did not verify; it lacks {1}",
                                                                               _port, string.Join(", ", missing))));
        }

        public void Dispose()
        {
        }
    }

    public class BootDetectionResult
    {
        public BootDetectionResult(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
