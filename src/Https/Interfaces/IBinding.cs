/*
 * Describes a secure binding as a host name, a port and its certificate.
 */
namespace deploylib.Https.Interfaces
{
    public interface IBinding
    {
        string Hostname { get; set;  }
        ICertificate Certificate { get; }
        int Port { get; }
        
    }

}
