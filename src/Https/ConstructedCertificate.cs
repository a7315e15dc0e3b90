/*
 * Pairs a built X509Certificate2 with its BouncyCastle private key and PKCS#12 password, and fills
 * Hash from the certificate.
 */
using System.Security.Cryptography.X509Certificates;
using deploylib.Https.Interfaces.Builder;
using Org.BouncyCastle.Crypto;

namespace deploylib.Https
{
    public class ConstructedCertificate : Certificate, IConstructedCertificate
    {
        public string Password { get; set; }

        public AsymmetricKeyParameter PrivateKey { get; }

        public ConstructedCertificate(X509Certificate2 inner, AsymmetricKeyParameter privateKey, string password) : base(inner)
        {
            PrivateKey = privateKey;
            Password = password;
            // GetCertHash gives the certificate's SHA-1 hash bytes, the value
            // Website.RemoveBinding compares with a binding's CertificateHash.
            Hash = inner.GetCertHash();
        }
    }
}
