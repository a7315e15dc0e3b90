/*
 * Writes a pool's identity straight into IIS configuration through ServerManager instead of
 * running appcmd. It sets the identity type to SpecificUser and copies the model's username and
 * password onto the named pool. In a dry run the edits are made only in memory and dropped when
 * the manager is disposed, since only the non-dry path commits.
 */
using deploylib.IIS.AppCmd.Intermediate;
using deploylib.IIS.Intermediate;
using deploylib.IIS.Intermediate.Model;
using Microsoft.Web.Administration;
using System;

namespace deploylib.IIS.AppCmd.Intermediate
{
    public class SetPoolUsernamePasswordCommand : IAppCmdCommand
    {
        private readonly ApplicationPoolInfo _pool;

        public SetPoolUsernamePasswordCommand(ApplicationPoolInfo pool)
        {
            _pool = pool;
        }

        public Boolean Execute(String appCmdPath, IExecutionOutput output, Boolean dryRun = false)
        {
            try
            {
                using (var manager = new ServerManager())
                {
                    var applicationPool                       = manager.ApplicationPools[_pool.Name];
                    applicationPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                    applicationPool.ProcessModel.UserName     = _pool.Identity.Username;
                    applicationPool.ProcessModel.Password     = _pool.Identity.Password;

                    if (!dryRun)
                    {
                        output.WriteResultText($"Committing changes to server manager for pool {_pool.Name} concerning identity {_pool.Identity.Username}");
                        manager.CommitChanges();
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is written to the output and also rethrown wrapped, so the caller
                // receives it both ways.
                output.WriteException(e);
                throw new InvalidOperationException("Failed to write identity authentication settings directly to IIS", e);
            }

            return true;
        }
    }
}
