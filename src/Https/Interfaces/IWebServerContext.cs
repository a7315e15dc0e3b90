/*
 * A disposable session that hands out websites by name, with CommitChanges for applying the edits
 * made through them.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace deploylib.Https.Interfaces
{
    public interface IWebServerContext : IDisposable
    {
        IWebsite GetWebsite(string website);

        void CommitChanges();
    }
}
