/*
 * A website's bindings, with operations to add a plain binding by host header and protocol, add a
 * certificate binding by hash and store name, remove one, or clear all.
 */
using System.Collections.Generic;

namespace deploylib.Https.Interfaces
{
    public interface IWebsite
    {

        IEnumerable<IWebsiteBinding> Bindings { get; }

        void AddBinding(string hostHeader, string protocol);

        void AddBinding(string hostHeader, byte[] certificateHash, string certificateStoreName);

        void ClearBindings();

        void RemoveBinding(string hostname, ICertificate certificate);
    }
}
