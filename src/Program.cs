/*
 * Console entry point for installing or uninstalling a product. It opens a file log and a Ninject
 * kernel, then picks the SCOM product when an argument is exactly "scom" and the dashboard server
 * product otherwise. It resets the global deployment model for that product and applies telemetry
 * settings. "uninstall" among the arguments selects Uninstall; otherwise Install offers upgradable
 * installations, prompts for the IIS destination, identity and HTTPS certificate, and deploys. The
 * exit code is 0 on success and 1 on failure or on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using deploylib.CommandLine;
using deploylib.Common;
using deploylib.Common.Username;
using deploylib.Https;
using deploylib.Https.Interfaces;
using deploylib.InstallSequence;
using deploylib.InstallSequence.Models;
using deploylib.Model;
using deploylib.Product;
using deploylib.Product.DashboardServer;
using deploylib.Product.Scom;
using deploylib.Settings;
using Ninject;
using Serilog;
using Serilog.Formatting.Display;

namespace deploylib
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Everything from Debug level up goes to deploylib.log, the file that the failure
			// messages below send the user to.
			Log.Logger = new LoggerConfiguration()
				.MinimumLevel.Debug()
				.WriteTo.File(new RemovePasswordSerilogFormatter(new MessageTemplateTextFormatter("{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Message:l}{NewLine}{Exception}")), "deploylib.log")
				.CreateLogger();
			try
			{
				var kernel = new StandardKernel(new HttpsNinjectModule());
				// args.Contains compares whole arguments case-sensitively, so "SCOM" or "--scom"
				// selects the dashboard server product.
				IProduct product = args.Contains("scom") ? (IProduct)new ScomProduct(kernel.Get<IWebServer>()) : new DashboardServerProduct(kernel.Get<IWebServer>());
				// Reset has to run before Current is read on the next line.
				GlobalDeploymentModel.Reset(VersionModel.Discover(), kernel.Get<IDns>(), product);
				var model = GlobalDeploymentModel.Current;
				// Telemetry comes from the settings on disk only when the product allows it;
				// otherwise it is switched off whatever the settings say.
				if (product.Configuration.IsTelemetryEnabled)
				{
					var settings = new SettingsDiskConfiguration().Read();
					(model.Telemetry.IsTelemetryEnabled, model.Telemetry.InstrumentationKey) = (settings.IsTelemetryEnabled, settings.InstrumentationKey);
				}
				else
				{
					model.Telemetry.IsTelemetryEnabled = false;
				}

				var ui = new DefaultConsoleUserInterface();
				ui.WriteLine($"{product.FullProductName} {model.Version.ImageVersion}");
				// When both "uninstall" and "scom" are given, Uninstall runs for the SCOM model.
				var result = args.Contains("uninstall") ? Uninstall(ui, model) : Install(ui, model, product, kernel);
				return result ? 0 : 1;
			}
			catch (Exception e)
			{
				Log.Fatal(e, "Deployment failed");
				// The console gets only the message, while the log above keeps the whole
				// exception.
				Console.WriteLine(e.Message);
				return 1;
			}
			finally
			{
				// Runs on every return and on exceptions, so log lines are written out before the
				// process exits.
				Log.CloseAndFlush();
			}
		}

		private static bool Install(IConsoleUserInterface ui, DeploymentModel model, IProduct product, IKernel kernel)
		{
			// Choose gives null when there is nothing to upgrade or the user answers 0, and a new
			// installation follows.
			var installation = Choose(ui, UpgradeDetection.FindUpgradableInstallations(model.Version.ImageVersion, product), "0 for a new installation");
			if (installation != null)
			{
				model.Upgrade = new UpgradeModel
				{
					Version = installation.Version, Path = installation.PhysicalPath, Website = installation.Website,
					Application = installation.Application, IsWebsiteRoot = installation.IsWebsiteRoot,
					SideBySide = product.Configuration.IsSxsEnabled && Confirm(ui, "Install side by side, keeping the existing installation?")
				};
				model.Identity.SetFromUsername(installation.PoolUser);
				// Unless this is a side-by-side upgrade, the existing installation's website,
				// application, pool and path become the IIS destination.
				if (!model.IsSxsUpgrade)
				{
					CopyDestination(installation, model.IISConfig);
				}
				product.DeploymentModel.CopyInstallModelToDeploymentModel(installation, model);
			}

			if (!model.IsInPlaceUpgrade)
			{
				PromptDestination(ui, model, product, kernel);
			}

			if (model is ScomDeploymentModel scom)
			{
				scom.ManagementServerAddress = ui.ValuePrompt("SCOM management server", scom.ManagementServerAddress);
			}

			product.DeploymentModel.UpdateProductSpecificModelValues(model);
			var result = Deployment.Deploy(model, new ConsoleDeploymentListener(ui), product);
			ui.WriteLine(result.Success ? $"{product.FullProductName} is installed: {product.DeploymentModel.GetUrl(model)}" : $"Installation failed at '{result.LastStep?.Name}': see deploylib.log");
			return result.Success;
		}

		private static void PromptDestination(IConsoleUserInterface ui, DeploymentModel model, IProduct product, IKernel kernel)
		{
			var existing = UpgradeDetection.FindExistingInstallations(model.Version.ImageVersion);
			var iis = model.IISConfig;
			// Each Warnings call runs before its prompt, so the warning reflects the model as it
			// stood before this answer, for example the default website name.
			iis.Website = ui.ValuePrompt("Website", iis.Website, warnings: Warnings(model, existing, InstallConflicts.Website));
			var application = ui.ValuePrompt("Application (/ for the website root)", iis.Application, warnings: Warnings(model, existing, InstallConflicts.Application));
			(iis.IsWebsiteRoot, iis.Application) = (application == "/", application == "/" ? string.Empty : application);
			iis.ApplicationPool = ui.ValuePrompt("Application pool", iis.ApplicationPool, warnings: Warnings(model, existing, InstallConflicts.ApplicationPool));
			iis.PhysicalPath = ui.ValuePrompt("Physical path", iis.PhysicalPath, warnings: Warnings(model, existing, InstallConflicts.PhysicalPath));

			var identity = ui.ValuePrompt("Application pool identity (NetworkService, or a user as DOMAIN\\user)", "NetworkService");
			if (!identity.Equals("NetworkService", StringComparison.InvariantCultureIgnoreCase))
			{
				model.Identity.SetFromUsername(kernel.Get<IUsernameNormalization>().Normalize(identity).ToFormat(DomainUsernameFormat.DownLevelLogon));
				model.Identity.Password = ui.ValuePrompt($"Password of {model.Identity.Username}", string.Empty, allowUseDefault: false);
			}

			// When SSL is disabled, the certificate type is None without a prompt.
			model.Certificate.CertificateType = product.Configuration.Ssl == SslConfiguration.Disabled
				? CertificateModel.CertificateTypes.None
				: ChooseCertificate(ui, model.Certificate, product.Configuration.Ssl == SslConfiguration.Optional, product.Configuration.UseExistingCertificates, kernel);
			if (model.Certificate.CertificateType != CertificateModel.CertificateTypes.None)
			{
				model.Certificate.Hostname = ui.ValuePrompt("Certificate hostname", model.Certificate.Hostname);
			}
		}

		private static CertificateModel.CertificateTypes ChooseCertificate(IConsoleUserInterface ui, CertificateModel certificate, bool optional, bool useExisting, IKernel kernel)
		{
			while (true)
			{
				// Choices that do not apply are dropped, and the first one left is the default.
				// With optional and useExisting, the list reads "none, self-signed, existing" and
				// Enter picks none; with neither, only "self-signed" remains.
				var kinds = new[] { optional ? "none" : null, "self-signed", useExisting ? "existing" : null }.Where(k => k != null).ToArray();
				var kind = ui.ValuePromptWithPredicate($"Secure the website with HTTPS: {string.Join(", ", kinds)}", kinds[0], kinds.Contains, "Answer one of the choices above");
				if (kind != "existing")
				{
					return kind == "none" ? CertificateModel.CertificateTypes.None : CertificateModel.CertificateTypes.SelfSigned;
				}

				List<ICertificate> certificates;
				// The store is disposed before the list is used, so the certificates are read
				// inside the using block.
				using (var store = kernel.Get<ICertificateStoreFactory>().OpenEndEntityStore())
				{
					certificates = store.List();
				}

				if (certificates.Count == 0)
				{
					ui.WriteLine("The certificate store holds no certificate");
				}

				// An empty store makes Choose return null without a prompt, as does answering 0.
				// The loop then asks the HTTPS question again.
				certificate.ExistingCertificate = Choose(ui, certificates, c => $"{c.IssuedTo}, expires {c.ExpirationDate} ({c.Thumbprint})", "a certificate", "0 for another HTTPS choice");
				if (certificate.ExistingCertificate != null)
				{
					return CertificateModel.CertificateTypes.Existing;
				}
			}
		}

		private static string[] Warnings(DeploymentModel model, IEnumerable<InstallationModel> existing, InstallConflicts conflict)
		{
			// null means no warning is shown, and the conflict's name is put into the text.
			return model.GetConflicts(existing).HasFlag(conflict) ? new[] { $"Warning: an existing installation already uses this {conflict}" } : null;
		}

		private static bool Uninstall(IConsoleUserInterface ui, DeploymentModel model)
		{
			// Both an empty list and answering 0 return false, giving exit code 1.
			var installation = Choose(ui, UpgradeDetection.FindExistingInstallations(model.Version.ImageVersion), "0 to cancel");
			if (installation == null)
			{
				return false;
			}

			// Every Confirm defaults to no, so pressing Enter throughout deletes nothing and only
			// records the installation's IIS destination.
			model.Uninstall.Add(new UninstallModel
			{
				Version = installation.Version, Path = installation.PhysicalPath,
				IIS = CopyDestination(installation, new IISModel()),
				DeletePool = Confirm(ui, $"Delete the application pool {installation.ApplicationPool}?"),
				DeleteApplication = Confirm(ui, $"Delete the application {installation.Path}?"),
				DeleteWebsite = Confirm(ui, $"Delete the website {installation.Website}?"),
				DeleteFiles = Confirm(ui, $"Delete the files in {installation.PhysicalPath}?")
			});
			var result = Deployment.Uninstall(model, new ConsoleDeploymentListener(ui));
			ui.WriteLine(result.Success ? "Uninstalled" : "Uninstall failed: see deploylib.log");
			return result.Success;
		}

		private static IISModel CopyDestination(InstallationModel installation, IISModel iis)
		{
			(iis.Website, iis.Application, iis.IsWebsiteRoot, iis.ApplicationPool, iis.PhysicalPath) =
				(installation.Website, installation.Application, installation.IsWebsiteRoot, installation.ApplicationPool, installation.PhysicalPath);
			// Returns the same instance it filled, so it can be used inside an object initializer,
			// as Uninstall does.
			return iis;
		}

		private static InstallationModel Choose(IConsoleUserInterface ui, IList<InstallationModel> installations, string none)
		{
			// "{i}" in the description uses the installation's ToString.
			return Choose(ui, installations, i => $"{i.Name} at {i} ({i.PhysicalPath})", "an installation", none);
		}

		private static T Choose<T>(IConsoleUserInterface ui, IList<T> items, Func<T, string> describe, string what, string none) where T : class
		{
			// An empty list returns null without printing or prompting.
			if (items.Count == 0)
			{
				return null;
			}

			for (var i = 0; i < items.Count; i++)
			{
				ui.WriteLine($"{i + 1}) {describe(items[i])}");
			}

			// The answers allowed run from 0 to Count, and the list is numbered from 1. With three
			// items, "2" returns items[1] and the default "0" returns null.
			var choice = ui.ValuePromptWithPredicate($"Choose {what}, or {none}", "0",
				c => int.TryParse(c, out var n) && n >= 0 && n <= items.Count, "Choose one of the numbers above");
			return choice == "0" ? null : items[int.Parse(choice) - 1];
		}

		private static bool Confirm(IConsoleUserInterface ui, string question)
		{
			// Only lowercase "yes" or "no" pass, and the default is "no".
			return ui.ValuePromptWithPredicate(question + " (yes/no)", "no", a => a == "yes" || a == "no", "Answer yes or no") == "yes";
		}
	}
}
