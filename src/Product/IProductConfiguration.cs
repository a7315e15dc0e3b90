/*
 * Product settings: SxS support, SSL as disabled, optional or required, authentication method,
 * certificate reuse, post-deploy script name and telemetry.
 */
namespace deploylib.Product
{
    public enum SslConfiguration
    {
        Disabled, Optional, Required
    }

    public interface IProductConfiguration
    {
        bool IsSxsEnabled { get; }
        SslConfiguration Ssl { get; }
        string AuthenticationMethod { get; }

        bool UseExistingCertificates { get; }

        string PostDeployScriptName { get; }

        bool IsTelemetryEnabled { get; }
    }
}
