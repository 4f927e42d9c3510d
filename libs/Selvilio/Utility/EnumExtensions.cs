using System;
using System.ComponentModel;
using System.Reflection;

namespace Selvilio.Utility
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the value's [Description] attribute, or the value's name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var name = value.ToString();
            var description = value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? name;
        }
    }
}
