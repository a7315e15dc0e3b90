/*
 * Bitwise flags with None as zero; StripFirstRoot | StripSecondRoot equals 6.
 */
using System;

namespace deploylib.Filesystem {
    [Flags]
    public enum RootMode {
        None = 0,
        StripFirstRoot = 2,
        StripSecondRoot = 4
    }
    
    }
