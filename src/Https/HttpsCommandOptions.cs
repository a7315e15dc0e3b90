/*
 * Option keys for HTTPS commands. Three of them end in an equals sign, so any match against them
 * must include that sign.
 */
namespace deploylib.Https
{
    public static class HttpsCommandOptions
    {
        public const string OverrideBinding = "overwritebinding";
        public const string DeleteBindings = "deletebindings";
        public const string ForceCertCreation = "forcecertcreation";
        public const string AllowDelete = "allowdelete";
        public const string ExistingCertificate = "existingcertificate=";
        public const string Hostname = "hostname=";
        public const string Email = "email=";
    }
}
