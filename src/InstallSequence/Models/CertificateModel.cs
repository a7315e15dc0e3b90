/*
 * HTTPS settings for a deployment; CertificateType, None by default, decides whether
 * DefaultDeploymentSteps adds an HTTPS step. Clone is shallow, so copies share the
 * ExistingCertificate object.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using deploylib.Https.Interfaces;

namespace deploylib.InstallSequence.Models
{
    public class CertificateModel: ICloneable
    {
        public ICertificate ExistingCertificate { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public CertificateTypes CertificateType { get; set; } = CertificateTypes.None;
        public string OverwriteExistingBindings { get; set; } = string.Empty;
        public string Hostname { get; set; } = string.Empty;

        public enum CertificateTypes
        {
            SelfSigned,
            Existing,
            None
        }
    }
}
