/*
 * Runs an external command with no window, captures its standard output and error in full, and
 * waits up to MaxExecutionTimeMinutes for it to exit. Callers set Command, Arguments,
 * WorkingDirectory and the timeout, then call ExecuteAndWait. StandardOutput, StandardError,
 * RawExitCode and Success are filled in only when a run finishes in time. Every failure, including
 * a timeout, reaches the caller as an InvalidOperationException naming the command line and the
 * timeout.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace deploylib.CommandLine
{
    public class HiddenProcess : IProcess
    {
        public string Arguments { get; set; }
        public string Command { get; set; }
        public double MaxExecutionTimeMinutes { get; set; }
        public int RawExitCode { get; private set; }
        public string StandardOutput { get; private set; }
        public string StandardError { get; private set; }
        public bool Success { get; private set; }
        public string WorkingDirectory { get; set; }
        public void ExecuteAndWait()
        {
            try
            {
                // An empty directory is replaced by the current directory and written back to the
                // property, so it stays set after the call.
                if (string.IsNullOrEmpty(WorkingDirectory))
                {
                    WorkingDirectory = Directory.GetCurrentDirectory();
                }
                // Shell execution must be off for the stream redirection below to work.
                var info = new ProcessStartInfo(Command, Arguments) {
                                                                        UseShellExecute = false,
                                                                        RedirectStandardOutput = true,
                                                                        RedirectStandardError = true,
                                                                        CreateNoWindow = true,
                                                                        WorkingDirectory = WorkingDirectory
                                                                    };
                
                using (var process = Process.Start(info)) {
                    // Both pipes are drained asynchronously before the wait begins, so a child
                    // that fills one pipe buffer cannot stall while this side waits for it to
                    // exit.
                    var errorReader = process.StandardError.ReadToEndAsync();
                    var outputReader = process.StandardOutput.ReadToEndAsync();
                    // Minutes are converted to milliseconds: 0.5 gives 30000, and 0 makes the wait
                    // return at once.
                    if (!process.WaitForExit((int)TimeSpan.FromMinutes(MaxExecutionTimeMinutes).TotalMilliseconds)) {
                        try {
                            process.Kill();
                            }
                        catch (Exception ex) {
                            throw new InvalidOperationException("Execution timed out and process could not be terminated", ex);
                            }
                        throw new InvalidOperationException("Execution timed out");
                        }
                    StandardOutput = outputReader.Result;
                    StandardError = errorReader.Result;
                            
                    RawExitCode = process.ExitCode;
                            
                    Success = (process.ExitCode == 0);
                    
                    }
                }
            catch (Exception ex) {
                // This also wraps the two timeout exceptions above, so a timeout arrives as the
                // inner exception.
                throw new InvalidOperationException($"Failed to execute [{Command} {Arguments}] with timeout of [{MaxExecutionTimeMinutes}] minutes", ex);
                }
        }
    }
}
