/*
 * Receives deployment progress: step changes, each command line with a progress value, raw command
 * text, captured output and error text, and error messages. Every callback except RawCommand names
 * its step.
 */
using deploylib.InstallSequence.Models;

namespace deploylib.InstallSequence
{
    public interface IDeploymentListener
    {
        void StepChange(DeploymentStep step);

        void Command(double progress, DeploymentStep step, string line);

        void RawCommand(string line);
        void StandardOutput(DeploymentStep step, string standardOutput);

        void StandardError(DeploymentStep step, string standardError);

        void Error(DeploymentStep step, string error);
    }
}
