/*
 * Runs a stream of appcmd fetch commands, captures their output and reads it as an add element
 * with a processModel child to report who a pool runs as. The nested classes are XmlSerializer
 * mappings for that XML. One StringWriter per instance holds the capture and is cleared on each
 * Execute, so repeated runs do not accumulate text. The caller's output gets the parsed identity
 * alone.
 */
using deploylib.IIS.AppCmd.Intermediate;
using deploylib.IIS.Intermediate.Model;
using deploylib.IIS.Intermediate;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using deploylib.Common;
using deploylib.IIS.Shared;

namespace deploylib.IIS.AppCmd.Intermediate
{
    public class EchoPoolIdentityCommand : IAppCmdCommand
    {
        [XmlRoot(ElementName="processModel")]
        public class ProcessModel {
            [XmlAttribute(AttributeName="identityType")]
            public string IdentityType { get; set; }
            [XmlAttribute(AttributeName="userName")]
            public string UserName { get; set; }
            [XmlAttribute(AttributeName="password")]
            public string Password { get; set; }
            [XmlAttribute(AttributeName="idleTimeout")]
            public string IdleTimeout { get; set; }
            [XmlAttribute(AttributeName="maxProcesses")]
            public string MaxProcesses { get; set; }
        }

        [XmlRoot(ElementName="periodicRestart")]
        public class PeriodicRestart {
            [XmlElement(ElementName="schedule")]
            public string Schedule { get; set; }
            [XmlAttribute(AttributeName="time")]
            public string Time { get; set; }
        }

        [XmlRoot(ElementName="recycling")]
        public class Recycling {
            [XmlElement(ElementName="periodicRestart")]
            public PeriodicRestart PeriodicRestart { get; set; }
        }

        [XmlRoot(ElementName="add")]
        public class Add {
            [XmlElement(ElementName="processModel")]
            public ProcessModel ProcessModel { get; set; }
        }

        /// <summary>
        /// Rendered before execution and kept for the instance's lifetime, so each Execute reruns
        /// the same fetch commands.
        /// </summary>
        private readonly AppCmdCommandStream   _fetch;
        private readonly StringWriter          _stdout;

        public EchoPoolIdentityCommand(AppCmdCommandStream fetchConfiguration)
        {
            _fetch  = fetchConfiguration;
            _stdout = new StringWriter();
        }

        /// <inheritdoc />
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

                // As in the authentication echo, fetch commands run without the dryRun flag. The
                // first false return ends the method with false before anything is written.
                var iter = _fetch.Commands.GetEnumerator();

                while (iter.MoveNext())
                {
                    if (!iter.Current!.Execute(appCmdPath, capture))
                    {
                        return false;
                    }
                }

                output.WriteResultText(ParseIdentity(_stdout.ToString()));
                return true;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to echo and parse application pool details", e);
            }
        }

        private String ParseIdentity(String stdout)
        {
            // Empty capture throws here, outside the try, and is wrapped by Execute's catch. A
            // missing processModel element throws inside the try below and is reported with the
            // raw stdout.
            if (stdout.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(stdout));
            }

            try
            {
                var serializer    = new XmlSerializer(typeof(Add));
                var add = (Add)serializer.Deserialize(new StringReader(stdout));

                // The attribute is compared case-sensitively with the enum member's name,
                // SpecificUser. For identityType="SpecificUser" userName="svc" the result is svc;
                // for identityType="NetworkService" it is NetworkService. The password attribute
                // is mapped but never returned.
                if (add.ProcessModel.IdentityType == Enum.GetName(typeof(IdentityType), IdentityType.SpecificUser))
                {
                    return add.ProcessModel.UserName;
                }

                return add.ProcessModel.IdentityType;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Failed to parse pool XML from stdout [{stdout}]", e);
            }
        }
    }
}
