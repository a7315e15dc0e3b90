/*
 * Holds one site binding, with two derived text forms of its fields.
 */
using System;

namespace deploylib.IIS.Intermediate.Model
{
    public class Binding
    {
        public BindingProtocol  Protocol      { get; set; }
        public BindingIpAddress IpType        { get; set; }
        public String           Ip            { get; set; }
        public UInt32           Port          { get; set; }
        public String           HostHeader    { get; set; }

        /// <summary>
        /// Lowercased enum name, so Http gives http.
        /// </summary>
        public String ProtocolName => Enum.GetName(typeof(BindingProtocol), Protocol).ToLowerInvariant();

        public String Host
        {
            get
            {
                // Only a Specific address type yields Ip; any other type, such as Wildcard, gives
                // * and ignores Ip.
                switch (IpType)
                {
                    case BindingIpAddress.Specific:
                        return Ip;
                    default:
                        return "*";
                }
            }
        }
    }
}
