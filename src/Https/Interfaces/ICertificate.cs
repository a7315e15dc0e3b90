/*
 * Exposes a certificate's hash, thumbprint, store, issuer, names and expiry, and adds itself to or
 * removes itself from an X509Store the caller passes in.
 */
using System.Security.Cryptography.X509Certificates;

namespace deploylib.Https.Interfaces
{
    public interface ICertificate
    {
        byte[] Hash { get; }
        string GetHashString { get; }
        string StoreName { get; }
        string FriendlyName { get; }

        string Thumbprint { get; }
        string IssuerName { get; }
        string DisplayName { get; }

        string ExpirationDate { get; }
        string IssuedTo { get; }

        void Import(X509Store store);

        void Remove(X509Store store);
    }

}
