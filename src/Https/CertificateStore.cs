/*
 * Adapts an X509Store to ICertificateStore, wrapping each entry in a Certificate that records its
 * hash and the store's name so later bindings can refer back to it. The store must be opened
 * through Open, which returns the same instance, before lookups or changes. Import and Remove hand
 * the X509Store to the certificate itself and need it opened writable. Disposing releases the
 * underlying X509Store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class CertificateStore : ICertificateStore, IDisposable
    {
        private readonly X509Store _store;

        public CertificateStore(X509Store store)
        {
            _store = store;
        }

        public ICertificateStore Open(bool writable = false)
        {
            _store.Open(writable ? OpenFlags.ReadWrite : OpenFlags.ReadOnly);
            return this;
        }

        /// <summary>
        /// Returns the first certificate whose friendly name matches ignoring case (ordinal
        /// comparison), or null if none does.
        /// </summary>
        public ICertificate Get(string friendlyName)
        {
            foreach (var certificate in _store.Certificates)
            {
                if (certificate.FriendlyName.Equals(friendlyName, StringComparison.OrdinalIgnoreCase))
                {
                    return new Certificate(certificate)
                    {
                        Hash = certificate.GetCertHash(),
                        StoreName = _store.Name
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps every entry in the store, in the order the store yields them.
        /// </summary>
        public List<ICertificate> List()
        {
            var certs = new List<ICertificate>();
            
            foreach (var certificate in _store.Certificates)
            {
                certs.Add(new Certificate(certificate)
                {
                    Hash = certificate.GetCertHash(),
                    StoreName = _store.Name
                });
            }

            return certs;
        }

        public void Import(ICertificate certificate)
        {
            certificate.Import(_store);
        }

        public void Remove(ICertificate certificate)
        {
            certificate.Remove(_store);
        }
        
        /// <summary>
        /// Matches by comparing raw hash bytes with SequenceEqual, which is how WebServer resolves
        /// the hash read from a site binding. Returns null when no entry matches.
        /// </summary>
        public ICertificate Get(byte[] hash)
        {
            foreach (var certificate in _store.Certificates)
            {
                if (certificate.GetCertHash().SequenceEqual(hash))
                {
                    return new Certificate(certificate)
                    {
                        Hash = certificate.GetCertHash(),
                        StoreName = _store.Name
                    };
                }
            }

            return null;
        }
        
        #region IDisposable Support
        /// <summary>
        /// Makes repeat Dispose calls no-ops so the X509Store is released only once.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _store.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
