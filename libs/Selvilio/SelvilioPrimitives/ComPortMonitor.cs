using System;
using System.Collections.Immutable;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Linq;

namespace SelvilioPrimitives
{
    /// <summary>
    /// Watches the serial ports present on this machine.
    /// </summary>
    public static class ComPortMonitor
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Polls the port list about once a second and emits it whenever it changes; the first
        /// poll always emits.
        /// </summary>
        public static IObservable<ImmutableArray<string>> ComPortsObservable { get; } =
            Observable.Interval(PollInterval)
                      .Select(_ => GetComPorts())
                      .DistinctUntilChanged(ports => string.Join("\0", ports));

        /// <summary>
        /// The serial port names present now, sorted ordinally.
        /// </summary>
        public static ImmutableArray<string> GetComPorts()
        {
            return SerialPort.GetPortNames().OrderBy(p => p, StringComparer.Ordinal).ToImmutableArray();
        }
    }
}
