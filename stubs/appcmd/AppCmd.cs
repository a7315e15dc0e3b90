// Stand-in for IIS's appcmd.exe (IIS cannot run here). It works on the applicationHost.config that
// the Microsoft.Web.Administration stand-in uses (%WINDIR%\system32\inetsrv\config), with the verbs
// add, set, delete, list, start and stop on apppool, site, app and config. Arguments are
// /attribute:value or /element.attribute:value, where an element may be a selector [path='/'];
// "list ... /config" prints the object's element, and a missing object gives appcmd's error and exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

public static class AppCmd
{
    private static readonly string ConfigFile = Path.Combine(Environment.GetEnvironmentVariable("WINDIR") ?? string.Empty,
        "system32", "inetsrv", "config", "applicationHost.config");

    public static int Main(string[] args)
    {
        var document = XDocument.Load(ConfigFile);
        var verb = args[0];
        var type = args[1];
        var identifier = args.Length > 2 && !IsParameter(args[2]) ? args[2] : null;
        var parameters = args.Skip(identifier == null ? 2 : 3).Where(IsParameter)
            .Select(a => a.Substring(1).Split(new[] { ':' }, 2))
            .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);

        if (type == "config")
        {
            return Config(document, verb, identifier, parameters);
        }

        var host = document.Root.Element("system.applicationHost");
        var element = Find(host, type, identifier);

        if (verb == "add")
        {
            element = Add(host, type, parameters);
            if (element == null)
            {
                return Error("Cannot find the site to add the application to");
            }
        }
        else if (element == null)
        {
            return Error($"Cannot find {type.ToUpperInvariant()} object with identifier \"{identifier}\"");
        }

        switch (verb)
        {
            case "add":
            case "set":
                Apply(element, parameters);
                document.Save(ConfigFile);
                break;
            case "delete":
                element.Remove();
                document.Save(ConfigFile);
                break;
            case "list":
                // Without /config this prints only the type and identifier, while appcmd's list
                // also shows details such as the id, bindings and state.
                Console.WriteLine(parameters.ContainsKey("config") ? element.ToString() : $"{type.ToUpperInvariant()} \"{identifier}\"");
                return 0;
            case "start":
            case "stop":
                // Start and stop change no state here and only print the done message, whereas
                // appcmd really starts or stops the site or pool.
                break;
            default:
                return Error($"Unknown verb {verb}");
        }

