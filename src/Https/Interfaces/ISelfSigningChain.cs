/*
 * Creates, validates and destroys the self-signed chain for a host name; permitDestroy defaults to
 * false.
 */
namespace deploylib.Https.Interfaces
{
    public interface ISelfSigningChain
    {
        void Create(string hostname, bool permitDestroy = false);

        bool IsValid(string hostname);

        void Destroy(string hostname);
    }
}
