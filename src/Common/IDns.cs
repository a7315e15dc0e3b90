/*
 * Supplies the machine's host name behind an interface, so callers can substitute it.
 */
namespace deploylib.Common
{
    public interface IDns
    {
        string Hostname();
    }
}
