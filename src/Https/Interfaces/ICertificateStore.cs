using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace deploylib.Https.Interfaces
{
    /// <summary>
    /// A disposable certificate store that Open returns readable, or writable when asked. It can
    /// then fetch certificates by friendly name or hash, import, remove and list them.
    /// </summary>
    public interface ICertificateStore : IDisposable
    {
        ICertificateStore Open(bool writable = false);

        ICertificate Get(string friendlyName);
        ICertificate Get(byte[] hash);

        void Remove(ICertificate certificate);

        void Import(ICertificate certificate);

        List<ICertificate> List();
    }
}
