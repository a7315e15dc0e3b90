/*
 * Account an application pool runs as: a specific user or a built-in service account.
 */
namespace deploylib.IIS.Intermediate.Model
{
    public enum IdentityType
    {
        SpecificUser, NetworkService, LocalService, LocalSystem
    }
}
