namespace deploylib.Common.Username
{
    public enum DomainUsernameFormat
    {
        Unknown = 0,
        DownLevelLogon = 1,
        UserPrincipalName = 2,
        FilesystemSafe = 3
    }

     /// <summary>
     /// Holds the user and domain split apart, plus the input they came from.
     /// </summary>
     public interface INormalizedUsername
    {
        /// <summary>
        /// This is the string actually parsed, which can differ from the caller's input after a
        /// leading '\' is removed or '/' separators are converted.
        /// </summary>
        string OriginalJoined { get; }
        
        string Username { get; }

        string Domain { get;}

        /// <summary>
        /// Unknown when the input was a bare name or a name with an empty domain.
        /// </summary>
        DomainUsernameFormat SourceFormat { get; }

        /// <summary>
        /// Convert the *normalized* username back into a new format
        /// </summary>
        /// <param name="includeDomainAbsenceSlash">Include a \ at beginning if domain is absent</param>
        string ToFormat(DomainUsernameFormat format, bool includeDomainAbsenceSlash = false);
    }

}
