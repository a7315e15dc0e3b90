/*
 * Checks for and fetches a product's authority and end-entity certificates by host name.
 */
namespace deploylib.Https.Interfaces {
    public interface IProductCertificates {
        bool HasAuthority(string hostname);
        bool HasEndEntity(string hostname);
        ICertificate GetEndEntity(string hostname);
        ICertificate GetAuthority(string hostname);
        }
    }
