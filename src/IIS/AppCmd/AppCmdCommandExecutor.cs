/*
 * Runs an AppCmdCommandStream by handing each of its commands, in order, the appcmd path that the
 * constructor located once under WINDIR. Construction fails with InvalidOperationException when
 * appcmd.exe is not found, so an instance holds a path that existed when it was built. Execute
 * rejects any other stream type. An exception thrown by any command is written to the output, and
 * the method then returns false.
 */
using System;
using System.IO;
using deploylib.Common;
using deploylib.IIS.AppCmd.Intermediate;
using deploylib.IIS.Intermediate;

namespace deploylib.IIS.AppCmd
{
    /// <summary>
    /// A command executor which uses appcmd
    /// </summary>
    public class AppCmdCommandExecutor : ICommandExecutor
    {
        /// <summary>
        /// The absolute path to the location where appcmd can be found
        /// </summary>
        private String? AbsolutePath { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="AppCmdCommandExecutor"/>
        /// </summary>
        public AppCmdCommandExecutor()
        {
            // Resolving the path here means a missing appcmd is reported when the executor is
            // built, not on first use.
            AbsolutePath = Find();
        }

        /// <summary>
        /// Finds a path to the appcmd executable
        /// </summary>
        /// <returns>The absolute path to the appcmd executable</returns>
        private static String? Find()
        {
            // Every failure reaches the caller as an InvalidOperationException wrapping the cause.
            // That includes an unset WINDIR making Path.Combine throw ArgumentNullException, and
            // the not-found case below.
            try
            {
                var windir      = Environment.GetEnvironmentVariable("WINDIR");
                var candidate = Path.Combine(windir!, "system32/inetsrv/appcmd.exe");

                if (File.Exists(candidate))
                {
                    return candidate;
                }

                throw new InvalidOperationException($"Failed to find appcmd. Candidate was [{candidate}] which does not exist");
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Error incurred during search for appcmd", e);
            }
        }

        /// <inheritdoc />
        public Boolean Execute(ICommandStream stream, IExecutionOutput output, Boolean dryRun = false, Boolean abortOnFirstFailure = true)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            if (!(stream is AppCmdCommandStream appCmd))
            {
                throw new NotImplementedException("Executing non-appcmd streams via appcmd is not supported");
            }

            try
            {
                var iter = appCmd.Commands.GetEnumerator();

                // With abortOnFirstFailure true, the first command returning false stops the rest.
                // With it false, a false return is passed over and the method still returns true.
                while (iter.MoveNext())
                {
                    var status = iter.Current!.Execute(AbsolutePath!, output, dryRun);

                    if (!status && abortOnFirstFailure)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                output.WriteException(e);
                return false;
            }
        }
    }
}
