/*
 * Describes one installed instance found under IIS, with its application name derived from the IIS
 * path.
 */
using System;
using deploylib.InstallSequence.Models;

namespace deploylib.Model
{
	public class InstallationModel : Destination
	{
		public string Name => $"VelbeVik {Version}";
		public Version Version { get; set; }
		public string Path { get; set; }

		public override string Application
		{
			// Drops the first character of Path, so "/app" gives "app" and a root path "/" gives
			// an empty name.
			get => Path.Substring(1);
			set => throw new NotSupportedException();
		}

		public override string Website { get; set; }
		public string PhysicalPath { get; set; }
		public string ApplicationPool { get; set; }
		public override bool IsWebsiteRoot { get; set; }
		public string ScomServer { get; set; }
		public string PoolUser { get; set; }
	}
}
