/*
 * Derives the authority and end-entity certificate names from a host name.
 */
namespace deploylib.Https.Interfaces
{
    public interface ICertificateNaming
    {
        string CreateAuthorityName(string hostname);
        string CreateEndEntityName(string hostname);
    }
}
