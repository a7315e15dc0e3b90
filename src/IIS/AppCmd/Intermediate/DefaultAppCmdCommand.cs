using System;
using deploylib.CommandLine;
using deploylib.Common;
using deploylib.IIS.Intermediate;

namespace deploylib.IIS.AppCmd.Intermediate
{
    /// <summary>
    /// A generic command which is assumed to be an appcmd command and forwards its parameters to appcmd
    /// </summary>
    public class DefaultAppCmdCommand : IAppCmdCommand
    {
        /// <summary>
        /// The command line form of the command
        /// </summary>
        private String Command { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="DefaultAppCmdCommand"/>
        /// </summary>
        /// <param name="command">The command line</param>
        public DefaultAppCmdCommand(String command)
        {
            Command = command;
        }

        /// <inheritdoc />
        public Boolean Execute(String appCmdPath, IExecutionOutput output, Boolean dryRun = false)
        {
            // An empty path is rejected too, still reported as ArgumentNullException.
            if (appCmdPath.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(appCmdPath));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            try
            {
                // Written before the dry-run check so a dry run still records the exact command
                // line.
                output.WriteArguments($"{appCmdPath} {Command}");

                if (dryRun)
                {
                    return true;
                }

                IProcess process = new HiddenProcess
                {
                    Command                = appCmdPath,
                    Arguments              = Command,
                    MaxExecutionTimeMinutes = 1
                };

                process.ExecuteAndWait();

                output.WriteResultText(process.StandardOutput);

                // A command that runs but fails returns false rather than throwing. Only
                // exceptions are wrapped below.
                return process.Success;
            }
            catch (Exception e)
            {
                // The argument checks sit outside the try, so they throw unwrapped. Anything
                // thrown inside, including from output, is wrapped with the command text.
                throw new InvalidOperationException($"Failed to execute command [{Command}]", e);
            }
        }
    }
}
