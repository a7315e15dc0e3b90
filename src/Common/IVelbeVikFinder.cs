/*
 * Searches the given paths for installations and returns the list found, writing diagnostic text
 * to debugOutput.
 */
using System.Collections.Generic;
using System.IO;

namespace deploylib.Common
{
    public interface IVelbeVikFinder
    {
        IList<VelbeVikInstallation> Find(IEnumerable<string> paths, TextWriter debugOutput);
    }
}
