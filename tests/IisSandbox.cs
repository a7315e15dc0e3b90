using System;
using System.IO;

namespace deploylib.Tests
{
    /// <summary>A WINDIR of the test's own holding the IIS stand-in's seed applicationHost.config and appcmd</summary>
    public sealed class IisSandbox : IDisposable
    {
        private readonly string _previousWindir = Environment.GetEnvironmentVariable("WINDIR");
        private readonly TempFolder _folder = new TempFolder();

        public string Root => _folder.Path;
        public string Inetsrv => Path.Combine(Root, "windir", "system32", "inetsrv");
        public string ConfigFile => Path.Combine(Inetsrv, "config", "applicationHost.config");

        public IisSandbox()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config"), ConfigFile);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appcmd.exe"), Path.Combine(Inetsrv, "appcmd.exe"));
            Environment.SetEnvironmentVariable("WINDIR", Path.Combine(Root, "windir"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINDIR", _previousWindir);
            _folder.Dispose();
        }
    }
}
