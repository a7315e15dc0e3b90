/*
 * Supplies the current Windows domain name.
 */
namespace deploylib.Common.Username
{
    public interface IWindowsDomain
    {
        string Current { get; }
    }
}
