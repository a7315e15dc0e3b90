/*
 * Holds a user name split from its domain, together with the original string and the detected
 * source format, and renders it back in a chosen format.
 */
namespace deploylib.Common.Username
{
    public class NormalizedUsername : INormalizedUsername
    {
        public string OriginalJoined { get; set; }
        public string Username { get; set;}
        public string Domain { get; set; }
        public DomainUsernameFormat SourceFormat { get; set; }


        public string ToFormat(DomainUsernameFormat format, 
            bool includeDomainAbsenceSlash = false)
        {
            // With user alice and domain CORP the results are CORP\alice, alice@CORP or
            // ALICE.CORP. With no domain they are alice (or \alice when the slash is requested),
            // alice and ALICE.NODOMAIN. Unknown matches no case and throws.
            switch (format)
            {
                case DomainUsernameFormat.DownLevelLogon:
                    if (Domain.IsNullOrEmpty())
                    {
                        if (includeDomainAbsenceSlash) return @"\" + Username;
                        return Username;
                    }
                    return Domain + @"\" + Username;
                case DomainUsernameFormat.UserPrincipalName:
                    if (Domain.IsNullOrEmpty()) return Username;
                    return Username + '@' + Domain;
                case DomainUsernameFormat.FilesystemSafe:
                    if (Domain.IsNullOrEmpty())
                    {
                        return Username.ToUpperInvariant() + ".NODOMAIN";
                    }
                    return Username.ToUpperInvariant() + "." + Domain.ToUpperInvariant();
            }

            throw new System.ArgumentException("Unsupported username format", nameof(format));
        }

     }
}
