/*
 * Computes the MD5 digest of a UTF-8 string or of raw bytes with BouncyCastle and returns it as
 * lowercase hex.
 */
using System.Text;

namespace deploylib.Crypto
{
    public static class MD5Hash
    {
        public static string Digest(string input)
        {
            return Digest( UTF8Encoding.UTF8.GetBytes( input ) );
        }

        public static string Digest(byte[] keyBytes)
        {
            var digest = new Org.BouncyCastle.Crypto.Digests.MD5Digest();
            digest.BlockUpdate( keyBytes, 0, keyBytes.Length );
            // MD5 yields 16 bytes, so the hex string is always 32 characters.
            byte[] result = new byte[digest.GetDigestSize()];
            digest.DoFinal( result, 0 );
            return Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString( result );
        }
    }
}
