/*
 * Builds an authority for a host name, then an end entity; the second call takes an already built
 * authority.
 */
namespace deploylib.Https.Interfaces.Builder
{
    public interface ICertificateBuilder
    {
        IConstructedCertificate CreateCertificateAuthority(string hostname);
        IConstructedCertificate CreateEndEntity(string hostname, IConstructedCertificate authority);
    }
}
