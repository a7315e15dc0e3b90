/*
 * Outcome of a run: success flag, the step that failed if any, and the commands attempted.
 */
using System.Collections.Generic;

namespace deploylib.InstallSequence
{
    public class DeploymentResult
    {
        public bool Success{get;set;}
        public DeploymentStep LastStep{get;set;}
        public IEnumerable<string> Performed {get;set;}
    }
}
