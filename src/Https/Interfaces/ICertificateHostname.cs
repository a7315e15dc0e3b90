/*
 * Produces the host name string used for a certificate.
 */
namespace deploylib.Https.Interfaces
{
    public interface ICertificateHostname
    {
        string Build();
    }
}
