/*
 * The states of one part's update; GetEnumDescription gives each value's Description text, such as
 * "In progress" for InProgress.
 */
using System.ComponentModel;

namespace Selvilio.UEUpdaterUI.Entities
{
    public enum StatusMessage
    {
        [Description("Idle")]
        Idle,
        [Description("Warning")]
        Warning,
        [Description("In progress")]
        InProgress,
        [Description("Completed")]
        Completed,
        [Description("Failed")]
        Failed,
        [Description("Already loaded")]
        AlreadyLoaded
    }
}
