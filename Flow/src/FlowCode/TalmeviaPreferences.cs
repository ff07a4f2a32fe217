/*
 * Declares the Talmevia preference group and the default of each key, with a label and a
 * description. A static wrapper answers each typed lookup by building a new group object with
 * reset false. Refresh builds one with reset true and discards it, so any reload happens in the
 * base constructor. The spell check provider is put together from three of these preferences.
 */
using System;
using Flow.Common;
using Telerik.Web.UI;

namespace Flow.FlowCode
{
    /// <summary>
    /// The "Talmevia" preference group. The values in these calls are the defaults in code; a
    /// matching row in smc_preferences replaces each one.
    /// </summary>
    public class TalmeviaPreferences : ProductPreferences
    {
        /// <summary>
        /// The reset flag goes straight to the base class, and every key below is registered on
        /// each construction.
        /// </summary>
        public TalmeviaPreferences(bool resetRequested = false) : base("Talmevia", resetRequested)
        {
            AddPref("SnipeSegmentDelay", "Talmevia > Default Snipe Segment Delay", 0,
                "Snipe segment delay given to new channels.", true, true);
            AddPref("LogoFullPathDisplay", "Talmevia > Show Full Logo Path", false,
                "Show the folder path of logos in the logo lists.");
            // The value is a count of hours per requested program, not a total.
            AddPref("MaxScheduleItemDuration", "Talmevia > Max Schedule Item Duration (hours)", 4,
                "Hours searched per requested program when the Blade API is asked for a number of programs.");
            AddPref("ChannelStatusRefresh", "Talmevia > Channel Status Refresh Seconds", 15,
                "Seconds between refreshes of the channel status on the home page.");
            AddPref("SnipeIsTimed", "Talmevia > New Snipes Are Timed", false,
                "Select the timed snipe type by default when scheduling snipes.");
            // With 21:00 as start and 05:30 as end, the default watershed crosses midnight.
            AddPref("WatershedStartTime", "Talmevia > Watershed Start Time", new TimeSpan(21, 0, 0),
                "Start of the watershed, shown in the schedule view.");
            AddPref("WatershedEndTime", "Talmevia > Watershed End Time", new TimeSpan(5, 30, 0),
                "End of the watershed, shown in the schedule view.");
            AddPref("IsResourcePreviewEnabled", "Talmevia > Resource Preview Enabled", true,
                "Show resource thumbnails when choosing a resource.");
            AddPref("LanguageSpell", "Talmevia > Spell Check Language", "en-US",
                "Dictionary language of the dynamic field spell check.");
            // Only EditDistance and Phonetic are named as valid values.
            AddPref("SpellingProvider", "Talmevia > Spell Check Provider", "EditDistance",
                "Spell check suggestion method: EditDistance or Phonetic.");
            AddPref("SpellEditDistance", "Talmevia > Spell Check Edit Distance", 1,
                "Edit distance of the spell check suggestions.");
            AddPref("DefaultProgramDuration", "Talmevia > Default Program Duration (minutes)", 30,
                "Duration given to new programs.");
            AddPref("DynamicFieldsEnabled", "Talmevia > Dynamic Fields Enabled", true,
                "Allow dynamic fields on programs.");
            AddPref("DynamicFieldsUseDisplayNames", "Talmevia > Dynamic Fields Use Display Names", true,
                "Show the display names of dynamic fields instead of their automation names.");
        }
    }

    /// <summary>
    /// Reads the Talmevia preferences through the shared cache.
    /// </summary>
    public static class TalmeviaPreferencesStatic
    {
        public static int PreferenceInt(string key)
        {
            // Every typed read builds a fresh group object and so registers all defaults again.
            return new TalmeviaPreferences(false).PreferenceKeyInt(key);
        }

        public static bool PreferenceBool(string key)
        {
            return new TalmeviaPreferences(false).PreferenceKeyBool(key);
        }

        public static string PreferenceString(string key)
        {
            return new TalmeviaPreferences(false).PreferenceKeyString(key);
        }

        public static TimeSpan PreferenceTimeSpan(string key)
        {
            return new TalmeviaPreferences(false).PreferenceKeyTimeSpan(key);
        }

        /// <summary>
        /// Reloads the group from the database.
        /// </summary>
        public static void Refresh()
        {
            // The object is discarded, so the work done with the reset flag is the only effect.
            new TalmeviaPreferences(true);
        }

        public static int SpellEditDistance
        {
            get { return PreferenceInt("SpellEditDistance"); }
        }

        public static SpellCheckProvider SpellingProvider
        {
            get
            {
                string language = PreferenceString("LanguageSpell");
                // The one language preference fills both language arguments, and the provider name
                // and edit distance come from their own preferences.
                return new SpellLanguage(language, language, PreferenceString("SpellingProvider"), SpellEditDistance).Provider;
            }
        }
    }
}
