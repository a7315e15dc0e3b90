/*
 * End-to-end runs of Deployment.Deploy and Deployment.Uninstall inside an IisSandbox. Each test
 * checks the step names and errors the listener recorded and the lines the installation tools
 * appended to tools.log. NewInstall resets the process-wide GlobalDeploymentModel for each test,
 * so the tests depend on the assembly-level setting that turns off parallel runs. Each tool writes
 * one log line per run, so the log shows which tools ran, in what order, and with which arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dns = deploylib.Common.Dns;
using deploylib.Https;
using deploylib.Https.Interfaces;
using deploylib.InstallSequence;
using deploylib.InstallSequence.Models;
using deploylib.Model;
using deploylib.Product.DashboardServer;
using Ninject;
using Xunit;

namespace deploylib.Tests
{
    public class DeploymentTests
    {
        /// <summary>
        /// Keeps only step names and error texts; progress, command and output callbacks are
        /// ignored.
        /// </summary>
        private class RecordingListener : IDeploymentListener
        {
            public List<string> Steps { get; } = new List<string>();
            public List<string> Errors { get; } = new List<string>();

            public void StepChange(DeploymentStep step) => Steps.Add(step.Name);
            public void Command(double progress, DeploymentStep step, string line) { }
            public void RawCommand(string line) { }
            public void StandardOutput(DeploymentStep step, string standardOutput) { }
            public void StandardError(DeploymentStep step, string standardError) { }
            public void Error(DeploymentStep step, string error) => Errors.Add(error);
        }

        private readonly RecordingListener _listener = new RecordingListener();
        /// <summary>
        /// The product gets the web server implementation registered by HttpsNinjectModule.
        /// </summary>
        private readonly DashboardServerProduct _product = new DashboardServerProduct(new StandardKernel(new HttpsNinjectModule()).Get<IWebServer>());

        /// <summary>
        /// Writes an image file in the sandbox so the archive path exists, then resets the global
        /// model to version 4.2 with a self-signed certificate for velbevik.test.
        /// </summary>
        private DeploymentModel NewInstall(IisSandbox iis)
        {
            var image = Path.Combine(iis.Root, "current.image");
            File.WriteAllText(image, "image");
            GlobalDeploymentModel.Reset(new VersionModel { ArchivePath = image, ImageVersion = new Version(4, 2) }, new Dns(), _product);
            var model = GlobalDeploymentModel.Current;
            model.Certificate.CertificateType = CertificateModel.CertificateTypes.SelfSigned;
            model.Certificate.Hostname = "velbevik.test";
            return model;
        }

        /// <summary>
        /// tools.log exists only once some tool has run, so no run yields an empty array.
        /// </summary>
        private static string[] ToolsLog(IisSandbox iis) => File.Exists(iis.ToolsLog) ? File.ReadAllLines(iis.ToolsLog) : new string[0];

        [Fact]
        public void NewInstallRunsEveryStepWithTheModelsValues()
        {
            using (var iis = new IisSandbox())
            {
                var model = NewInstall(iis);
                var result = Deployment.Deploy(model, _listener, _product);

                Assert.True(result.Success, string.Join("\n", _listener.Errors));
                // Twelve steps are reported but only nine tool lines appear, so some steps run no
                // tool at all.
                Assert.Equal(12, _listener.Steps.Count);
                var log = ToolsLog(iis);
                // The first word of each line is the tool's file name without extension; velbevik
                // comes from the copy in the Path subfolder.
                Assert.Equal(new[] { "iis", "deploy", "iis", "iis", "iis", "velbevik", "velbevik", "iis", "iis" }, log.Select(l => l.Split(' ')[0]));
                // The pool is created with the NetworkService identity before any files are
                // deployed.
                Assert.Equal("iis pool --name=VelbeVik --identity=NetworkService", log[0]);
                Assert.Equal($"deploy --archive={model.Version.ArchivePath} --target={model.IISConfig.PhysicalPath}", log[1]);
                Assert.Equal($"iis application --website=Default Web Site --application=VelbeVik --pool=VelbeVik --path={model.IISConfig.PhysicalPath}", log[3]);
                // In self-signed mode the https command gets only the website and hostname, with
                // no certificate argument.
                Assert.Equal("iis https --website=Default Web Site --hostname=velbevik.test", log[7]);
            }
        }

        [Fact]
        public void NewInstallBindsTheExistingCertificateByItsHash()
        {
            using (var iis = new IisSandbox())
            using (var stored = new StoredCertificate())
            {
                var model = NewInstall(iis);
                model.Certificate.CertificateType = CertificateModel.CertificateTypes.Existing;
                model.Certificate.ExistingCertificate = stored.Certificate;

                Assert.True(Deployment.Deploy(model, _listener, _product).Success, string.Join("\n", _listener.Errors));
                // With an existing certificate, the same command gains its GetHashString as
                // --existingcertificate.
                Assert.Contains($"iis https --website=Default Web Site --hostname=velbevik.test --existingcertificate={stored.Certificate.GetHashString}", ToolsLog(iis));
            }
        }

        [Fact]
        public void UpgradeRunsTheUpgradeStepsWithBackupAndPlan()
        {
            using (var iis = new IisSandbox())
            {
                var existing = Path.Combine(iis.Root, "existing");
                var model = NewInstall(iis);
                model.Upgrade = new UpgradeModel { Version = new Version(4, 1), Path = existing, Website = "Default Web Site", Application = "Old" };
                // Backups go under the common application data folder. The finally block deletes
                // it only if this test created it, so backups made before the test survive.
                var backups = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VelbeVik");
                var hadBackups = System.IO.Directory.Exists(backups);
                try
                {
                    Assert.True(Deployment.Deploy(model, _listener, _product).Success, string.Join("\n", _listener.Errors));
                }
                finally
                {
                    if (!hadBackups) System.IO.Directory.Delete(backups, true);
                }

                // Deploy fills in both upgrade paths on the model, and the backup archive name
                // carries the old version 4.1.
                Assert.StartsWith(Path.Combine(backups, "Installer", "Backup", "4x", "velbevik-upgrade-4.1-"), model.Upgrade.UserDataArchive);
                Assert.EndsWith(".7z", model.Upgrade.UserDataArchive);
                Assert.EndsWith(".plan", model.Upgrade.UpgradePlanFile);
                var log = ToolsLog(iis);
                // The plan step gets the old installation's path, its version and the plan file;
                // the backup step then reuses that plan file.
                Assert.Contains($"upgrade plan --source={existing} --version=4.1 --plan={model.Upgrade.UpgradePlanFile}", log);
                Assert.Contains($"upgrade backup --source={existing} --plan={model.Upgrade.UpgradePlanFile} --backup={model.Upgrade.UserDataArchive}", log);
            }
        }

        [Fact]
        public void FailingCommandStopsTheSequence()
        {
            using (var iis = new IisSandbox())
            {
                var model = NewInstall(iis);
                // Without the archive, the deploy tool exits with code 2, so the files step fails.
                File.Delete(model.Version.ArchivePath);

                var result = Deployment.Deploy(model, _listener, _product);

                Assert.False(result.Success);
                // LastStep names the script resource of the step that failed.
                Assert.Equal("deploylib.InstallSequence.Steps.2-files.mustache", result.LastStep.ScriptResource);
                Assert.Contains("non-successful exit code", _listener.Errors.Single());
                // Only the pool command and the failing deploy ran, so nothing after the failure
                // was started.
                Assert.Equal(2, ToolsLog(iis).Length);
            }
        }

        [Fact]
        public void UninstallRunsTheCommandsOfEachEntry()
        {
            using (var iis = new IisSandbox())
            {
                var model = NewInstall(iis);
                // With no uninstall entries, Uninstall succeeds without reporting any step.
                Assert.True(Deployment.Uninstall(model, _listener).Success);
                Assert.Empty(_listener.Steps);

                model.Uninstall.Add(new UninstallModel { Path = "/srv/velbevik", IIS = model.IISConfig, DeletePool = true, DeleteFiles = true });
                Assert.True(Deployment.Uninstall(model, _listener).Success);

                // DeletePool and DeleteFiles produce a pool deletion, then file removal at the
                // entry's path.
                Assert.Equal(new[] { "iis deletepool --name=VelbeVik", "deploy --remove=/srv/velbevik" }, ToolsLog(iis));
            }
        }
    }
}
