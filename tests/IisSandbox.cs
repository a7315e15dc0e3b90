/*
 * Points the process's WINDIR and current folder into a fresh temporary folder for one test. Into
 * it go a copy of applicationHost.config and appcmd.exe under windir/system32/inetsrv, and copies
 * of tool.exe under each installation tool's name in a work folder. Both settings are
 * process-wide, so sandboxes must not overlap in time. Dispose restores both settings before
 * deleting the folder.
 */
using System;
using System.IO;

namespace deploylib.Tests
{
    /// <summary>
    /// A WINDIR of the test's own holding the IIS stand-in's seed applicationHost.config and appcmd,
    /// and a working folder holding the product tools' stand-ins
    /// </summary>
    public sealed class IisSandbox : IDisposable
    {
        /// <summary>
        /// Captured when the field initialisers run, before the constructor changes anything.
        /// </summary>
        private readonly string _previousWindir = Environment.GetEnvironmentVariable("WINDIR");
        private readonly string _previousDirectory = Environment.CurrentDirectory;
        private readonly TempFolder _folder = new TempFolder();

        public string Root => _folder.Path;
        public string Inetsrv => Path.Combine(Root, "windir", "system32", "inetsrv");
        public string ConfigFile => Path.Combine(Inetsrv, "config", "applicationHost.config");
        public string Work => Path.Combine(Root, "work");
        public string ToolsLog => Path.Combine(Work, "tools.log");

        public IisSandbox()
        {
            var binaries = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            // Sources come from the test output folder; File.Copy fails if either file is missing
            // there.
            File.Copy(Path.Combine(binaries, "applicationHost.config"), ConfigFile);
            File.Copy(Path.Combine(binaries, "appcmd.exe"), Path.Combine(Inetsrv, "appcmd.exe"));
            Environment.SetEnvironmentVariable("WINDIR", Path.Combine(Root, "windir"));

            // File.Copy creates no folders, so the Path subfolder must exist before its tool is
            // copied.
            Directory.CreateDirectory(Path.Combine(Work, "Path"));
            foreach (var tool in new[] { "deploy.exe", "iis.exe", "upgrade.exe", "Path/velbevik.exe" })
            {
                File.Copy(Path.Combine(binaries, "tool.exe"), Path.Combine(Work, tool));
            }

            // Changed last, so tools.log and other relative paths resolve inside Work.
            Environment.CurrentDirectory = Work;
        }

        public void Dispose()
        {
            // Restored before the folder is deleted, so the process is not left inside a folder
            // that no longer exists.
            Environment.CurrentDirectory = _previousDirectory;
            Environment.SetEnvironmentVariable("WINDIR", _previousWindir);
            _folder.Dispose();
        }
    }
}
