using System;
using Telerik.Web.UI;


namespace Flow.FlowCode
{
    /// <summary>
    /// Handles a Spell Language
    /// </summary>
    public class SpellLanguage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="languageName"></param>
        /// <param name="cultureName"></param>
        /// <param name="providerName"></param>
        /// <param name="distance"></param>
        public SpellLanguage(string languageName, string cultureName, string providerName, int? distance)
        {
            // This holds a spell-check language together with the matching Telerik provider
            // settings.
            this.Name = languageName;
            this.CultureName = cultureName;
            // Null leaves the edit distance unspecified.
            this.EditDistance = distance;
            // Any provider name other than "phonetic", compared without regard to case, falls back
            // to the edit-distance provider. A null providerName throws here.
            this.Provider = providerName.ToLower() == "phonetic" ? SpellCheckProvider.PhoneticProvider : SpellCheckProvider.EditDistanceProvider;
        }
        /// <summary>
        /// Gets/sets the name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets/sets the culture name
        /// </summary>
        public string CultureName { get; set; }
        /// <summary>
        /// Gets/sets the provider
        /// </summary>
        public SpellCheckProvider Provider { get; set; }
        /// <summary>
        /// Gets/sets the distance
        /// </summary>
        public int? EditDistance { get; set; }
    }
}
