/*
 * Switches read by ProductCertificateInstallation to decide whether bindings are cleared, replaced
 * or reused, and whether the certificate chain is rebuilt or repaired.
 */
namespace deploylib.Https.Interfaces
{
    public class ConfigurationOptions
    {
        public BindingBehaviour BindingBehaviour { get; set; }
        public bool ForceChainRecreation { get; set; }
        public bool AllowCertificateDeletion { get; set; }
        public bool DestroyExistingBindings { get; set; }
        public bool OverwriteExistingBindings { get; set; }
    }
}
