/*
 * Tests certificate creation, installation and IIS binding from the Https library. Most services
 * are resolved from a Ninject kernel with HttpsNinjectModule, and IIS changes are made inside an
 * IisSandbox. The tests read the machine's certificate stores directly and remove what they
 * created.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using deploylib.CommandLine;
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
            // Both certificates come from the same builder, and the end entity is created against
            // the authority.
            var builder = new CertificateBuilder(new CertificateNaming(), new CryptoStrongPasswordGenerator());
            var authority = builder.CreateCertificateAuthority("velbevik.test");
            var endEntity = builder.CreateEndEntity("velbevik.test", authority);

            // The cast reaches the underlying X509Certificate2. BouncyCastle's Verify throws when
            // the signature does not match the key, so no separate assertion is needed.
            var authorityKey = DotNetUtilities.FromX509Certificate(((Certificate)authority).X509).GetPublicKey();
            DotNetUtilities.FromX509Certificate(((Certificate)endEntity).X509).Verify(authorityKey);
            Assert.Equal("velbevik.test", endEntity.IssuedTo);
        }

        [Fact]
        public void InstallSelfSignedCreatesTheChainAndBindsItsEndEntity()
        {
            using (new IisSandbox())
            {
                var installation = new StandardKernel(new HttpsNinjectModule()).Get<IProductCertificateInstallation>();
                try
                {
                    if (Type.GetType("Mono.Runtime") != null)
                    {
                        // Mono's stores keep no friendly names, by which the chain's certificates are found after their creation
                        Assert.Throws<MissingCertificateException>(() => installation.InstallSelfSigned("Default Web Site", "velbevik.test", new ConfigurationOptions()));
                    }
                    else
                    {
                        var bound = installation.InstallSelfSigned("Default Web Site", "velbevik.test", new ConfigurationOptions());
                        // The end entity is bound on port 443 twice, for the hostname and for
                        // localhost; bindings are picked out by matching its hash.
                        Assert.Equal(new[] { "*:443:velbevik.test", "*:443:localhost" },
                            new ServerManager().Sites["Default Web Site"].Bindings.Where(b => b.CertificateHash.SequenceEqual(bound.Hash)).Select(b => b.BindingInformation));
                    }

                    // The authority's subject carries the hostname in upper case. The end entity
                    // is in the LocalMachine My store, which X509Store uses when no store name is
                    // given.
                    var authority = Installed(new X509Store(StoreName.Root, StoreLocation.LocalMachine), "CN=VelbeVik self-signed CA for VELBEVIK.TEST", remove: false);
                    var endEntity = Installed(new X509Store(StoreLocation.LocalMachine), "CN=velbevik.test", remove: false);
                    Assert.Equal(authority.Subject, endEntity.Issuer);
                }
                finally
                {
                    // Runs even when the assertions fail, removing every match by subject so later
                    // runs find exactly one.
                    Installed(new X509Store(StoreName.Root, StoreLocation.LocalMachine), "CN=VelbeVik self-signed CA for VELBEVIK.TEST", remove: true);
                    Installed(new X509Store(StoreLocation.LocalMachine), "CN=velbevik.test", remove: true);
                }
            }
        }

        /// <summary>
        /// Reports an authority without an end entity, and both getters return null.
        /// </summary>
        private class OrphanedAuthority : IProductCertificates
        {
            public bool HasAuthority(string hostname) => true;
            public bool HasEndEntity(string hostname) => false;
            public ICertificate GetEndEntity(string hostname) => null;
            public ICertificate GetAuthority(string hostname) => null;
        }

        [Fact]
        public void OrphanedCertificateIsLeftAloneWhenDeletionIsNotPermitted()
        {
            var trace = new StringWriterConsole();
            // no builder and no stores: the chain may create and import nothing beside the orphan
            new SelfSigningChain(trace, new OrphanedAuthority(), null, null, null).Create("velbevik.test");
            // The orphan is only reported, through the console's captured result.
            Assert.Contains("An orphaned certificate exists for velbevik.test but deletion has not been permitted", trace.Result.ToString());
        }

        /// <summary>
        /// Disposes the store it is given. Single throws unless exactly one certificate has the
        /// subject; remove takes any number of matches.
        /// </summary>
        private static X509Certificate2 Installed(X509Store store, string subject, bool remove)
        {
            using (store)
            {
                store.Open(OpenFlags.ReadWrite);
                var found = store.Certificates.Cast<X509Certificate2>().Where(c => c.Subject == subject).ToList();
                if (remove)
                {
                    found.ForEach(store.Remove);
                    return null;
                }

                return found.Single();
            }
        }

        [Fact]
        public void RemovingACertificatesBindingKeepsTheHostsOtherBindings()
        {
            using (new IisSandbox())
            {
                var builder = new CertificateBuilder(new CertificateNaming(), new CryptoStrongPasswordGenerator());
                var removed = builder.CreateCertificateAuthority("removed.test");
                var manager = new ServerManager();
                var bindings = manager.Sites["Default Web Site"].Bindings;
                // Two https bindings share the hostname on different ports with different
                // certificates, next to a net.pipe binding.
                bindings.Add("*:443:velbevik.test", removed.Hash, "MY");
                bindings.Add("*:8443:velbevik.test", builder.CreateCertificateAuthority("kept.test").Hash, "MY");
                bindings.Add("*", "net.pipe");
                manager.CommitChanges();

                var server = new StandardKernel(new HttpsNinjectModule()).Get<IWebServer>();
                // Only the binding carrying the removed certificate's hash goes.
                server.RemoveBinding("Default Web Site", "velbevik.test", removed);

                // The 8443 binding survives, and GetSecureBindings does not count the net.pipe
                // binding.
                Assert.Equal(new[] { 8443 }, server.GetSecureBindings("Default Web Site").Select(b => b.Port));
            }
        }

        [Fact]
        public void InstallExistingBindsTheCertificateByHash()
        {
            using (new IisSandbox())
            using (var stored = new StoredCertificate())
            {
                var installation = new StandardKernel(new HttpsNinjectModule()).Get<IProductCertificateInstallation>();
                installation.InstallExisting("Default Web Site", "velbevik.test", stored.Certificate.Hash, new ConfigurationOptions());

                // Single also proves that exactly one https binding was added.
                var binding = new ServerManager().Sites["Default Web Site"].Bindings.Single(b => b.Protocol == "https");
                Assert.Equal("*:443:velbevik.test", binding.BindingInformation);
                Assert.Equal(stored.Certificate.Hash, binding.CertificateHash);
                Assert.Equal(stored.Store.Name, binding.CertificateStoreName);
            }
        }
    }
}
