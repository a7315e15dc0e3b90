/*
 * Placeholder ICertificate returned when an HTTPS binding exists but its certificate cannot be
 * resolved, so callers receive a value instead of null. Its names, thumbprint and store are fixed
 * text. Import and Remove throw NotSupportedException, so it is never added to or removed from a
 * store.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class UnselectedCertificate : ICertificate
    {
        public byte[] Hash => new byte[]{0x00};

        public string GetHashString { get; set; }

        public string GetBase64EncodedHashString => Convert.ToBase64String(Hash);

        public string StoreName => "None";

        public string FriendlyName => "Existing unselected certificate";

        public string Thumbprint => "null thumbprint";

        public string IssuerName
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string ExpirationDate { get; set; }

        public string IssuedTo { get; set; }

        public void Import(X509Store store)
        {
            throw new NotSupportedException("Should not be importing an unselected certificate");
        }

        public void Remove(X509Store store)
        {
            throw new NotSupportedException("Should not be removing an unselected certificate");
        }
    }
}
