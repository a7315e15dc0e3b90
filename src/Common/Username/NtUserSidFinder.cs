/*
 * Looks up the Windows security identifier for a domain and user name through NTAccount.Translate.
 */
using System;
using System.Security.Principal;

namespace deploylib.Common.Username
{
    public static class NtUserSidFinder
    {
            /// <summary>
            /// Find the security identifier for a name, domain combination in
            /// the normal format in Windows DOMAIN\Username.
            /// </summary>
            /// <returns> SID</returns>
            public static SecurityIdentifier Find(string username, string domain)
            {
                // Empty names are rejected as well as null ones. The check sits outside the try,
                // so this exception is not wrapped.
                if (username.IsNullOrEmpty())
                    throw new ArgumentNullException(nameof(username));

                try
                {
                    var account = new NTAccount(domain, username);

                    var sid = account.Translate(typeof(SecurityIdentifier));

                    return (SecurityIdentifier)sid;
                }
                catch (IdentityNotMappedException)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(
                        $"Failed to determine SID from username [{username}] and domain [{domain}]", ex);
                }
            }
    }
}
