namespace Flow.Blade.Clients
{
    /// <summary>
    /// URI parameters for client endpoints.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Query parameter name for client state, used exactly as written.
        /// </summary>
        public const string ClientState = "state";
    }
}
