/*
 * Opens the authority store, the end-entity store, or a store chosen by name; writable defaults to
 * false for each.
 */
using System.Security.Cryptography.X509Certificates;

namespace deploylib.Https.Interfaces
{
    public interface ICertificateStoreFactory
    {
        ICertificateStore OpenAuthorityStore(bool writable = false);
        ICertificateStore OpenEndEntityStore(bool writable = false);

        ICertificateStore OpenNamed(string name, bool writable = false);
    }
}
