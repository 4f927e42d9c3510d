using System.Text;

namespace FirmwarePackages
{
    public static class FirmwarePackageDisplay
    {
        /// <summary>
        /// A text for people: the About text, each core's slot and size, the configuration keys
        /// that are set and the size of the front-end configuration.
        /// </summary>
        public static string GetPackageDescription(FirmwarePackage package)
        {
            if (package == FirmwarePackage.Empty)
            {
                return "No firmware package loaded.";
            }

            var description = new StringBuilder();
            description.AppendLine(package.About);
            foreach (var core in package.Cores)
            {
                description.AppendLine(string.Format("{0} image: {1} bytes", core.ImageSlot, core.Data.Length));
            }
            var keys = package.Configuration.KeysWithSetValue;
            description.AppendLine("Configuration: " + (keys.IsEmpty ? "none" : string.Join(", ", keys)));
            description.Append(string.Format("Front-end configuration: {0} bytes", package.FrontEndConfig.Length));
            return description.ToString();
        }
    }
}
