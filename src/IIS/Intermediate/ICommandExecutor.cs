/*
 * Runs a command stream, optionally as a dry run, stopping at the first failure by default.
 */
namespace deploylib.IIS.Intermediate {
    public interface ICommandExecutor {
        bool Execute(ICommandStream stream, IExecutionOutput output, bool dryRun = false, bool abortOnFirstFailure = true);
    }
}
