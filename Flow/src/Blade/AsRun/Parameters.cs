namespace Flow.Blade.AsRun
{
    /// <summary>
    /// URI parameters for as run and logging endpoints.
    /// </summary>
    public static class Parameters
    {
        public const string ProgramId = "programId";
        public const string ClipName = "clip";
        /// <summary>
        /// The constant is named ClientCode, but the query name it gives is "clientId".
        /// </summary>
        public const string ClientCode = "clientId";
    }
}
