namespace Flow.Common
{
    /// <summary>
    /// Names of preference keys read through FlowPreferences.
    /// </summary>
    public static class PreferenceKeys
    {
        public const string UserHubsEnabled = "UserHubsEnabled";
    }
}
