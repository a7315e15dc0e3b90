/*
 * Describes a website by name, physical path, bindings and pool name, and a factory supplies a
 * default. ToString gives indented JSON with enum names, the form the interpreter puts into its
 * exception messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace deploylib.IIS.Intermediate.Model
{
    [DebuggerDisplay("{Name}")]
    public class WebsiteInfo
    {
        public String         Name            { get; set; }
        public String         PhysicalPath    { get; set; }
        public List<Binding>  Bindings        { get; set; }
        public String         ApplicationPool { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter());
        }
    }

    public static class WebsiteInfoFactory
    {
        public static WebsiteInfo CreateEmpty()
        {
            // The default has empty name, path and pool, plus one HTTP binding on port 80 with a
            // wildcard address and empty host header. Its Host therefore reads * and its
            // ProtocolName http.
            return new WebsiteInfo
            {
                Name            = String.Empty,
                PhysicalPath    = String.Empty,
                ApplicationPool = String.Empty,
                Bindings        = new List<Binding>
                {
                    new Binding
                    {
                        Ip         = String.Empty,
                        IpType     = BindingIpAddress.Wildcard,
                        Port       = 80,
                        Protocol   = BindingProtocol.Http,
                        HostHeader = String.Empty
                    }
                }
            };
        }
    }
}
