namespace Flow.Blade.Schedule.Programs
{
    /// <summary>
    /// URI parameters for the schedule names-list endpont.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Camel-case, unlike the lowercase shared names in Blade.Common.
        /// </summary>
        public const string TimeAdjust = "timeAdjust";
    }
}
