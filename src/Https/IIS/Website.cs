/*
 * Wraps an IIS Site so that its bindings can be read and changed. Bindings hands out read-only
 * copies. The add, clear and remove methods act directly on the Site's binding collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using deploylib.CommandLine;
using deploylib.Https.Interfaces;
using Microsoft.Web.Administration;

namespace deploylib.Https.IIS
{
    public class Website : IWebsite
    {
        private readonly Site _site;
        private readonly IConsole _console;

        public Website(Site site, IConsole console)
        {
            _site = site;
            _console = console;
        }

        /// <summary>
        /// Each read builds a new list of copies, so changing the site afterwards does not alter a
        /// list already taken.
        /// </summary>
        public IEnumerable<IWebsiteBinding> Bindings => _site.Bindings.Select(b => new WebsiteBinding(b)).ToList();

        public void AddBinding(string hostHeader, string protocol)
        {
            _site.Bindings.Add(hostHeader, protocol);
        }

        public void AddBinding(string hostHeader, byte[] certificateHash, string certificateStoreName)
        {
            _site.Bindings.Add(hostHeader, certificateHash, certificateStoreName);
        }

        public void ClearBindings()
        {
            _site.Bindings.Clear();
        }

        public void RemoveBinding(string hostname, ICertificate certificate)
        {
            // A binding is removed when its protocol is https and its host matches, both ignoring
            // case. It must also carry the given certificate's hash byte for byte, unless the
            // certificate is an UnselectedCertificate, in which case any certificate matches.
            // ToList copies the matches first, so removing bindings does not disturb the
            // enumeration.
            foreach (var binding in _site.Bindings.Where(b => b.Protocol.Equals("https", StringComparison.InvariantCultureIgnoreCase)
                                                              && b.Host.Equals(hostname, StringComparison.InvariantCultureIgnoreCase)
                                                              && (certificate is UnselectedCertificate || b.CertificateHash.SequenceEqual(certificate.Hash))).ToList())
            {
                // The thumbprint printed is that of the certificate argument, not one read from
                // the binding.
                _console.WriteLine("Removing binding " + binding.BindingInformation + " (" + certificate.Thumbprint + ")");
                _site.Bindings.Remove(binding);
            }
        }

        private class WebsiteBinding : IWebsiteBinding
        {
            public WebsiteBinding(Binding binding)
            {
                Protocol = binding.Protocol;
                Host = binding.Host;
                CertificateStoreName = binding.CertificateStoreName;
                CertificateHash = binding.CertificateHash;
                // EndPoint can be null, for example for a binding that is not ip:port:host, and
                // then Port is 0.
                Port = binding.EndPoint?.Port ?? 0;
            }

            public string Protocol { get; }
            public string Host { get; }
            public string CertificateStoreName { get; }
            public byte[] CertificateHash { get; }
            public int Port { get; }
        }
    }
}
