namespace deploylib.Filesystem
{
    /// <summary>
    /// Indicates how to treat the final component of a path
    /// </summary>
    public enum PathNormalizeMode
    {
        /// <summary>
        /// Heuristically guess based on trailing and leading slashes as to whether
        /// it is a path or a file
        /// </summary>
        Guess,
        /// <summary>
        /// The trailing component will be treated as a directory and a trailing
        /// slash (forward or back specific slash model) will be ensured
        /// </summary>
        AsDirectory,
        /// <summary>
        /// The trailing component will be treated as a file and a trailing 
        /// slash (forward or back specific slash mode) will not be ensured
        /// </summary>
        AsFile
    }

    /// <summary>
    /// Indicates how to normalize a path to use backslashes or forward slashes
    /// </summary>
    public enum PathSlashMode
    {
        /// <summary>
        /// Replace all forward and backward slashes with a single blackslash
        /// </summary>
        Backslashes,
        /// <summary>
        /// Replace all forward and backward slashes with a single forward slash
        /// </summary>
        ForwardSlashes
    }
}
