/*
 * Describes the installation being upgraded and the version image being installed. Deployment
 * fills UpgradeModel's archive and plan file paths, and SideBySide separates side-by-side from
 * in-place upgrades. Both Clone methods copy their Version objects, so those must be set before
 * cloning.
 */
using System;
using deploylib.Product;

namespace deploylib.InstallSequence.Models
{
    public class UpgradeModel: Destination, ICloneable
    {
        public Version Version { get; set; }
        public string Path { get; set; }
	    public string UserDataArchive{ get; set; }

	    public bool SideBySide { get; set; }

	    public override string Application { get; set; }
	    public override string Website { get; set; }
	    public override bool IsWebsiteRoot { get; set; }
	    public string UpgradePlanFile { get; set; }

	    public object Clone()
        {
            var model = (UpgradeModel)this.MemberwiseClone();
            model.Version = (Version)this.Version.Clone();
            return model;
        }
    }

    public class VersionModel : ICloneable
    {

        public Version ImageVersion { get; set; }
        public string ArchivePath { get; set; } = string.Empty;

        public object Clone()
        {
            var model = (VersionModel) this.MemberwiseClone();
            model.ImageVersion = (Version) this.ImageVersion.Clone();
            return model;
        }

	    public static VersionModel Discover()
	    {
		    var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
		    // GetEntryAssembly returns null when called from unmanaged code, so that case is
		    // turned into a clear exception.
		    if (entryAssembly == null) throw new InvalidOperationException("Failed to get entry assembly");
		    var path = System.IO.Directory.GetParent(entryAssembly.Location).FullName;
		    return new VersionModel
		    {
			    ArchivePath = System.IO.Path.Combine(path, "current.image"),
			    ImageVersion = Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(entryAssembly.Location).FileVersion)
		    };
	    }
    }
}
