namespace deploylib.Filesystem
{
    /// <summary>
    /// Well-known manifests for deployers
    /// </summary>
    public static class WellKnownManifests
    {
        /// <summary>
        /// Deleted files manifest
        /// </summary>
        public const string Deletions = "__delete.json";
        /// <summary>
        /// Report of changes
        /// </summary>
        public const string Report = "__report.json";
        /// <summary>
        /// Destination install log
        /// </summary>
        public const string Log = "__log.log";

        /// <summary>
        /// Shares the "__" prefix of the other manifest names; changing a value changes which file
        /// is read or written.
        /// </summary>
        public const string StartingState = "__startingstate.json";
    }
}
