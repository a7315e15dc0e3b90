/*
 * Reads and edits a website's bindings through a fresh web server context for each call; each call
 * opens and disposes its own context and commits its own changes. HTTPS bindings are turned into
 * IBinding records by resolving their stored certificate hash against the named machine store.
 * Every method except WebsiteExists throws InvalidWebsiteException when the named site is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using deploylib.Common;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class WebServer : IWebServer
    {
        private readonly IWebServerContextFactory _contextFactory;
        private readonly ICertificateStoreFactory _stores;

        public WebServer(IWebServerContextFactory contextFactory, ICertificateStoreFactory stores)
        {
            _contextFactory = contextFactory;
            _stores = stores;
        }

        public void AddSecureBinding(string website, string hostname, ICertificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            using (var context = _contextFactory.Open())
            {
                var site = context.GetWebsite(website);
                if (site == null)
                {
                    throw new InvalidWebsiteException("No such website " + website);
                }

                // Binding information has the form address:port:host, with * meaning all
                // addresses, so hostname shop.local becomes *:443:shop.local. The certificate is
                // identified by its hash and store name.
                site.AddBinding("*:443:" + hostname, certificate.Hash, certificate.StoreName);
                
                context.CommitChanges();
            }
        }

        public void ClearBindings(string website)
        {
            using (var context = _contextFactory.Open())
            {
                var site = context.GetWebsite(website);
                if (site == null)
                {
                    throw new InvalidWebsiteException("No such website " + website);
                }

                // After every binding is removed, a plain HTTP binding for localhost on port 80 is
                // added back, so the site is not left with no binding at all.
                site.ClearBindings();
                site.AddBinding("*:80:localhost", "http");

                context.CommitChanges();
            }
        }

        public void RemoveBinding(string website, string hostname, ICertificate certificate)
        {
            using (var context = _contextFactory.Open())
            {
                var site = context.GetWebsite(website);
                if (site == null)
                {
                    throw new InvalidWebsiteException("No such website " + website);
                }

                site.RemoveBinding(hostname, certificate);
                
                context.CommitChanges();
            }

        }
        
        public bool WebsiteExists(string website)
        {
            using (var context = _contextFactory.Open())
            {
                return context.GetWebsite(website) != null;
            }
        }
        
        public List<IBinding> GetSecureBindings(string website)
        {
            using (var context = _contextFactory.Open())
            {
                var site = context.GetWebsite(website);
                if (site == null)
                {
                    throw new InvalidWebsiteException("No such website " + website);
                }

                // ToList runs the query while the context is still open; returning the lazy
                // sequence would enumerate it after the ServerManager was disposed.
                return site
                    .Bindings
                    .Where(b => b.Protocol.Equals("https", StringComparison.InvariantCultureIgnoreCase))
                    .Select(CreateBinding)
                    .ToList();
            }
        }

        /// <summary>
        /// A binding with no certificate store name gets a null certificate, as does one whose hash
        /// is not found in its store. CertificateBindings.TryGetExisting treats either case as an
        /// invalid certificate.
        /// </summary>
        private IBinding CreateBinding(IWebsiteBinding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException(nameof(binding));
            }

            if (binding.CertificateStoreName.IsNullOrEmpty())
            {
                return new DefaultBinding
                {
                    Hostname = binding.Host,
                    Certificate = null,
                    Port = binding.Port
                };
            }

            // Opens the store named on the binding, since it may differ from the default personal
            // store.
            using (var store = _stores.OpenNamed(binding.CertificateStoreName))
            {
                return new DefaultBinding
                {
                    Hostname = binding.Host,
                    Certificate = store.Get(binding.CertificateHash),
                    Port = binding.Port
                };
            }
        }
    }
}
