/*
 * Manages a named website's HTTPS bindings on top of IWebServer: it adds a binding with an
 * optional localhost companion, finds the certificate already bound, and removes a binding. Each
 * IWebServer call opens and commits its own server context. The steps inside Add therefore read
 * and write the server separately rather than as one transaction.
 */
using System;
using System.Linq;
using deploylib.CommandLine;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class CertificateBindings : ICertificateBindings
    {
        private readonly IConsole _trace;
        private readonly IWebServer _server;

        public CertificateBindings(IConsole trace, IWebServer server)
        {
            _server = server;
            _trace = trace;
        }
        
        /// <summary>
        /// With aliasLocalhost, after binding hostname it also binds the same certificate to
        /// localhost, unless an HTTPS binding for localhost already exists. For hostname
        /// "localhost", the check finds the binding just added, so no second one is created.
        /// </summary>
        public void Add(string website, string hostname, ICertificate certificate, bool aliasLocalhost = true)
        {
            _server.AddSecureBinding(website, hostname, certificate);

            if (aliasLocalhost)
            {
                if (! _server.GetSecureBindings(website).Any(b => b.Hostname.Equals("localhost", StringComparison.InvariantCultureIgnoreCase)))
                {
                    _server.AddSecureBinding(website, "localhost", certificate);
                }
            }
        }

        /// <summary>
        /// Returns true when a suitable HTTPS binding exists. With requireHostnameMatch it picks
        /// the first binding whose host equals hostname ignoring case; otherwise it takes the first
        /// HTTPS binding. A binding whose certificate could not be resolved still returns true, but
        /// with an UnselectedCertificate placeholder rather than null. Returning false leaves
        /// certificate null.
        /// </summary>
        public bool TryGetExisting(string website, string hostname, bool requireHostnameMatch, out ICertificate certificate)
        {
            var existing = _server.GetSecureBindings(website);

            if (existing.Any())
            {
                IBinding binding;

                if (requireHostnameMatch)
                {
                    binding = existing.FirstOrDefault(b => b.Hostname.Equals(hostname, StringComparison.InvariantCultureIgnoreCase));
                }
                else
                {
                    binding = existing.FirstOrDefault();
                }

                if (binding != null)
                {
                    if (binding.Certificate == null)
                    {
                        _trace.WriteLine();
                        _trace.WriteLine($"Binding {hostname} exists but specifies an invalid certificate.");
                        _trace.WriteLine("This can occur if the certificate was subsequently deleted, or due to a known bug in IIS.");
                        _trace.WriteLine("The current selection state will not be changed");
                        _trace.WriteLine();
                        certificate = new UnselectedCertificate();
                    }
                    else
                    {
                        if (requireHostnameMatch)
                        {
                            _trace.WriteLine($"Existing certificate specified against the binding for {hostname} is already valid");
                        }
                        else
                        {
                            _trace.WriteLine("There is at least one certificate already bound and valid for this site");
                            _trace.WriteLine("To stipulate by a specific hostname binding, provide the --hostname argument");
                        }

                        certificate = binding.Certificate;
                    }

                    return true;
                }
            }

            certificate = null;
            return false;
        }

        public void Remove(string website, string hostname, ICertificate certificate)
        {
            _server.RemoveBinding(website, hostname, certificate);
        }
    }
}
