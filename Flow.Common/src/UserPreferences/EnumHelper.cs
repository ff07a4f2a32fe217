using System;
using System.Linq;

namespace Flow.Common.UserPreferences
{
    public static class EnumHelper
    {
        /// <summary>
        /// The attribute of type T on the enum member, or null.
        /// </summary>
        public static T GetAttribute<T>(Enum value) where T : Attribute
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return member == null ? null : (T)Attribute.GetCustomAttribute(member, typeof(T));
        }
    }
}
