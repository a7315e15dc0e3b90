// Stand-in for Microsoft.Web.Administration (IIS's API; IIS cannot run here and the package is
// not served by the registry). ServerManager reads, and on CommitChanges writes, the
// applicationHost.config file at %WINDIR%\system32\inetsrv\config, as IIS keeps it; only the
// members that deploylib calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ProcessModelIdentityType
    {
        LocalSystem, LocalService, NetworkService, SpecificUser, ApplicationPoolIdentity
    }

    internal static class XElementExtensions
    {
        /// <summary>The child element of that name, added when missing</summary>
        public static XElement Ensure(this XElement parent, string name)
        {
            if (parent.Element(name) == null)
            {
                parent.Add(new XElement(name));
            }

            return parent.Element(name);
        }
    }

    public class ServerManager : IDisposable
    {
        private readonly string _path = Path.Combine(Environment.GetEnvironmentVariable("WINDIR") ?? string.Empty,
            "system32", "inetsrv", "config", "applicationHost.config");
        private readonly XDocument _document;

        public ServerManager()
        {
            _document = XDocument.Load(_path);
        }

        private XElement Host => _document.Root.Element("system.applicationHost");

        public SiteCollection Sites => new SiteCollection(Host.Element("sites"));

        public ApplicationPoolCollection ApplicationPools => new ApplicationPoolCollection(Host.Element("applicationPools"));

        public void CommitChanges() => _document.Save(_path);

        public void Dispose()
        {
        }
    }

    public class SiteCollection : IEnumerable<Site>
    {
        private readonly XElement _sites;

        internal SiteCollection(XElement sites) => _sites = sites;

        public Site this[string name] => this.FirstOrDefault(s => s.Name == name);

        public IEnumerator<Site> GetEnumerator() => _sites.Elements("site").Select(e => new Site(e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Site
    {
        private readonly XElement _site;

        internal Site(XElement site) => _site = site;

        public string Name => (string)_site.Attribute("name");

        public IEnumerable<Application> Applications => _site.Elements("application").Select(e => new Application(e));

        public BindingCollection Bindings => new BindingCollection(_site.Ensure("bindings"));
    }

    public class Application
    {
        private readonly XElement _application;

        internal Application(XElement application) => _application = application;

        public string Path => (string)_application.Attribute("path");

        public string ApplicationPoolName => (string)_application.Attribute("applicationPool");

        public IEnumerable<VirtualDirectory> VirtualDirectories => _application.Elements("virtualDirectory").Select(e => new VirtualDirectory(e));

        /// <summary>
        /// Reads only the web.config in the application's first virtual directory, or an empty
        /// configuration when there is none. IIS's GetWebConfiguration also merges the inherited
        /// levels such as applicationHost.config.
        /// </summary>
        public Configuration GetWebConfiguration()
        {
            var file = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables(VirtualDirectories.First().PhysicalPath), "web.config");
            return new Configuration(File.Exists(file) ? XDocument.Load(file).Root : new XElement("configuration"));
        }
    }

    public class VirtualDirectory
    {
        private readonly XElement _directory;

        internal VirtualDirectory(XElement directory) => _directory = directory;

        public string Path => (string)_directory.Attribute("path");

        public string PhysicalPath => (string)_directory.Attribute("physicalPath");
    }

    public class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root) => _root = root;

        public ConfigurationSection GetSection(string sectionPath)
        {
            var element = sectionPath.Split('/').Aggregate(_root, (parent, name) => parent?.Element(name));
            return new ConfigurationSection(element);
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement _element;

        internal ConfigurationSection(XElement element) => _element = element;

        public ConfigurationAttribute GetAttribute(string attributeName)
        {
            // The one attribute deploylib reads is system.web/authentication's mode: IIS gives an enumeration's value as its number
            var value = (string)_element?.Attribute(attributeName);
            // Every attribute is parsed as an AuthenticationMode name, and an unset attribute, or
            // a missing section, gives a null Value. In IIS, Value has the type that the schema
            // defines, and an unset attribute gives the schema's default.
            return new ConfigurationAttribute(value == null,
                value == null ? null : (object)(int)Enum.Parse(typeof(System.Web.Configuration.AuthenticationMode), value, true));
        }
    }

    public class ConfigurationAttribute
    {
        internal ConfigurationAttribute(bool inherited, object value) => (IsInheritedFromDefaultValue, Value) = (inherited, value);

        public bool IsInheritedFromDefaultValue { get; }

        public object Value { get; }
    }

    public class ApplicationPoolCollection
    {
        private readonly XElement _pools;

        internal ApplicationPoolCollection(XElement pools) => _pools = pools;

        public ApplicationPool this[string name]
        {
            get
            {
                var pool = _pools.Elements("add").FirstOrDefault(e => (string)e.Attribute("name") == name);
                return pool == null ? null : new ApplicationPool(pool);
            }
        }
    }

    public class ApplicationPool
    {
        private readonly XElement _pool;

        internal ApplicationPool(XElement pool) => _pool = pool;

        public ApplicationPoolProcessModel ProcessModel => new ApplicationPoolProcessModel(_pool.Ensure("processModel"));
    }

    public class ApplicationPoolProcessModel
    {
        private readonly XElement _model;

        internal ApplicationPoolProcessModel(XElement model) => _model = model;

        public ProcessModelIdentityType IdentityType
        {
            get => (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), (string)_model.Attribute("identityType") ?? "ApplicationPoolIdentity", true);
            set => _model.SetAttributeValue("identityType", value.ToString());
        }

        public string UserName
        {
            get => (string)_model.Attribute("userName") ?? string.Empty;
            set => _model.SetAttributeValue("userName", value);
        }

        public string Password
        {
            get => (string)_model.Attribute("password") ?? string.Empty;
            set => _model.SetAttributeValue("password", value);
        }
    }

    public class BindingCollection : IEnumerable<Binding>
    {
        private readonly XElement _bindings;

        internal BindingCollection(XElement bindings) => _bindings = bindings;

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var element = new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation));
            _bindings.Add(element);
            return new Binding(element);
        }

        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            var binding = Add(bindingInformation, "https");
            binding.Element.SetAttributeValue("certificateHash", BitConverter.ToString(certificateHash).Replace("-", string.Empty));
            binding.Element.SetAttributeValue("certificateStoreName", certificateStoreName);
            return binding;
        }

        public void Remove(Binding binding) => binding.Element.Remove();

        public void Clear() => _bindings.RemoveNodes();

        public IEnumerator<Binding> GetEnumerator() => _bindings.Elements("binding").Select(e => new Binding(e)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Binding
    {
        internal Binding(XElement element) => Element = element;

        internal XElement Element { get; }

        public string Protocol => (string)Element.Attribute("protocol");

        public string BindingInformation => (string)Element.Attribute("bindingInformation");

        /// <summary>The host of an ip:port:host binding; empty for others, such as net.pipe's</summary>
        public string Host => BindingInformation.Split(':').ElementAtOrDefault(2) ?? string.Empty;

        /// <summary>The address and port of an ip:port:host binding; null for others</summary>
        public IPEndPoint EndPoint
        {
            get
            {
                var parts = BindingInformation.Split(':');
                return parts.Length != 3 ? null : new IPEndPoint(parts[0] == "*" ? IPAddress.Any : IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            }
        }

        public byte[] CertificateHash
        {
            get
            {
                var hex = (string)Element.Attribute("certificateHash") ?? string.Empty;
                return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
        }

        public string CertificateStoreName => (string)Element.Attribute("certificateStoreName");
    }
}
