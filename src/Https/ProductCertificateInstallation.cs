/*
 * Binds a certificate to a website's HTTPS endpoint, using either one already in the machine store
 * chosen by hash or a self-signed one from this product's chain. Both paths follow the same order:
 * optionally clear the site's bindings, look for a binding already present, then keep it, replace
 * it or add a new one. Each path returns the certificate it bound, or the already-bound one it
 * kept.
 */
using deploylib.CommandLine;
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class ProductCertificateInstallation : IProductCertificateInstallation
    {
        private readonly IWebServer _server;
        private readonly IProductCertificates _productCerts;
        private readonly ISelfSigningChain _chain;
        private readonly ICertificateBindings _bindings;
        private readonly ICertificateStoreFactory _factory;
        private readonly IConsole _console;

        public ProductCertificateInstallation(IConsole console, IWebServer server, IProductCertificates productCerts, ISelfSigningChain chain,
            ICertificateBindings bindings, ICertificateStoreFactory factory)
        {
            _console = console;
            _server = server;
            _productCerts = productCerts;
            _chain = chain;
            _bindings = bindings;
            _factory = factory;
        }

        /// <summary>
        /// An existing binding is kept and its certificate returned, unless its thumbprint differs
        /// from the requested certificate's and OverwriteExistingBindings is set. Only then is it
        /// removed and the requested certificate bound, without a localhost alias.
        /// </summary>
        public ICertificate InstallExisting(string website, string hostname, byte[] hash, ConfigurationOptions options)
        {
            _console.WriteLine("Use existing certificate " + hash);

            DestroyExistingBindings(website, options);

            // Runs after any clearing, so an unknown hash throws MissingCertificateException only
            // after the bindings are already gone.
            var existing = FindExistingCertificate(hash);

            if (_bindings.TryGetExisting(
                    website, 
                    hostname, 
                    options.BindingBehaviour == BindingBehaviour.SpecificHostname,
                    out var certificate))
            {
                _console.WriteLine("Existing Bindings detected, determining action");

                if (certificate.Thumbprint != existing.Thumbprint && options.OverwriteExistingBindings)
                {
                    _console.WriteLine("Creating new bindings, removing existing binding");

                    _bindings.Remove(website, hostname, certificate);
                }
                else
                {
                    _console.WriteLine("Using already existing bindings, skipping creation");

                    return certificate;
                }
            }

            _bindings.Add(website, hostname, existing, aliasLocalhost: false);
            return existing;
        }

        /// <summary>
        /// Follows the same steps as InstallExisting but has no thumbprint check. With
        /// OverwriteExistingBindings any existing binding is removed; otherwise its certificate is
        /// returned untouched. The chain is then optionally destroyed and created or repaired when
        /// incomplete. Finally the end entity is fetched by its derived name and bound with a
        /// localhost alias.
        /// </summary>
        public ICertificate InstallSelfSigned(string website, string hostname, ConfigurationOptions options)
        {
            DestroyExistingBindings(website, options);

            if (_bindings.TryGetExisting(
                    website, 
                    hostname, 
                    options.BindingBehaviour == BindingBehaviour.SpecificHostname,
                    out var certificate))
            {
                if (options.OverwriteExistingBindings)
                {
                    _bindings.Remove(website, hostname, certificate);
                }
                else
                {
                    return certificate;
                }
            }
            
            if (options.ForceChainRecreation)
            {
                _console.WriteLine("Destroying chain for " + hostname);
                _chain.Destroy(hostname);
            }
            
            if (! _chain.IsValid(hostname))
            {
                _console.WriteLine("Certificate chain for " + hostname + " requires creation or repair");
                _chain.Create(hostname, options.AllowCertificateDeletion);
            }

            var endEntity = _productCerts.GetEndEntity(hostname);

            // Create can return without building anything, for example when only the authority
            // exists and deletion is not allowed, so the end entity may still be absent here.
            if (endEntity == null)
            {
                throw new MissingCertificateException($"Expecting to use existing end entity certificate for '{hostname}' but it was not found");
            }
            
            _bindings.Add(website, hostname, endEntity, aliasLocalhost: true);
            return endEntity;
        }
        
        protected void DestroyExistingBindings(string website, ConfigurationOptions options)
        {
            if (options.DestroyExistingBindings)
            {
                _console.WriteLine("Destroying existing bindings...");
                _server.ClearBindings(website);
            }
        }

        /// <summary>
        /// Opens the personal store read-only and matches by raw hash bytes; a miss raises
        /// MissingCertificateException rather than returning null.
        /// </summary>
        protected ICertificate FindExistingCertificate(byte[] hash)
        {
            var store = _factory.OpenEndEntityStore();
            var existing = store.Get(hash);

            if (existing == null)
            {
                throw new MissingCertificateException(
                    $@"Expecting to use existing end entity certificate with hash '{hash}' but it was not found"
                );
            }

            return existing;
        }
    }
}
