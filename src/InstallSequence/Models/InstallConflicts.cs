/*
 * Conflict flags that combine bitwise; ApplicationPool | Website equals 10.
 */
using System;

namespace deploylib.InstallSequence.Models
{
     [Flags]
     public enum InstallConflicts
     {
        None = 0,
        PhysicalPath = 1,
        ApplicationPool = 2,
        Application = 4,
        Website = 8
     }
}
