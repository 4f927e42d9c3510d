/*
 * Keeps a package's configuration pairs and, once at construction, works out the keys whose value
 * is non-empty, so readers such as the package description need not filter the values themselves.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace FirmwarePackages
{
    /// <summary>
    /// The configuration settings of a package. A key with an empty value is not set.
    /// </summary>
    public class FirmwareConfiguration
    {
        public static readonly FirmwareConfiguration Empty =
            new FirmwareConfiguration(ImmutableDictionary<string, string>.Empty);

        public FirmwareConfiguration(ImmutableDictionary<string, string> values)
        {
            Values = values;
            // Keys are sorted ordinally, so "B" comes before "a"; a key whose value is "" or null
            // is left out.
            KeysWithSetValue = values.Where(v => !string.IsNullOrEmpty(v.Value))
                                     .Select(v => v.Key)
                                     .OrderBy(k => k, StringComparer.Ordinal)
                                     .ToImmutableArray();
        }

        public ImmutableDictionary<string, string> Values { get; }

        public ImmutableArray<string> KeysWithSetValue { get; }
    }
}
