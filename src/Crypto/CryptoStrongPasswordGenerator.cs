/*
 * Builds a random password from printable ASCII. It draws 32-byte batches from a cryptographic RNG
 * and keeps only bytes 33 to 126, so space and control bytes are excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace deploylib.Crypto
{
    public class CryptoStrongPasswordGenerator : IPasswordGenerator
    {
        public string Generate(int minimumLength=20)
        {
            var crypto = System.Security.Cryptography.RandomNumberGenerator.Create();
            var passwordChars = new List<byte>();
            // Whole filtered batches are appended, so the result can exceed minimumLength. For
            // example, asking for 20 where batches keep 12 and then 11 gives 23 characters.
            while (passwordChars.Count < minimumLength) {
                var bytes = new byte[32];
                crypto.GetNonZeroBytes( bytes );
                passwordChars.AddRange( bytes.Where( b => b > 32 && b < 127 ) );
            }
            return Encoding.Default.GetString( passwordChars.ToArray() );
        }
    }
}
