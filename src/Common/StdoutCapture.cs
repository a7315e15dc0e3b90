/*
 * Runs a command through HiddenProcess, with timeoutMinutes as its time limit, and returns the
 * trimmed standard output when it reports success. On failure or exception it returns an empty
 * string, handing the untrimmed output or the exception to the optional callbacks. Callers can't
 * tell an empty successful output from a failure by the result alone.
 */
using deploylib.CommandLine;
using System;

namespace deploylib.Common
{
    public class StdoutCapture
    {
        public static string Capture(string command, string arguments, int timeoutMinutes=1, Action<string> handleFailedStdout=null, Action<Exception> handleException = null)
        {
            try {
                IProcess process = new HiddenProcess() {
                    Command = command,
                    Arguments = arguments,
                    MaxExecutionTimeMinutes = timeoutMinutes
                };

                process.ExecuteAndWait();

                if ( process.Success ) {
                    return process.StandardOutput.Trim();
                }
                else {
                    if(handleFailedStdout!=null) {
                        handleFailedStdout( process.StandardOutput );
                    }
                    return string.Empty;
                }
            }
            catch(Exception e) {
                if (handleException == null) {
                    // With no handler the exception text is written to TextWriter.Null and so
                    // discarded.
                    System.IO.TextWriter.Null.WriteLine(e.ToString());
                }
                else {
                    handleException( e );
                }
                return string.Empty;
            }
        }
    }
}
