/*
 * Derives the friendly names under which a hostname's authority and end-entity certificates are
 * stored. Hostnames are upper-cased invariantly, so hostnames differing only in case give the same
 * name.
 */
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class CertificateNaming : ICertificateNaming
    {
        public string CreateAuthorityName(string hostname)
        {
            return "VelbeVik self-signed CA for " + hostname.ToUpperInvariant();
        }

        public string CreateEndEntityName(string hostname)
        {
            return "VelbeVik self-signed certificate for " + hostname.ToUpperInvariant();
        }
    }
}
