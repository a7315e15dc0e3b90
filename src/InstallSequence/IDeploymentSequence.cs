/*
 * Holds the ordered steps, builds the command lines for a deployment model (optionally from
 * override steps), and runs the deployment to a result.
 */
using deploylib.InstallSequence.Models;
using System.Collections.Generic;

namespace deploylib.InstallSequence {
    public interface IDeploymentSequence
    {
        List<DeploymentStep> Steps { get; }

        IEnumerable<string> Build(DeploymentModel settings, IEnumerable<DeploymentStep> overrideSteps = null);

        DeploymentResult Run(DeploymentModel settings);
    }
}
