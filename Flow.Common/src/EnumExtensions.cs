using System;
using System.ComponentModel;
using Flow.Common.UserPreferences;

namespace Flow.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The Description attribute's text, or the member name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            DescriptionAttribute d = EnumHelper.GetAttribute<DescriptionAttribute>(value);
            return d == null ? value.ToString() : d.Description;
        }
    }
}
