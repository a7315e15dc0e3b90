/*
 * A read-only view of one binding: protocol, host, port, and the certificate's hash and store
 * name.
 */
namespace deploylib.Https.Interfaces
{
    public interface IWebsiteBinding
    {
        string Protocol { get; }

        string Host { get; }
        string CertificateStoreName { get; }
        byte[] CertificateHash { get; }
        int Port { get; }
    }
}
