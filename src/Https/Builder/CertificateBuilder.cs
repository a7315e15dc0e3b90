/*
 * Builds RSA certificates with BouncyCastle in two kinds: a self-signed authority and a server
 * certificate for a hostname that the authority's private key signs. Both kinds share three steps:
 * a 2048-bit key pair, a version 3 generator with a random prime serial and a validity window, and
 * Construct. Construct signs with SHA-256/RSA and packs the certificate and its private key into a
 * password-protected PKCS#12 blob. It then loads that blob as an X509Certificate2. An authority
 * must exist before an end entity, because CreateEndEntity takes the authority's IssuedTo and
 * PrivateKey.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using deploylib.Crypto;
using deploylib.Https.Interfaces;
using deploylib.Https.Interfaces.Builder;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace deploylib.Https.Builder
{
    public class CertificateBuilder : ICertificateBuilder
    {
        private readonly ICertificateNaming _naming;
        private readonly IPasswordGenerator _passwords;
        /// <summary>
        /// One SecureRandom serves key generation, serial numbers, signatures and the PKCS#12 save.
        /// </summary>
        private readonly SecureRandom _random = new SecureRandom();

        public CertificateBuilder(ICertificateNaming naming, IPasswordGenerator passwords)
        {
            _naming = naming;
            _passwords = passwords;
        }

        public IConstructedCertificate CreateCertificateAuthority(string hostname)
        {
            var keys = GenerateKeys();
            var friendlyName = _naming.CreateAuthorityName(hostname);
            var name = new X509Name("CN=" + friendlyName);
            // Issuer and subject are the same name, and Construct signs with the authority's own
            // private key, which makes the certificate self-signed.
            var generator = CreateGenerator(name, name, keys.Public);
            // BasicConstraints(true), marked critical, makes this a CA that may sign certificates.
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));

            return Construct(generator, keys.Private, keys.Private, friendlyName);
        }

        public IConstructedCertificate CreateEndEntity(string hostname, IConstructedCertificate authority)
        {
            var keys = GenerateKeys();
            // The issuer name is rebuilt as "CN=" plus the authority's IssuedTo rather than read
            // from the authority certificate.
            var issuer = new X509Name("CN=" + authority.IssuedTo);
            var generator = CreateGenerator(issuer, new X509Name("CN=" + hostname), keys.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            // The hostname also goes into the subject alternative name as a DNS name, next to the
            // CN.
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DnsName, hostname)));

            // The certificate is signed with the authority's private key, while the new key pair's
            // private key is the one stored with it.
            return Construct(generator, authority.PrivateKey, keys.Private, _naming.CreateEndEntityName(hostname));
        }

        private AsymmetricCipherKeyPair GenerateKeys()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(_random, 2048));
            return generator.GenerateKeyPair();
        }

        private X509V3CertificateGenerator CreateGenerator(X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey)
        {
            var generator = new X509V3CertificateGenerator();
            // ProbablePrime(120, ...) yields a positive 120-bit serial number.
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, _random));
            generator.SetIssuerDN(issuer);
            generator.SetSubjectDN(subject);
            // Both bounds fall at UTC midnight. A certificate made on day D is valid from D-1
            // 00:00 until D plus ten years 00:00.
            generator.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.Date.AddYears(10));
            generator.SetPublicKey(publicKey);
            return generator;
        }

        private IConstructedCertificate Construct(X509V3CertificateGenerator generator, AsymmetricKeyParameter signingKey, AsymmetricKeyParameter privateKey, string friendlyName)
        {
            // signingKey signs the certificate, and privateKey is the key stored beside it; the
            // two are the same only for an authority.
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey, _random));
            // The same generated password protects the PKCS#12 blob, opens it again, and is kept
            // on the result.
            var password = _passwords.Generate();

            // The friendly name travels as the PKCS#12 alias, which Windows reads back as the certificate's FriendlyName
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(certificate) });

            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, password.ToCharArray(), _random);
                // Exportable allows the key to be exported again, PersistKeySet keeps it after the
                // object is disposed, and MachineKeySet puts it in the machine key store rather
                // than the user's.
                var x509 = new X509Certificate2(pfx.ToArray(), password,
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);
                return new ConstructedCertificate(x509, privateKey, password);
            }
        }
    }
}
