// Stand-in for the device's code loader: connection settings that the updater holds and the
// in-memory device does not need.
using System;

namespace CodeLoaderManagers
{
    public class SessionConnectionParameters
    {
        public static readonly SessionConnectionParameters Default =
            new SessionConnectionParameters(ConnectionMode.OneShot, TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(100));

        private readonly ConnectionMode _mode;
        private readonly TimeSpan _pollInterval;

        public SessionConnectionParameters(ConnectionMode mode, TimeSpan timeout, TimeSpan pollInterval)
        {
            _mode = mode;
            Timeout = timeout;
            _pollInterval = pollInterval;
        }

        public enum ConnectionMode
        {
            OneShot
        }

        public TimeSpan Timeout { get; }
    }

    public class EndpointBaudParameters
    {
        public static readonly EndpointBaudParameters Default = new EndpointBaudParameters(true);
        public static readonly EndpointBaudParameters ForbidRateSwitch = new EndpointBaudParameters(false);

        private readonly bool _allowRateSwitch;

        private EndpointBaudParameters(bool allowRateSwitch)
        {
            _allowRateSwitch = allowRateSwitch;
        }
    }

    public class EndpointThrottlingParameters
    {
        public static readonly EndpointThrottlingParameters Unthrottled = new EndpointThrottlingParameters();

        private EndpointThrottlingParameters()
        {
        }
    }

    public enum ProgramPolicy
    {
        /// <summary>
        /// Parts that the device already holds are not written again.
        /// </summary>
        Incremental
    }
}
