/*
 * Creates plain deployment models for the standalone edition and builds its local browse URL;
 * copying from an installation and product-specific updates do nothing.
 */
using deploylib.Common;
using deploylib.Https.Interfaces;
using deploylib.InstallSequence.Models;
using deploylib.Model;

namespace deploylib.Product.DashboardServer
{
	public class DashboardServerProductDeploymentModel : IProductDeploymentModel
	{
		private readonly IWebServer _webServer;

		public DashboardServerProductDeploymentModel(IWebServer webServer)
		{
			_webServer = webServer;
		}

		public void CopyInstallModelToDeploymentModel(InstallationModel installationModel, DeploymentModel deploymentModel) {}

		public DeploymentModel CreateEmptyDeploymentModel()
		{
			return new DeploymentModel(_webServer);
		}

		public string GetUrl(DeploymentModel deploymentModel)
		{
			// The scheme follows IsSSLConfigured. A website-root install keeps the bare host URL;
			// otherwise the application name is appended after a slash, with a null name read as
			// empty.
			string url = deploymentModel.IsSSLConfigured ? "https://localhost/" : "http://localhost/";
			if (!deploymentModel.IISConfig.IsWebsiteRoot)
				url = url.WithEnding("/") + (deploymentModel.IISConfig.Application ?? "").WithEnding("/");
			return url;
		}

		public void UpdateProductSpecificModelValues(DeploymentModel deploymentModel) {}
	}
}
