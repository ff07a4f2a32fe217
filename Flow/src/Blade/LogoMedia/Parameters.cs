namespace Flow.Blade.LogoMedia
{
    /// <summary>
    /// URI parameters for media endpoints.
    /// </summary>
    public static class Parameters
    {
        public const string Size = "size";
        /// <summary>
        /// The capital ID is part of the name and is used as written.
        /// </summary>
        public const string LogoId = "logoID";
    }
}
