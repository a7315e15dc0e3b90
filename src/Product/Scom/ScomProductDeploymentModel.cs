/*
 * Builds SCOM deployment models prefilled with the detected management server and copies a found
 * installation's server address into them. URL building matches the standalone edition.
 */
using deploylib.Common;
using deploylib.Https.Interfaces;
using deploylib.InstallSequence.Models;
using deploylib.Model;
using deploylib.Scom;

namespace deploylib.Product.Scom
{
	public class ScomProductDeploymentModel : IProductDeploymentModel
	{
		private readonly IWebServer _webServer;
		private readonly string _authenticationMethod;

		public ScomProductDeploymentModel(IWebServer webServer, string authenticationMethod)
		{
			_webServer = webServer;
			_authenticationMethod = authenticationMethod;
		}

		public void CopyInstallModelToDeploymentModel(InstallationModel installationModel, DeploymentModel deploymentModel)
		{
			((ScomDeploymentModel)deploymentModel).ManagementServerAddress = installationModel.ScomServer;
		}

		public DeploymentModel CreateEmptyDeploymentModel()
		{
			// The nested initializer sets AuthenticationMode on the existing IISConfig object
			// rather than replacing it. The registry lookup yields an empty string when no server
			// is found.
			return new ScomDeploymentModel(_webServer)
			{
				IISConfig = { AuthenticationMode = _authenticationMethod },
				ManagementServerAddress = ScomServerFinder.Find()
			};
		}

		public string GetUrl(DeploymentModel deploymentModel)
		{
			string url = deploymentModel.IsSSLConfigured ? "https://localhost/" : "http://localhost/";
			if (!deploymentModel.IISConfig.IsWebsiteRoot)
				url = url.WithEnding("/") + (deploymentModel.IISConfig.Application ?? "").WithEnding("/");
			return url;
		}

		public void UpdateProductSpecificModelValues(DeploymentModel deploymentModel) {}
	}
}
