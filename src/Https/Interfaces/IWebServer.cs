/*
 * Manages a named website's secure bindings: add, list, remove one or clear all, and check that
 * the website exists.
 */
using System.Collections.Generic;

namespace deploylib.Https.Interfaces
{
    public interface IWebServer
    {
        void AddSecureBinding(string website, string hostname, ICertificate certificate);
        List<IBinding> GetSecureBindings(string website);

        void ClearBindings(string website);

        void RemoveBinding(string website, string hostname, ICertificate certificate);

        bool WebsiteExists(string website);
    }
}
