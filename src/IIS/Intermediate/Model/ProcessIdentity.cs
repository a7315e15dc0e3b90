/*
 * Holds a pool's identity type and credentials; TypeName gives the enum member's name, such as
 * SpecificUser.
 */
using System;

namespace deploylib.IIS.Intermediate.Model
{
    public class ProcessIdentity
    {
        public IdentityType Type     { get; set; }
        public String       Username { get; set; }
        public String       Password { get; set; }

        public String TypeName => Enum.GetName(typeof(IdentityType), Type);
    }
}
