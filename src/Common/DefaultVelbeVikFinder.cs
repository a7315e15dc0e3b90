/*
 * Scans candidate directories for VelbeVik installations and returns each one found with its
 * parsed version. The version comes from the product version of bin/VelbeVik.App.dll. Only when
 * that file is absent does it come from the trimmed text of a VELBEVIK_EXPLICIT_VERSION file in
 * the directory. Per-path problems are written to debugOutput and that path is left out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace deploylib.Common {
    public class VelbeVikInstallation
    {
        public Version Version { get; set; }
        public string PhysicalPath { get; set; }
    }

    public class DefaultVelbeVikFinder : IVelbeVikFinder {
        /// <summary>
        /// Its presence decides the source of the version. The DLL wins over the explicit-version
        /// file when both exist.
        /// </summary>
        private const string Version3AssemblyIndicator = "bin/VelbeVik.App.dll";
        private const string ExplicitVersionFlag = "VELBEVIK_EXPLICIT_VERSION";

        public IList<VelbeVikInstallation> Find(IEnumerable<string> paths, TextWriter debugOutput)
        {
            if (paths == null) {
                throw new ArgumentNullException("paths");
            }
            var list = new List<VelbeVikInstallation>();
            // Distinct uses ordinal, case-sensitive string equality, so paths differing only in
            // case or trailing separator are each scanned.
            foreach (var path in paths.Distinct()) {
                try {
                    string versionString;
                    if (TryGetProductVersionString(path, debugOutput, out versionString)) {
                        // Version.Parse throws on null, empty or non-numeric text (e.g. "3.2"
                        // parses, "3.2-beta" does not). The catch below then logs the path and
                        // skips it.
                        list.Add(new VelbeVikInstallation() {
                            PhysicalPath = path,
                            Version = Version.Parse(versionString)
                        });
                    }
                }
                catch (Exception exception) {
                    debugOutput.WriteLine("Incurred exception checking file version of [{0}]: [{1}]", path, exception.ToString());
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true whenever a version string was obtained, whether or not it will parse.
        /// Returns false for a missing directory, for a directory with neither file, or on any IO
        /// error, logging the error cases.
        /// </summary>
        private static bool TryGetProductVersionString(string directory, TextWriter debugOutput, out string versionString)
        {
            versionString = string.Empty;

            string filename;
            try {
                if (!System.IO.Directory.Exists(directory)) {
                    return false;
                }

                filename = Path.Combine(directory,Version3AssemblyIndicator);
                if (!File.Exists(filename)) {
                    var explicitVersionFile = Path.Combine( directory, ExplicitVersionFlag );
                    if ( File.Exists( explicitVersionFile ) ) {
                        versionString = File.ReadAllText( explicitVersionFile ).Trim();
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception exception) {
                debugOutput.WriteLine("Incurred determining if path [{0}] exists: [{1}]", directory, exception.ToString());
                return false;
            }

            try {
                // ProductVersion can be null when the DLL carries no version resource.
                // Version.Parse in Find then throws and the installation is dropped.
                versionString = FileVersionInfo.GetVersionInfo(filename).ProductVersion;
                return true;
            }
            catch (Exception exception) {
                debugOutput.WriteLine("Incurred exception checking file version of [{0}]: [{1}]", filename, exception.ToString());
                return false;
            }
        }
    }
}
