using System.Linq;
using System.Security.Cryptography.X509Certificates;
using deploylib.Crypto;
using deploylib.Https;
using deploylib.Https.Builder;
using deploylib.Https.Interfaces;
using Microsoft.Web.Administration;
using Ninject;
using Org.BouncyCastle.Security;
using Xunit;

namespace deploylib.Tests
{
    public class HttpsTests
    {
        [Fact]
        public void EndEntityIsSignedByItsAuthority()
        {
            var builder = new CertificateBuilder(new CertificateNaming(), new CryptoStrongPasswordGenerator());
            var authority = builder.CreateCertificateAuthority("velbevik.test");
            var endEntity = builder.CreateEndEntity("velbevik.test", authority);

            var authorityKey = DotNetUtilities.FromX509Certificate(((Certificate)authority).X509).GetPublicKey();
            DotNetUtilities.FromX509Certificate(((Certificate)endEntity).X509).Verify(authorityKey);
            Assert.Equal("velbevik.test", endEntity.IssuedTo);
        }

        [Fact]
        public void InstallExistingBindsTheCertificateByHash()
        {
            var certificate = new CertificateBuilder(new CertificateNaming(), new CryptoStrongPasswordGenerator()).CreateCertificateAuthority("existing.test");
            using (var iis = new IisSandbox())
            using (var store = new X509Store(StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                certificate.Import(store);
                try
                {
                    var installation = new StandardKernel(new HttpsNinjectModule()).Get<IProductCertificateInstallation>();
                    installation.InstallExisting("Default Web Site", "velbevik.test", certificate.Hash, new ConfigurationOptions());

                    var binding = new ServerManager().Sites["Default Web Site"].Bindings.Single(b => b.Protocol == "https");
                    Assert.Equal("*:443:velbevik.test", binding.BindingInformation);
                    Assert.Equal(certificate.Hash, binding.CertificateHash);
                    Assert.Equal(store.Name, binding.CertificateStoreName);
                }
                finally
                {
                    certificate.Remove(store);
                }
            }
        }
    }
}
