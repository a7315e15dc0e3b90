/*
 * Installs a new self-signed certificate, or an existing one identified by hash, for a website and
 * host name, and returns it.
 */
namespace deploylib.Https.Interfaces
{
    public interface IProductCertificateInstallation
    {
        ICertificate InstallSelfSigned(string website, string hostname, ConfigurationOptions options);
        ICertificate InstallExisting(string website, string hostname, byte[] hash, ConfigurationOptions options);
    }
}
