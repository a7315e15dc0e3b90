/*
 * Maintains, for each hostname, a pair of self-signed certificates: an authority in the machine's
 * Root store and an end entity built from it in the personal store. Presence is judged by friendly
 * name through IProductCertificates. The chain therefore counts as valid when both names are
 * found, with no check of expiry or of which authority issued the end entity.
 */
using deploylib.CommandLine;
using deploylib.Https.Interfaces;
using deploylib.Https.Interfaces.Builder;

namespace deploylib.Https
{
    public class SelfSigningChain : ISelfSigningChain
    {
        private readonly IProductCertificates _certificates;
        private readonly ICertificateStoreFactory _stores;
        private readonly ICertificateNaming _naming;
        private readonly ICertificateBuilder _builder;
        private readonly IConsole _trace;

        public SelfSigningChain(IConsole trace, IProductCertificates certs, ICertificateStoreFactory stores, ICertificateNaming naming, ICertificateBuilder builder)
        {
            _trace = trace;
            _certificates = certs;
            _stores = stores;
            _naming = naming;
            _builder = builder;
        }

        /// <summary>
        /// Four cases: if both are present there is nothing to do, and if neither is, both are
        /// built and installed. If only one is present it is an orphan. The orphan is deleted and
        /// both are rebuilt when permitDestroy is true; otherwise it is left alone and nothing is
        /// built.
        /// </summary>
        public void Create(string hostname, bool permitDestroy = false)
        {
            var hasAuthority = _certificates.HasAuthority(hostname);
            var hasEntity = _certificates.HasEndEntity(hostname);
            
            // early exit
            if (hasAuthority && hasEntity)
            {
                _trace.WriteLine("Authority and end entity for " + hostname + " already exist");
                return;
            }

            if (hasAuthority != hasEntity)
            {
                if (permitDestroy)
                {
                    _trace.WriteLine("Deleting orphaned certificate for " + hostname + "...");
                    Destroy(hostname);
                }
                else
                {
                    _trace.WriteLine("An orphaned certificate exists for " + hostname + " but deletion has not been permitted");
                    return;
                }
            }

            // The end entity is created from the authority, so the authority must be built first;
            // it is also installed first.
            var authority = _builder.CreateCertificateAuthority(hostname);
            var endEntity = _builder.CreateEndEntity(hostname, authority);

            using (var store = _stores.OpenAuthorityStore(writable: true))
            {
                _trace.WriteLine("Installing authority for " + hostname + "...");
                store.Import(authority);
            }

            using (var store = _stores.OpenEndEntityStore(writable: true))
            {
                _trace.WriteLine("Installing end-entity for " + hostname + "...");
                store.Import(endEntity);
            }
        }

        /// <summary>
        /// Removes both certificates by their derived names; if either is missing, that half is
        /// skipped.
        /// </summary>
        public void Destroy(string hostname)
        {
            Destroy(this._stores.OpenAuthorityStore(writable: true), this._naming.CreateAuthorityName(hostname));
            Destroy(this._stores.OpenEndEntityStore(writable: true), this._naming.CreateEndEntityName(hostname));
        }

        private void Destroy(ICertificateStore store, string friendlyName)
        {
            // This method owns the store it is given and disposes it, so each caller passes a
            // freshly opened store.
            using (store)
            {
                var certificate = store.Get(friendlyName);

                if (certificate != null)
                {
                    this._trace.WriteLine ("Destroying " + certificate.FriendlyName + " in '" + certificate.StoreName + "' (" + certificate.Thumbprint + ")");
                    store.Remove(certificate);
                }
            }
        }

        public bool IsValid(string hostname)
        {
            return this._certificates.HasAuthority(hostname) && this._certificates.HasEndEntity(hostname);
        }
    }
}
