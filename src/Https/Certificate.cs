/*
 * Wraps an X509Certificate2 and exposes its hash, names, thumbprint and expiry as strings for
 * display and binding. Hash and StoreName are settable values that CertificateStore fills in when
 * it wraps a store entry. Import and Remove add the wrapped certificate to, or take it from,
 * whatever X509Store they are given.
 */
using System.Security.Cryptography.X509Certificates;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class Certificate : ICertificate
    {
        public byte[] Hash
        {
            get;
            set;
        }

        public string StoreName
        {
            get;
            set;
        }

        public string GetHashString => X509.GetCertHashString();

        /// <summary>
        /// Encodes the Hash property rather than the wrapped certificate, so it reflects whatever
        /// value the creator assigned.
        /// </summary>
        public string GetBase64EncodedHashString => System.Convert.ToBase64String(Hash);

        public string FriendlyName => X509.FriendlyName;

        public string Thumbprint => X509.Thumbprint;

        public string IssuerName => X509.Issuer;

        public string IssuedTo => X509.GetNameInfo(X509NameType.SimpleName, false);

        public string DisplayName { get; set; }

        internal X509Certificate2 X509 { get; set; }
        public string ExpirationDate => X509.GetExpirationDateString();

        public Certificate(X509Certificate2 inner)
        {
            this.X509 = inner;
        }

        public void Import(X509Store store)
        {
            store.Add(X509);
        }
        
        public void Remove(X509Store store)
        {
            store.Remove(X509);
        }
    }
}
