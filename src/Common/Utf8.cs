/*
 * Shares a UTF-8 encoding that writes no byte order mark.
 */
using System.Text;

namespace deploylib.Common
{
    public static class Utf8
    {
        public static Encoding WithoutBom = new UTF8Encoding(false);
    }
}
