/*
 * Holds the process-wide deployment model and rebuilds it for a product. The product's deployment
 * model supplies the empty instance, then executable locations, IIS defaults, hostname, version
 * and a telemetry id are filled in. Current is a plain settable static, so readers see whatever
 * the last Reset or direct assignment left there.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using deploylib.Common;
using deploylib.Crypto;
using deploylib.Https.Interfaces;
using deploylib.InstallSequence.Models;
using deploylib.Product;
using Serilog;

namespace deploylib.Model
{
	public static class GlobalDeploymentModel
	{
		public static DeploymentModel Current { get; set; }

		public static void Reset(VersionModel installImage, IDns dns, IProduct product) => Current = CreateEmpty(installImage, dns, product);

		private static DeploymentModel CreateEmpty(VersionModel installImage, IDns dns, IProduct product)
		{
			DeploymentModel model = product.DeploymentModel.CreateEmptyDeploymentModel();
			model.Exe = new ExeLocationModel
			{
				Deploy = ApplicationFinder.Find("deploy.exe"),
				IIS = ApplicationFinder.Find("iis.exe"),
				Upgrade = ApplicationFinder.Find("upgrade.exe"),
				Config = ApplicationFinder.Find(@"Path/velbevik.exe")
			};
			// Replaces whatever IISConfig the product's empty model came with, so IIS settings
			// made in CreateEmptyDeploymentModel are discarded. Authentication is taken again from
			// the product configuration.
			model.IISConfig = new IISModel
			{
				IsWebsiteRoot = false,
				Application = Defaults.ApplicationName,
				ApplicationPool = Defaults.ApplicationName,
				PhysicalPath = Defaults.InstallationDirectory(),
				WebsitePhysicalPath = Defaults.InstallationDirectory(),
				Website = Defaults.WebsiteName,
				AuthenticationMode = product.Configuration.AuthenticationMethod
			};
			model.Certificate.Hostname = dns.Hostname();
			model.Upgrade = null;
			model.Version = installImage;
			model.Telemetry.UserId = MD5Hash.Digest(WindowsIdentity.GetCurrent().Name);
			return model;
		}
	}
}
