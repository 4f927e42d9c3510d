namespace Selvilio.UEUpdaterUI.Entities
{
    /// <summary>
    /// The parts of a firmware package that are shown and written one by one.
    /// </summary>
    public enum CodeCategoryType
    {
        SelvilioCore,
        BasebandSecMain,
        BasebandRo,
        ApplicationSecMain,
        ApplicationRo,
        Configuration,
        FrontEndConfiguration
    }
}
