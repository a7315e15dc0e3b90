/*
 * Runs the built deploylib.exe as a child process against an IisSandbox, feeding its console
 * answers through standard input and checking the exit code, the printed output and the lines
 * written to the sandbox's ToolsLog. Run copies the program next to a "current.image" file and
 * starts it there. ExistingInstallation registers an application named Old for the upgrade and
 * uninstall tests to find. Each test disposes its sandbox, and the registry and backup-folder
 * tests undo what they add in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using deploylib.IIS.AppCmd;
using deploylib.IIS.Intermediate.Model;
using deploylib.IIS.Shared;
using Microsoft.Win32;
using Xunit;

namespace deploylib.Tests
{
    /// <summary>deploylib.exe as a user starts it: in its own folder beside the install image, on the stand-ins</summary>
    public class ProgramTests
    {
        /// <summary>
        /// The program is started from its own app folder, with the sandbox's Work folder as
        /// working directory, so its log lands in Work.
        /// </summary>
        private static (int ExitCode, string Output) Run(IisSandbox iis, string input, string arguments = "")
        {
            var app = Path.Combine(iis.Root, "app");
            System.IO.Directory.CreateDirectory(app);
            // Copies every DLL and every file starting with deploylib.exe, such as the executable
            // and any config beside it, overwriting copies left from an earlier Run in the same
            // sandbox.
            foreach (var file in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Concat(System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "deploylib.exe*")))
            {
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)), true);
            }
            File.WriteAllText(Path.Combine(app, "current.image"), "image");

            var start = new ProcessStartInfo(Path.Combine(app, "deploylib.exe"), arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = iis.Work
            };
            using (var process = Process.Start(start))
            {
                // Closing standard input after writing all answers ends the input stream, so a
                // prompt with no answer left reads end of input rather than waiting.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the child while the test waits.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private static string ExistingInstallation(IisSandbox iis, string authenticationMode)
        {
            var path = Path.Combine(iis.Root, "old");
            System.IO.Directory.CreateDirectory(path);
            // The version file and the authentication mode in web.config are what the upgrade test
            // expects to see again in the listing and the tool calls.
            File.WriteAllText(Path.Combine(path, "VELBEVIK_EXPLICIT_VERSION"), "4.1.0.0");
            File.WriteAllText(Path.Combine(path, "web.config"), $"<configuration><system.web><authentication mode=\"{authenticationMode}\" /></system.web></configuration>");
            new AppCmdCommandExecutor().Execute(new AppCmdInterpreter().CreateApplication(
                new ApplicationInfo { Name = "Old", Website = "Default Web Site", PhysicalPath = path, ApplicationPool = "DefaultAppPool" }), new NullExecutionOutput());
            return path;
        }

        [Fact]
        public void InstallsDashboardServerAskingAgainForAnEmptyPassword()
        {
            using (var iis = new IisSandbox())
            {
                // Four empty answers, the account, an empty password, then the real password and a
                // final empty answer.
                var (exitCode, output) = Run(iis, "\n\n\n\nCORP\\svc\n\ns3cret\n\n");

                Assert.Equal(0, exitCode);
                // Splitting on the prompt text gives one piece more than the number of
                // occurrences, so 2 means the password was asked for twice.
                Assert.Equal(2, output.Split(new[] { @"Password of CORP\svc" }, StringSplitOptions.None).Length - 1);
                Assert.Contains("Secure the website with HTTPS: none, self-signed\t", output);
                Assert.Contains("is installed: http://localhost/VelbeVik/", output);
                var tools = File.ReadAllLines(iis.ToolsLog);
                Assert.Equal(@"iis pool --name=VelbeVik --identity=SpecificUser --username=CORP\svc --passwordbase64=czNjcmV0", tools[0]);
                Assert.Contains(tools, t => t.StartsWith("velbevik telemetry") && t.Contains("--enabled=True"));
                // Exactly eight tool calls, the pool call being the first.
                Assert.Equal(8, tools.Length);
                var log = File.ReadAllText(Path.Combine(iis.Work, "deploylib.log"));
                // The log must hold only a masked password value, with neither the typed password
                // nor the encoded form from the pool call.
                Assert.Contains("--passwordbase64=\"******\"", log);
                Assert.DoesNotContain("s3cret", log);
                Assert.DoesNotContain("czNjcmV0", log);
            }
        }

        [Fact]
        public void InstallsScomEditionWithTheServerFoundInTheRegistry()
        {
            const string operationsManager = @"Software\Microsoft\Microsoft Operations Manager";
            using (var iis = new IisSandbox())
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Creating the SDK Service key in the 64-bit registry view is what the scom run is
                // expected to turn into --server=localhost.
                hklm.CreateSubKey(operationsManager + @"\3.0\SDK Service").Dispose();
                try
                {
                    var (exitCode, _) = Run(iis, "\n\n\n\n\n\n\n", "scom");

                    Assert.Equal(0, exitCode);
                    Assert.Contains(File.ReadAllLines(iis.ToolsLog), t => t.StartsWith("velbevik scom") && t.EndsWith("--server=localhost"));
                }
                finally
                {
                    hklm.DeleteSubKeyTree(operationsManager);
                }
            }
        }

        [Fact]
        public void UpgradesTheChosenInstallationKeepingItsAuthentication()
        {
            using (var iis = new IisSandbox())
            {
                var existing = ExistingInstallation(iis, "Windows");
                var backups = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VelbeVik");
                // Remembers whether the backup folder already existed, so cleanup deletes it only
                // when this test created it.
                var hadBackups = System.IO.Directory.Exists(backups);
                try
                {
                    // Answer 1 picks the first listed installation, which is the Old application
                    // made above.
                    var (exitCode, output) = Run(iis, "1\n");

                    Assert.Equal(0, exitCode);
                    Assert.Contains($"1) VelbeVik 4.1.0.0 at Old ({existing})", output);
                    var tools = File.ReadAllLines(iis.ToolsLog);
                    Assert.Contains(tools, t => t.StartsWith($"upgrade plan --source={existing} --version=4.1.0.0"));
                    Assert.Contains($"iis application --website=Default Web Site --application=Old --pool=DefaultAppPool --path={existing}", tools);
                    Assert.Contains($"velbevik authentication --path={existing} --mode=windows", tools);
                }
                finally
                {
                    if (!hadBackups && System.IO.Directory.Exists(backups)) System.IO.Directory.Delete(backups, true);
                }
            }
        }

        [Fact]
        public void UninstallsTheChosenParts()
        {
            using (var iis = new IisSandbox())
            {
                ExistingInstallation(iis, "Forms");

                // Picks installation 1, then answers yes, yes, no, no; the only tool calls must be
                // deleting the application and then its pool.
                var (exitCode, _) = Run(iis, "1\nyes\nyes\nno\nno\n", "uninstall");

                Assert.Equal(0, exitCode);
                Assert.Equal(new[] { "iis deleteapplication --website=Default Web Site --application=Old", "iis deletepool --name=DefaultAppPool" },
                    File.ReadAllLines(iis.ToolsLog));
            }
        }
    }
}
