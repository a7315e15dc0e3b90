/*
 * Describes the SCOM edition: an installation counts as SCOM when it has a recorded management
 * server, and that server address serves as the installation's identity.
 */
using System.Collections.Generic;
using System.Linq;
using deploylib.Common;
using deploylib.Https.Interfaces;
using deploylib.InstallSequence.Models;
using deploylib.Model;

namespace deploylib.Product.Scom
{
	public class ScomProduct : IProduct
	{
		public ScomProduct(IWebServer webServer)
		{
			Configuration = new ScomProductConfiguration();
			// Configuration is assigned first because its authentication method is handed to the
			// deployment model here.
			DeploymentModel = new ScomProductDeploymentModel(webServer, Configuration.AuthenticationMethod);
		}

		public string EditionName => "SCOM";
		public string FullProductName => "VelbeVik DS for SCOM";

		public IProductConfiguration Configuration { get; }
		public IProductDeploymentModel DeploymentModel { get; }

		public IEnumerable<InstallationModel> FilterMatchingInstallations(IEnumerable<InstallationModel> existingInstallations)
		{
			// Exact complement of the standalone filter, so each installation matches exactly one
			// edition.
			return existingInstallations.Where(ei => !ei.ScomServer.IsNullOrEmpty());
		}

		public string GetServerIdentityFromInstallation(InstallationModel installationModel)
		{
			return installationModel.ScomServer;
		}
	}
}
