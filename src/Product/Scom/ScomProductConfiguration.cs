/*
 * Fixed settings for the SCOM edition: forms authentication, optional SSL, side-by-side installs
 * enabled and telemetry disabled.
 */
namespace deploylib.Product.Scom
{
	public class ScomProductConfiguration : IProductConfiguration
	{
		public bool IsSxsEnabled => true;
		public SslConfiguration Ssl => SslConfiguration.Optional;
		public string AuthenticationMethod => "forms";
		public bool UseExistingCertificates => false;
		public string PostDeployScriptName => "-scom";
		public bool IsTelemetryEnabled => false;
	}
}