        // The message repeats the verb as typed ("add done"), unlike appcmd's own wording such as
        // "added" or "changed".
        Console.WriteLine($"{type.ToUpperInvariant()} object \"{identifier ?? parameters.Values.First()}\" {verb} done.");
        return 0;
    }

    private static bool IsParameter(string argument) => argument.StartsWith("/") || argument.StartsWith("-");

    private static int Error(string message)
    {
        Console.WriteLine($"ERROR ( message:{message}. )");
        return 1;
    }

    private static XElement Find(XElement host, string type, string identifier)
    {
        switch (type)
        {
            case "apppool":
                return host.Element("applicationPools").Elements("add").FirstOrDefault(e => (string)e.Attribute("name") == identifier);
            case "site":
                return host.Element("sites").Elements("site").FirstOrDefault(e => (string)e.Attribute("name") == identifier);
            case "app":
                var separator = identifier?.IndexOf('/') ?? -1;
                if (separator < 0)
                {
                    return null;
                }

                var path = identifier.Substring(separator).TrimEnd('/');
                return Find(host, "site", identifier.Substring(0, separator))?.Elements("application")
                    .FirstOrDefault(e => (string)e.Attribute("path") == (path.Length == 0 ? "/" : path));
            default:
                return null;
        }
    }

    private static XElement Add(XElement host, string type, IDictionary<string, string> parameters)
    {
        XElement element;
        switch (type)
        {
            case "apppool":
                element = new XElement("add");
                host.Element("applicationPools").Add(element);
                return element;
            case "site":
                element = new XElement("site", new XAttribute("id", host.Element("sites").Elements("site").Count() + 1),
                    new XElement("application", new XAttribute("path", "/"), new XAttribute("applicationPool", "DefaultAppPool")));
                host.Element("sites").Add(element);
                break;
            case "app":
                var site = Find(host, "site", parameters["site.name"]);
                parameters.Remove("site.name");
                if (site == null)
                {
                    return null;
                }

                element = new XElement("application", new XAttribute("applicationPool", (string)site.Element("application").Attribute("applicationPool")));
                site.Add(element);
                break;
            default:
                return null;
        }

        // A new site or application gets its root virtual directory at the physical path
        var application = element.Name == "site" ? element.Element("application") : element;
        application.Add(new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", parameters["physicalPath"])));
        parameters.Remove("physicalPath");
        return element;
    }

    private static void Apply(XElement element, IDictionary<string, string> parameters)
    {
        foreach (var parameter in parameters.Where(p => p.Key != "config" && p.Key != "commit"))
        {
            if (parameter.Key == "bindings")
            {
                element.Element("bindings")?.Remove();
                element.Add(new XElement("bindings", parameter.Value.Split(',').Select(b => b.Split(new[] { '/' }, 2)).Select(b =>
                    new XElement("binding", new XAttribute("protocol", b[0]), new XAttribute("bindingInformation", b[1])))));
                continue;
            }

            var segments = Regex.Matches(parameter.Key, @"\[[^\]]*\]|[^.]+").Cast<Match>().Select(m => m.Value).ToList();
            var target = segments.Take(segments.Count - 1).Aggregate(element, Child);
            target.SetAttributeValue(segments.Last(), parameter.Value);
        }
    }

    private static XElement Child(XElement parent, string segment)
    {
        // Mono's argument parsing takes the selector's single quotes away
        var selector = Regex.Match(segment, @"^\[(\w+)='?(.*?)'?\]$");
        if (selector.Success)
        {
            return parent.Elements().First(e => (string)e.Attribute(selector.Groups[1].Value) == selector.Groups[2].Value);
        }

        if (parent.Element(segment) == null)
        {
            parent.Add(new XElement(segment));
        }

        return parent.Element(segment);
    }

    private static int Config(XDocument document, string verb, string path, IDictionary<string, string> parameters)
    {
        var section = parameters["section"];
        parameters.Remove("section");

        if (verb == "set")
        {
            var root = document.Root;
            // Settings for a path always go into a location element of applicationHost.config,
            // since Apply drops /commit; appcmd honours /commit and by default can write to the
            // site's own web.config instead.
            if (path != null)
            {
                root = root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == path);
                if (root == null)
                {
                    root = new XElement("location", new XAttribute("path", path));
                    document.Root.Add(root);
                }
            }

            Apply(section.Split('/').Aggregate(root, Child), parameters);
            document.Save(ConfigFile);
            Console.WriteLine($"Applied configuration changes to section \"{section}\" for \"{path ?? "MACHINE/WEBROOT/APPHOST"}\"");
            return 0;
        }

        // As IIS does, the application's section comes from the web.config in its physical path
        var host = document.Root.Element("system.applicationHost");
        var application = path != null && path.Contains("/") ? Find(host, "app", path) : Find(host, "site", path)?.Element("application");
        if (application == null)
        {
            return Error($"Cannot find CONFIG object with identifier \"{path}\"");
        }

        var webConfig = Path.Combine(Environment.ExpandEnvironmentVariables((string)application.Element("virtualDirectory").Attribute("physicalPath")), "web.config");
        var names = section.Split('/');
        // Only the application's own web.config is read, so settings inherited from
        // applicationHost.config or its location elements are not shown as in appcmd's effective
        // view; an absent section prints as an empty element.
        var found = File.Exists(webConfig) ? names.Aggregate(XDocument.Load(webConfig).Root, (parent, name) => parent?.Element(name)) : null;
        var leaf = found ?? new XElement(names.Last());
        Console.WriteLine(names.Reverse().Skip(1).Aggregate(leaf, (child, name) => new XElement(name, child)).ToString());
        return 0;
    }
}
