/*
 * Opens local-machine certificate stores, each wrapped in a CertificateStore and already opened,
 * read-only unless writable is set. The caller owns and disposes the result.
 */
using System.Security.Cryptography.X509Certificates;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class CertificateStoreFactory : ICertificateStoreFactory
    {
        public ICertificateStore OpenAuthorityStore(bool writable = false)
        {
            // Authorities are kept in the machine's trusted Root store.
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            return new CertificateStore(store).Open(writable);
        }

        public ICertificateStore OpenEndEntityStore(bool writable = false)
        {
            // This constructor uses the default personal (My) store.
            var store = new X509Store(StoreLocation.LocalMachine);
            return new CertificateStore(store).Open(writable);
        }

        public ICertificateStore OpenNamed(string name, bool writable = false)
        {
            var store = new X509Store(name, StoreLocation.LocalMachine);
            return new CertificateStore(store).Open(writable);
        }
    }
}
