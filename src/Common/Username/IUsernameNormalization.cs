/*
 * Splits a combined user-and-domain string into a normalized username.
 */
namespace deploylib.Common.Username
{
    public interface IUsernameNormalization
    {
        INormalizedUsername Normalize(string usernameDomain);
    }
}
