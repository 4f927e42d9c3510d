using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using Newtonsoft.Json;

namespace Selvilio.Utility
{
    /// <summary>
    /// Name and value pairs kept between runs as a JSON object in a file.
    /// </summary>
    public static class SavedSettings
    {
        public static void Save(string fileName, ImmutableDictionary<string, string> settings)
        {
            File.WriteAllText(fileName, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        /// <summary>
        /// Gives no values when the file does not exist yet, as on the first start.
        /// </summary>
        public static ImmutableDictionary<string, string> Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return ImmutableDictionary<string, string>.Empty;
            }

            var settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(fileName));
            return settings.ToImmutableDictionary();
        }
    }
}
