/*
 * Fixed settings for the standalone edition: forms authentication, optional SSL, telemetry enabled
 * and side-by-side installs disabled.
 */
namespace deploylib.Product.DashboardServer
{
	public class DashboardServerProductConfiguration : IProductConfiguration
	{
		public bool IsSxsEnabled => false;
		public SslConfiguration Ssl => SslConfiguration.Optional;
		public string AuthenticationMethod => "forms";
		public bool UseExistingCertificates => false;
		public string PostDeployScriptName => "-dashboardserver";
		public bool IsTelemetryEnabled => true;
	}
}
