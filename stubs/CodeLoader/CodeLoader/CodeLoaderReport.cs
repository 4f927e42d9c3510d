// Stand-in for the device's code loader: the progress reports of an update.
namespace CodeLoader
{
    /// <summary>
    /// One progress report of an update, with the state of the part it concerns, if any.
    /// </summary>
    public class CodeLoaderReport
    {
        public CodeLoaderReport(string description, int? percentage, CodeLoaderStatus codeLoaderStatus)
        {
            Description = description;
            HasPercentage = percentage.HasValue;
            Percentage = percentage.GetValueOrDefault();
            CodeLoaderStatus = codeLoaderStatus;
        }

        public string Description { get; }

        public bool HasPercentage { get; }

        public int Percentage { get; }

        public CodeLoaderStatus CodeLoaderStatus { get; }
    }

    public class CodeLoaderStatus
    {
        public CodeLoaderStatus(SectionType sectionType, SectionUpdateStatus sectionUpdateStatus)
        {
            SectionType = sectionType;
            SectionUpdateStatus = sectionUpdateStatus;
        }

        public SectionType SectionType { get; }

        public SectionUpdateStatus SectionUpdateStatus { get; }
    }

    /// <summary>
    /// The parts of the device that an update writes.
    /// </summary>
    public enum SectionType
    {
        SelvilioCore,
        BasebandSecMain,
        BasebandRo,
        ApplicationSecMain,
        ApplicationRo,
        Configuration,
        FrontEndConfiguration
    }

    public enum SectionUpdateStatus
    {
        Ready,
        NotRequired,
        InProgress,
        Completed,
        Failed
    }
}
