using System.Linq;
using System.Reflection;

namespace CustomAssemblyAttributes
{
    /// <summary>
    /// Build information of an assembly: its product name and informational version, and the
    /// AssemblyMetadata entries that the program's build stamps into it.
    /// </summary>
    public class AssemblyBuildInfo
    {
        private const string ReleaseConfiguration = "Release";
        private readonly string _buildConfiguration;

        private AssemblyBuildInfo(Assembly assembly)
        {
            ProgramName = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
            Version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                      ?? assembly.GetName().Version.ToString();
            CodeCommit = GetMetadata(assembly, "CodeCommit");
            CodeBranch = GetMetadata(assembly, "CodeBranch");
            BuildDateTime = GetMetadata(assembly, "BuildDateTime");
            BuildMachine = GetMetadata(assembly, "BuildMachine");
            _buildConfiguration = GetMetadata(assembly, "BuildConfiguration");
        }

        /// <summary>
        /// The build information of the entry assembly, the program that is running.
        /// </summary>
        public static AssemblyBuildInfo CurrentExecutable { get; } = new AssemblyBuildInfo(Assembly.GetEntryAssembly());

        public string ProgramName { get; }

        public string Version { get; }

        public string CodeCommit { get; }

        public string CodeBranch { get; }

        public string BuildDateTime { get; }

        public string BuildMachine { get; }

        /// <summary>
        /// Program name and version, followed by the release status text when there is one.
        /// </summary>
        public string TitleTextForUi
        {
            get
            {
                var status = GetReleaseStatusText();
                var title = string.Format("{0} {1}", ProgramName, Version);
                return string.IsNullOrEmpty(status) ? title : string.Format("{0} - {1}", title, status);
            }
        }

        /// <summary>
        /// Empty for a Release build; any other build is marked as a development build.
        /// </summary>
        public string GetReleaseStatusText()
        {
            return _buildConfiguration == ReleaseConfiguration
                       ? string.Empty
                       : "Development build, not for release";
        }

        /// <summary>
        /// The value of the named AssemblyMetadata entry, or an empty text when the build did not
        /// stamp it.
        /// </summary>
        private static string GetMetadata(Assembly assembly, string key)
        {
            return assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                           .FirstOrDefault(a => a.Key == key)?.Value ?? string.Empty;
        }
    }
}
