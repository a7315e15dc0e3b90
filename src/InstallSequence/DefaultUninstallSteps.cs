/*
 * Supplies the only step Deployment.Uninstall runs; all uninstall commands come from rendering its
 * embedded template against the model.
 */
using System.Collections.Generic;

namespace deploylib.InstallSequence
{
    public static class DefaultUninstallSteps
    {
        public static IEnumerable<DeploymentStep> Create()
        {
            return new []
            {
                new DeploymentStep
                {
                    Name = "Uninstalling...",
                    UserInterfaceDescription = "Uninstalling...",
                    ScriptResource = "deploylib.InstallSequence.Steps.uninstall.mustache",
                    ErrorCode = "0x1"
                }
            };
        }
    }
}
