/*
 * Describes the standalone edition: fixed settings, a deployment model tied to the given web
 * server, and installation matching that is the exact complement of the SCOM edition's.
 */
using System.Collections.Generic;
using System.Linq;
using deploylib.Common;
using deploylib.Https.Interfaces;
using deploylib.InstallSequence.Models;
using deploylib.Model;

namespace deploylib.Product.DashboardServer
{
	public class DashboardServerProduct : IProduct
	{
		public DashboardServerProduct(IWebServer webServer)
		{
			Configuration = new DashboardServerProductConfiguration();
			DeploymentModel = new DashboardServerProductDeploymentModel(webServer);
		}

		public string EditionName => "Dashboard Server";
		public string FullProductName => "VelbeVik DS Standalone";

		public IProductConfiguration Configuration { get; }
		public IProductDeploymentModel DeploymentModel { get; }

		public IEnumerable<InstallationModel> FilterMatchingInstallations(IEnumerable<InstallationModel> existingInstallations)
		{
			// Keeps only installations with no SCOM server recorded; a null ScomServer and an
			// empty one both count as standalone.
			return existingInstallations.Where(ei => ei.ScomServer.IsNullOrEmpty());
		}

		public string GetServerIdentityFromInstallation(InstallationModel installationModel) => null;
	}
}
