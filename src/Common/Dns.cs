/*
 * Returns the host name that DNS resolution of "localhost" reports for this machine.
 */
using System.Net;

namespace deploylib.Common
{
    public class Dns : IDns
    {
        public string Hostname()
        {
            return System.Net.Dns.GetHostEntry( "localhost" ).HostName;
        }
    }
}
