namespace Flow.Blade
{
    /// <summary>
    /// The URL builder's starting options, matching a BLADE URL without extras segments.
    /// </summary>
    public static class DefaultPreferences
    {
        public const bool UsePrettyFormat = false;
        public const bool AllowNewLines = true;
        public const bool IncludeTimestamp = false;
        public const bool UseOdbcDates = false;
    }
}
