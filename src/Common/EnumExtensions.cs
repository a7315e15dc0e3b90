/*
 * Tests whether an enum value has at least one of the given flags. An empty list yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace deploylib.Common
{
    public static class EnumExtensions
    {
        public static bool HasAnyFlag<T>(this Enum e, IEnumerable<T> flags)
        {
            // A T that isn't an enum becomes null here, which Enum.HasFlag rejects with
            // ArgumentNullException.
            return flags.Any( f => e.HasFlag( f as Enum ) );
        }

        public static bool HasAnyFlag( this Enum e, IEnumerable<Enum> flags )
        {
            return flags.Any( e.HasFlag );
        }
    }
}
