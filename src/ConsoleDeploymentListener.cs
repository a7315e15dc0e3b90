/*
 * Reports deployment progress on two channels. Step changes and command progress are written to
 * the console. Raw commands, step output, error output and failures go only to the Serilog log, at
 * information, warning and error level.
 */
using deploylib.CommandLine;
using deploylib.InstallSequence;
using Serilog;

namespace deploylib
{
	public class ConsoleDeploymentListener : IDeploymentListener
	{
		private readonly IConsole _console;

		public ConsoleDeploymentListener(IConsole console) => _console = console;

		public void StepChange(DeploymentStep step) => _console.WriteLine(step.UserInterfaceDescription);

		/// <summary>
		/// Only the progress is shown, rounded to a whole number by the "0" format, so 42.6 prints
		/// "  43%"; the step and command line are not written.
		/// </summary>
		public void Command(double progress, DeploymentStep step, string line) => _console.WriteLine($"  {progress:0}%");

		public void RawCommand(string line) => Log.Information("Command: {Command}", line);

		public void StandardOutput(DeploymentStep step, string standardOutput) => Log.Information("{Step} output: {Output}", step.Name, standardOutput);

		public void StandardError(DeploymentStep step, string standardError) => Log.Warning("{Step} error output: {Output}", step.Name, standardError);

		public void Error(DeploymentStep step, string error) => Log.Error("{Step} failed ({ErrorCode}): {Error}", step.Name, step.ErrorCode, error);
	}
}
