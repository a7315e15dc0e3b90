/*
 * Runs a stream of appcmd fetch commands, captures their output and parses it as a system.web XML
 * fragment to report the authentication mode. The nested classes map that fragment for
 * XmlSerializer. The capture lives in one StringWriter owned by the instance and cleared at the
 * start of each Execute, so a reused instance parses only its latest run. The caller's output
 * receives only the parsed mode, never the raw XML.
 */
using deploylib.IIS.AppCmd.Intermediate;
using deploylib.IIS.Intermediate;
using deploylib.IIS.Shared;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using deploylib.Common;

namespace deploylib.IIS.AppCmd.Intermediate
{
    public class EchoAuthenticationCommand : IAppCmdCommand
    {
        [XmlRoot(ElementName = "forms")]
        public class Forms
        {
            [XmlElement(ElementName = "credentials")]
            public string Credentials { get; set; }
            [XmlAttribute(AttributeName = "loginUrl")]
            public string LoginUrl { get; set; }
            [XmlAttribute(AttributeName = "name")]
            public string Name { get; set; }
        }

        [XmlRoot(ElementName = "authentication")]
        public class Authentication
        {
            [XmlElement(ElementName = "forms")]
            public Forms Forms { get; set; }
            [XmlElement(ElementName = "passport")]
            public string Passport { get; set; }
            [XmlAttribute(AttributeName = "mode")]
            public string Mode { get; set; }
        }

        [XmlRoot(ElementName = "system.web")]
        public class SystemWeb
        {
            [XmlElement(ElementName = "authentication")]
            public Authentication Authentication { get; set; }
        }

        private readonly AppCmdCommandStream _fetch;
        private readonly StringWriter         _stdout;

        public EchoAuthenticationCommand(AppCmdCommandStream fetch)
        {
            _fetch = fetch;
            _stdout = new StringWriter();
        }

        public Boolean Execute(String appCmdPath, IExecutionOutput output, Boolean dryRun = false)
        {
            if (appCmdPath.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(appCmdPath));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            try
            {
                _stdout.GetStringBuilder().Clear();
                var capture = new TextWriterExecutionOutput(TextWriter.Null, _stdout);

                // The fetch commands run with dryRun left at its default, so they execute even
                // when this command is called with dryRun true. The first one returning false ends
                // the method with false and nothing written.
                var iter = _fetch.Commands.GetEnumerator();
                while (iter.MoveNext())
                {
                    if (!iter.Current!.Execute(appCmdPath, capture)) return false;
                }

                output.WriteResultText(ParseAuthenticationMode(_stdout.ToString()));
                return true;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to echo and parse authentication mode settings", e);
            }
        }

        private String ParseAuthenticationMode(String stdout)
        {
            if (stdout.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(stdout));
            }

            try
            {
                var serializer = new XmlSerializer(typeof(SystemWeb));
                var systemWeb = (SystemWeb)serializer.Deserialize(new StringReader(stdout));
                // An empty or missing mode attribute yields anon; otherwise the mode is
                // lowercased, so mode="Windows" is reported as windows. A document without an
                // authentication element makes this property access throw, which the catch reports
                // together with the raw stdout.
                return systemWeb.Authentication.Mode.IsNullOrEmpty() ? "anon" : systemWeb.Authentication.Mode.ToLowerInvariant();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to parse authentication model XML from stdout [{stdout}]", e);
            }
        }
    }
}
