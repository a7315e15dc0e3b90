/*
 * Builds a certificate-authority certificate for existing.test and imports it into the
 * LocalMachine X509 store when constructed; Dispose removes it from that store and disposes the
 * store.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using deploylib.Crypto;
using deploylib.Https;
using deploylib.Https.Builder;
using deploylib.Https.Interfaces;

namespace deploylib.Tests
{
    /// <summary>A certificate of the test's own in the LocalMachine end-entity store, removed when disposed</summary>
    public sealed class StoredCertificate : IDisposable
    {
        public ICertificate Certificate { get; } = new CertificateBuilder(new CertificateNaming(), new CryptoStrongPasswordGenerator()).CreateCertificateAuthority("existing.test");
        public X509Store Store { get; } = new X509Store(StoreLocation.LocalMachine);

        public StoredCertificate()
        {
            // Import writes to the store, so it is opened read-write first.
            Store.Open(OpenFlags.ReadWrite);
            Certificate.Import(Store);
        }

        public void Dispose()
        {
            // The certificate is removed while the store is still open, before the store is
            // disposed.
            Certificate.Remove(Store);
            Store.Dispose();
        }
    }
}
