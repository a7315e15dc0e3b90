/*
 * One installation chosen for removal, with flags picking what to delete. Clone deep-copies IIS
 * and Version, so both must be non-null before cloning.
 */
using System;
using deploylib.Product;

namespace deploylib.InstallSequence.Models
{
	public class UninstallModel : ICloneable
	{
		public Version Version { get; set; }
		public string Path { get; set; }
		public IISModel IIS { get; set; }
		public bool DeletePool { get; set; }
		public bool DeleteApplication { get; set; }
		public bool DeleteWebsite { get; set; }
		public bool DeleteFiles { get; set; }

		public object Clone()
		{
			var model = (UninstallModel)this.MemberwiseClone();
			model.IIS = (IISModel)this.IIS.Clone();
			model.Version = (Version)this.Version.Clone();
			return model;
		}
	}
}
