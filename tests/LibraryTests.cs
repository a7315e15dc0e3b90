/*
 * Tests separate library helpers: XDT config transforms, disk settings, username normalisation,
 * directory deletion, ScomServerFinder's registry lookup, SID lookup, and process output capture.
 * Each test sets up its own temporary folder, registry keys or processes and cleans them up
 * afterwards. The settings test changes the process's current folder and restores it in a finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using deploylib.CommandLine;
using deploylib.Common;
using deploylib.Common.Username;
using deploylib.Https;
using deploylib.Scom;
using deploylib.Settings;
using deploylib.Xdt;
using Microsoft.Win32;
using Ninject;
using Xunit;

namespace deploylib.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Input config whose environment value the resource transform replaces.
        /// </summary>
        private const string Web = "<configuration><appSettings><add key=\"environment\" value=\"dev\" /></appSettings></configuration>";

        [Fact]
        public void XdtTransformsFileTextAndResource()
        {
            using (var folder = new TempFolder())
            {
                var input = Path.Combine(folder.Path, "web.config");
                var output = Path.Combine(folder.Path, "out.config");
                var transformFile = Path.Combine(folder.Path, "web.Test.config");
                File.WriteAllText(input, Web);
                File.WriteAllText(transformFile, "<configuration xmlns:xdt=\"http://schemas.microsoft.com/XML-Document-Transform\"><appSettings><add key=\"extra\" value=\"1\" xdt:Transform=\"Insert\" /></appSettings></configuration>");
                var log = new StringWriter();

                // With TransformIsFile set, the third argument is read as a path.
                Assert.True(Xdt.Xdt.Transform(log, input, transformFile, output, new XmlGenericTransformOptions { TransformIsFile = true }));
                Assert.Contains("<add key=\"extra\" value=\"1\" />", File.ReadAllText(output));

                // Without it, the same argument is taken as the transform's XML text.
                Assert.True(Xdt.Xdt.Transform(log, input, File.ReadAllText(transformFile).Replace("extra", "text"), output, new XmlGenericTransformOptions()));
                Assert.Contains("<add key=\"text\" value=\"1\" />", File.ReadAllText(output));

                // The transform comes from an embedded resource; PreExecutionStep replaces the
                // placeholder in its text before it is applied.
                Assert.True(Xdt.Xdt.TransformByResource(log, input, "deploylib.Tests.web.Release.config", output,
                    new XmlResourceTransformOptions { PreExecutionStep = x => x.Replace("$ENVIRONMENT$", "production") }));
                Assert.Contains("<add key=\"environment\" value=\"production\" />", File.ReadAllText(output));

                var missing = Path.Combine(folder.Path, "missing.config");
                // A missing input throws ArgumentException whose message names the input and
                // output paths.
                var error = Assert.Throws<ArgumentException>(() => Xdt.Xdt.Transform(log, missing, transformFile, output, new XmlGenericTransformOptions { TransformIsFile = true }));
                Assert.Contains($"[{missing}]->[{output}]", error.Message);
            }
        }

        [Fact]
        public void SettingsAreWrittenReadAndDefaulted()
        {
            // Read and Write are pointed at an empty temp folder through the current folder, which
            // is restored in the finally block.
            var previous = Environment.CurrentDirectory;
            using (var folder = new TempFolder())
            {
                Environment.CurrentDirectory = folder.Path;
                try
                {
                    var settings = new SettingsDiskConfiguration();
                    // With nothing saved, telemetry defaults to on and the key defaults to the
                    // placeholder.
                    var missing = settings.Read();
                    Assert.True(missing.IsTelemetryEnabled);
                    Assert.Equal("YOUR_INSTRUMENTATION_KEY", missing.InstrumentationKey);

                    settings.Write(new SettingsModel { IsTelemetryEnabled = false, InstrumentationKey = "key-1" });
                    var read = new SettingsDiskConfiguration().Read();
                    Assert.False(read.IsTelemetryEnabled);
                    Assert.Equal("key-1", read.InstrumentationKey);

                    var empty = Path.Combine(folder.Path, "empty.json");
                    File.WriteAllText(empty, "{ \"telemetryEnabled\": false, \"instrumentationKey\": \"\" }");
                    // An empty key in the file is read back as the placeholder default.
                    Assert.Equal("YOUR_INSTRUMENTATION_KEY", settings.TryReadSpecific(empty).InstrumentationKey);
                }
                finally
                {
                    Environment.CurrentDirectory = previous;
                }
            }
        }

        [Fact]
        public void UsernamesNormaliseFromEachFormat()
        {
            var normalization = new StandardKernel(new HttpsNinjectModule()).Get<IUsernameNormalization>();

            // Backslash, leading backslash and forward slash all parse as down-level logon, and @
            // as a user principal name. A bare name takes the machine's current domain with format
            // Unknown.
            foreach (var (text, domain, format) in new[]
            {
                (@"CORP\jane", "CORP", DomainUsernameFormat.DownLevelLogon),
                (@"\CORP\jane", "CORP", DomainUsernameFormat.DownLevelLogon),
                ("jane@CORP", "CORP", DomainUsernameFormat.UserPrincipalName),
                ("CORP/jane", "CORP", DomainUsernameFormat.DownLevelLogon),
                ("jane", new WindowsDomain().Current, DomainUsernameFormat.Unknown)
            })
            {
                var user = normalization.Normalize(text);
                Assert.Equal(("jane", domain, format), (user.Username, user.Domain, user.SourceFormat));
            }

            var corp = normalization.Normalize(@"CORP\jane");
            Assert.Equal(@"CORP\jane", corp.ToFormat(DomainUsernameFormat.DownLevelLogon));
            Assert.Equal("jane@CORP", corp.ToFormat(DomainUsernameFormat.UserPrincipalName));
            // The filesystem-safe form is the upper-cased user and domain joined by a dot.
            Assert.Equal("JANE.CORP", corp.ToFormat(DomainUsernameFormat.FilesystemSafe));
            var local = new NormalizedUsername { Username = "jane", Domain = string.Empty };
            // Without a domain, the slash option still writes a leading backslash.
            Assert.Equal(@"\jane", local.ToFormat(DomainUsernameFormat.DownLevelLogon, includeDomainAbsenceSlash: true));
            // An empty domain becomes NODOMAIN in the filesystem-safe form.
            Assert.Equal("JANE.NODOMAIN", local.ToFormat(DomainUsernameFormat.FilesystemSafe));
            // Unknown is not a format that can be written out.
            Assert.Throws<ArgumentException>(() => local.ToFormat(DomainUsernameFormat.Unknown));
            // Input with too many backslash-separated parts cannot be normalised.
            Assert.Throws<InvalidOperationException>(() => normalization.Normalize(@"A\B\C\D"));
        }

        [Fact]
        public void DirectoryDeleteKeepsHiddenFilesAndTheirFolders()
        {
            using (var folder = new TempFolder())
            {
                var root = Path.Combine(folder.Path, "site");
                System.IO.Directory.CreateDirectory(Path.Combine(root, "bin"));
                System.IO.Directory.CreateDirectory(Path.Combine(root, "App_Data", "keep"));
                File.WriteAllText(Path.Combine(root, "bin", "a.dll"), "a");
                File.WriteAllText(Path.Combine(root, "web.config"), "w");
                File.WriteAllText(Path.Combine(root, "App_Data", "keep", ".secret"), "s");
                var output = new StringWriter();

                // Delete returns false when a hidden file remains. Unrelated files and folders are
                // still removed, while the hidden file and the folders above it stay.
                Assert.False(Common.Directory.Delete(root, output));

                Assert.False(System.IO.Directory.Exists(Path.Combine(root, "bin")));
                Assert.False(File.Exists(Path.Combine(root, "web.config")));
                Assert.True(File.Exists(Path.Combine(root, "App_Data", "keep", ".secret")));
                Assert.Contains("as it's marked as hidden, read-only or system", output.ToString());
                Assert.Contains($"Skipping '{root}' because a child directory or file is marked as hidden", output.ToString());

                File.Delete(Path.Combine(root, "App_Data", "keep", ".secret"));
                // With the hidden file gone, the whole tree is deleted and true is returned.
                Assert.True(Common.Directory.Delete(root, output));
                Assert.False(System.IO.Directory.Exists(root));

                var file = Path.Combine(folder.Path, "not-a-folder.txt");
                File.WriteAllText(file, "f");
                // A file path is not deleted as a folder. One retry with no delay keeps this
                // failure fast.
                Assert.False(Common.Directory.Delete(file, output, retries: 1, retryDistance: 0));
            }
        }

        [Fact]
        public void ScomServerIsFoundInTheRegistry()
        {
            // Registry64.Hklm opens HKLM; the finally block removes the whole key tree created
            // below.
            const string operationsManager = @"Software\Microsoft\Microsoft Operations Manager";
            using (var hklm = Registry64.Hklm())
            {
                try
                {
                    // With no keys present, Find returns an empty string.
                    Assert.Equal(string.Empty, ScomServerFinder.Find());

                    using (var parent = hklm.CreateSubKey(operationsManager + @"\3.0\Agent Management Groups\GROUP1\Parent Health Services\0"))
                    {
                        parent.SetValue("NetworkName", "scom01.corp");
                    }
                    // The parent health service's NetworkName value is returned.
                    Assert.Equal("scom01.corp", ScomServerFinder.Find());

                    hklm.CreateSubKey(operationsManager + @"\3.0\SDK Service").Dispose();
                    // Once the SDK Service key exists, Find answers localhost, even though the
                    // parent entry is still present.
                    Assert.Equal("localhost", ScomServerFinder.Find());
                }
                finally
                {
                    // Passing false keeps the cleanup from throwing when the key was never
                    // created.
                    hklm.DeleteSubKeyTree(operationsManager, false);
                }
            }
        }

        [Fact]
        public void SidLookupNeedsAUserAndAnswersNullForUnknownAccounts()
        {
            // An empty user name throws ArgumentNullException, not a lookup failure.
            Assert.Throws<ArgumentNullException>(() => NtUserSidFinder.Find(string.Empty, "CORP"));
            // An account that cannot be resolved gives null.
            Assert.Null(NtUserSidFinder.Find("no-such-user-" + Guid.NewGuid().ToString("N"), "NOSUCHDOMAIN"));
        }

        [Fact]
        public void StdoutCaptureTrimsOutputAndHandsOnFailures()
        {
            // Capture trims surrounding whitespace from the output.
            Assert.Equal("hello", StdoutCapture.Capture("sh", "-c \"echo '  hello  '\""));

            string failed = null;
            // A non-zero exit yields an empty string and passes the captured output to the
            // callback.
            Assert.Equal(string.Empty, StdoutCapture.Capture("sh", "-c \"echo oops; exit 3\"", handleFailedStdout: s => failed = s));
            Assert.Equal("oops", failed.Trim());

            // A limit of 0.01 minutes, about 0.6 seconds, cuts the ten-second sleep short; the
            // timeout surfaces as an inner exception.
            var hung = new HiddenProcess { Command = "sleep", Arguments = "10", MaxExecutionTimeMinutes = 0.01 };
            Assert.Equal("Execution timed out", Assert.Throws<InvalidOperationException>(hung.ExecuteAndWait).InnerException.Message);
        }
    }
}
