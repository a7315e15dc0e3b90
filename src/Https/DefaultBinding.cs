/*
 * Plain record of one HTTPS binding; Certificate is null when it could not be resolved.
 */
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class DefaultBinding : IBinding
    {
        public string Hostname { get; set; }
        public ICertificate Certificate { get; set; }
        public int Port { get; set; }
    }
}
