/*
 * A single command run against the appcmd executable at a given path, reporting to output and
 * returning a success flag.
 */
using deploylib.IIS.Intermediate;

namespace deploylib.IIS.AppCmd.Intermediate
{
    public interface IAppCmdCommand
    {
        bool Execute(string appCmdPath, IExecutionOutput output, bool dryRun = false);
    }
}
