/*
 * Opens HKLM in the 64-bit registry view, avoiding 32-bit redirection. The caller disposes the
 * key.
 */
using Microsoft.Win32;

namespace deploylib.Common
{
    public static class Registry64
    {
        public static RegistryKey Hklm()
        {
            return RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
        }
    }
}
