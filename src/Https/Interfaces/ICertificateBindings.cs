/*
 * Adds, looks up and removes certificate bindings by website and host name. TryGetExisting returns
 * a bool, gives the certificate through an out parameter, and takes a flag saying whether the host
 * name must match.
 */
namespace deploylib.Https.Interfaces
{
    public interface ICertificateBindings
    {
        void Add(string website, string hostname, ICertificate certificate, bool aliasLocalhost = true);

        bool TryGetExisting(string website, string hostname, bool requireHostnameMatch, out ICertificate certificate);
        void Remove(string website, string hostname, ICertificate existing);
    }
}
