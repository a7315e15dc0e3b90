/*
 * A built certificate that also carries its BouncyCastle private key and a settable password.
 */
using Org.BouncyCastle.Crypto;

namespace deploylib.Https.Interfaces.Builder
{
    public interface IConstructedCertificate : ICertificate
    {
        string Password { get; set; }
        AsymmetricKeyParameter PrivateKey { get; }
    }
}
