/*
 * Finds installed instances and narrows them to those a product can upgrade. A found instance is
 * kept only if an IIS application has the same physical path, compared case-insensitively, and its
 * major version does not exceed the caller's. Its SCOM server comes from scom.json in that
 * directory. For a caller at 5.x, an instance at 6.0 is ignored and one at 3.2 is found but not
 * upgradable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using deploylib.Common;
using deploylib.Filesystem;
using deploylib.IIS;
using deploylib.Model;
using deploylib.Product;
using deploylib.Scom;
using Serilog;

namespace deploylib
{
	public static class UpgradeDetection
	{
		private static readonly IVelbeVikFinder Finder = new DefaultVelbeVikFinder();

		public static List<InstallationModel> FindExistingInstallations(Version callerVersion)
		{
			var installs = new List<InstallationModel>();
			// Collects the finder's error output so it can be logged once at debug level.
			TextWriter err = new StringWriter();
			IList<IISApplication> apps = IIS.IIS.GetAllApplications();
			IEnumerable<VelbeVikInstallation> found = Finder.Find(apps.Select(i => i.PhysicalPath).ToList(), err);
			var stderr = err.ToString();
			if (!stderr.IsNullOrEmpty()) {
				Log.Debug("Stderr from finding existing VelbeViks: {LogText}", stderr);
			}
			Log.Debug("Detected installations: {@Installations}", found);

			foreach (VelbeVikInstallation install in found) {
				IISApplication app = apps.FirstOrDefault(a => a.PhysicalPath.Equals(install.PhysicalPath, StringComparison.OrdinalIgnoreCase));
				if (app != null) {
					if (install.Version.Major > callerVersion.Major) {
						Log.Warning("Ignoring VelbeVik at {Location}, version {Version}: Higher (unknown) major version", install.PhysicalPath, install.Version);
						continue;
					}

					var scomJson = new ScomJson(new RawFilesystem(install.PhysicalPath));
					IDictionary<string, object> json = scomJson.Read();
					// A missing or unreadable scom.json, or one without server-address, leaves
					// ScomServer null.
					var inst = new InstallationModel() {Path = app.Path, ApplicationPool = app.ApplicationPool, Website = app.Website, PhysicalPath = install.PhysicalPath, Version = install.Version, ScomServer = json?.FirstOrDefault(x => x.Key == "server-address").Value?.ToString(), PoolUser = app.ApplicationPoolUserName};
					// Application is empty when the IIS path is a single character such as "/".
					inst.IsWebsiteRoot = inst.Application.IsNullOrEmpty();
					installs.Add(inst);
				}
			}

			return installs;
		}

		public static List<InstallationModel> FindUpgradableInstallations(Version callerVersion, IProduct product)
		{
			List<InstallationModel> existingInstallations = FindExistingInstallations(callerVersion);
			existingInstallations = product.FilterMatchingInstallations(existingInstallations).ToList();
			return existingInstallations.FindAll(m => m.Version.Major >= 4);
		}
	}
}
