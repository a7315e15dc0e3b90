/*
 * Supplies the hostname for certificates by returning whatever the injected IDns reports,
 * unchanged.
 */
using deploylib.Common;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class DnsCertificateHostname : ICertificateHostname
    {
        private readonly IDns _dns;
    
        public DnsCertificateHostname(IDns dns)
        {
            _dns = dns;
        }
    
        public string Build()
        {
            return _dns.Hostname();
        }
    }
}
