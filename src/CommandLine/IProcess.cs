namespace deploylib.CommandLine
{
    public interface IProcess
    {
        /// <summary>
        /// The executable path
        /// </summary>
        string Command { get; set; }
        /// <summary>
        /// All arguments for the executable
        /// </summary>
        string Arguments { get; set; }

        /// <summary>
        /// The amount of time the process is permitted to live before being terminated
        /// </summary>
        double MaxExecutionTimeMinutes { get; set; }

        /// <summary>
        /// Output captured from stdout
        /// </summary>
        string StandardOutput { get; }

        /// <summary>
        /// Output captured from stderr
        /// </summary>
        string StandardError { get; }

        /// <summary>
        /// Read these after ExecuteAndWait, which fills them with the finished process result.
        /// </summary>
        bool Success { get; }
        int RawExitCode { get; }

        /// <summary>
        /// The active directory for the process
        /// </summary>
        string WorkingDirectory { get; }
        /// <summary>
        /// Runs Command with Arguments and blocks until the process exits or
        /// MaxExecutionTimeMinutes is reached.
        /// </summary>
        void ExecuteAndWait();
    }
}
