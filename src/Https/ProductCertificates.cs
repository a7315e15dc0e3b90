/*
 * Finds this product's certificates by friendly name. ICertificateNaming turns the hostname into
 * an authority or end-entity name, which is looked up in the Root or personal machine store. Each
 * lookup opens its own read-only store and disposes it before returning. The Has methods are null
 * checks on the matching Get.
 */
using deploylib.Https.Interfaces;

namespace deploylib.Https
{
    public class ProductCertificates : IProductCertificates
    {
        private readonly ICertificateNaming _naming;
        private readonly ICertificateStoreFactory _stores;

        public ProductCertificates(ICertificateNaming naming, ICertificateStoreFactory stores)
        {
            _naming = naming;
            _stores = stores;
        }

        public bool HasAuthority(string hostname)
        {
            return GetAuthority(hostname) != null;
        }

        public bool HasEndEntity(string hostname)
        {
            return GetEndEntity(hostname) != null;
        }

        public ICertificate GetEndEntity(string hostname)
        {
            using (var store = _stores.OpenEndEntityStore())
            {
                var name = _naming.CreateEndEntityName(hostname);
                return store.Get(name);
            }
        }

        /// <summary>
        /// Uses the given name as it is, without deriving it from a hostname.
        /// </summary>
        public ICertificate GetByFriendlyName(string friendly)
        {
            using (var store = _stores.OpenEndEntityStore())
            {
                return store.Get(friendly);
            }
        }
        
        public ICertificate GetAuthority(string hostname)
        {
            using (var store = _stores.OpenAuthorityStore())
            {
                var name = _naming.CreateAuthorityName(hostname);
                return store.Get(name);
            }
        }
    }
}
