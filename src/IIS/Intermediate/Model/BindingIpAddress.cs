/*
 * Whether a binding uses a wildcard address or a specific one.
 */
namespace deploylib.IIS.Intermediate.Model
{
    public enum BindingIpAddress
    {
        Wildcard, Specific
    }
}
