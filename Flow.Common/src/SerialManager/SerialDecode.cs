/*
 * Attaches display metadata (an icon file name and two flags) to feature enum members through
 * SerialEnumInfoAttribute, and exposes it as extension methods on the three feature enums of
 * SerialEnum. Each method looks up the attribute on the given value with EnumHelper.GetAttribute
 * and returns one of its properties, so every enum gets the same three lookups.
 */
using System;
using System.Web;
using System.Web.UI;
using Flow.Common.UserPreferences;

namespace Flow.Common.SerialManager
{
    /// <summary>
    /// Each lookup is written once per enum type instead of once over Enum, so another feature enum
    /// needs its own Icon, CanBeDisabled and CanBeDefault methods added here.
    /// </summary>
    public static class SerialEnumExtensions
    {
        /// <summary>
        /// Returns the icon file name given to the attribute's constructor.
        /// </summary>
        public static string GetIcon(this SerialEnum.ST2Features e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.Icon;
        }

        public static bool GetCanBeDisabled(this SerialEnum.ST2Features e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.CanBeDisabled;
        }

        public static bool GetCanBeDefault(this SerialEnum.ST2Features e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.CanBeDefault;
        }

        public static string GetIcon(this SerialEnum.TalmeviaFeatures e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.Icon;
        }

        public static bool GetCanBeDisabled(this SerialEnum.TalmeviaFeatures e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.CanBeDisabled;
        }

        public static bool GetCanBeDefault(this SerialEnum.TalmeviaFeatures e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.CanBeDefault;
        }

        public static string GetIcon(this SerialEnum.ElectorFeatures e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.Icon;
        }

        public static bool GetCanBeDisabled(this SerialEnum.ElectorFeatures e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.CanBeDisabled;
        }

        public static bool GetCanBeDefault(this SerialEnum.ElectorFeatures e)
        {
            SerialEnumInfoAttribute attribute = EnumHelper.GetAttribute<SerialEnumInfoAttribute>(e);
            return attribute.CanBeDefault;
        }
    }

    /// <summary>
    /// The constructor is internal, so only code in this assembly can apply the attribute. When
    /// only the icon name is given, both flags default to true.
    /// </summary>
    public class SerialEnumInfoAttribute : Attribute
    {
        // Constructor
        internal SerialEnumInfoAttribute(string iconFileName, bool canDisable = true, bool canDefault = true)
        {
            Icon = iconFileName;
            CanBeDisabled = canDisable;
            CanBeDefault = canDefault;
        }

        // Properties
        public string Icon { get; private set; }
        /// <summary>
        /// With private setters, all three values stay fixed once the attribute is constructed.
        /// </summary>
        public bool CanBeDisabled { get; private set; }
        public bool CanBeDefault { get; private set; }
    }
}
