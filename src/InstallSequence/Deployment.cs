/*
 * Entry point for install and uninstall. Deploy adjusts the caller's model from the machine's
 * current IIS state and fills backup paths before any template is rendered. It then hands the
 * model to a DeploymentSequence built from the default step lists. So the templates see the reused
 * pool user, the detected authentication mode and the backup file locations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using deploylib.InstallSequence.Models;
using deploylib.IIS;
using deploylib.Product;
using Serilog;

namespace deploylib.InstallSequence
{
	public static class Deployment
	{
		/// <summary>
		/// For upgrades, puts archive and plan file in a per-major-version folder under common
		/// application data, e.g. version 3.2.1 uses ".../Backup/3x"; each file name takes its own
		/// UTC timestamp.
		/// </summary>
		static void PrepareUpgradeBackup(DeploymentModel model)
		{
			if (!model.IsUpgrade)
				return;
			
			var backupFilename = $"velbevik-upgrade-{model.Upgrade.Version}-{DateTime.UtcNow:yyyyMMdd-HHmmssfff}.7z";
			var backupFolder = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create), $"VelbeVik/Installer/Backup/{model.Upgrade.Version.Major}x");
			try
			{
				Directory.CreateDirectory(backupFolder);
			}
			catch (Exception e)
			{
				Log.Error(e, "Cannot create path {BackupPath}: Falling back to TEMP", backupFolder);
				// If the folder cannot be created, files go to the temp directory so later steps
				// still receive a path.
				backupFolder = Path.GetTempPath();
			}

			var backupFileFullPath = Path.Combine(backupFolder, backupFilename);
			model.Upgrade.UserDataArchive = backupFileFullPath;
			
			model.Upgrade.UpgradePlanFile = Path.Combine(
				backupFolder,
				$"velbevik-upgrade-{model.Upgrade.Version}-{DateTime.UtcNow:yyyyMMdd-HHmmssfff}.plan");
		}

		public static DeploymentResult Deploy(DeploymentModel model, IDeploymentListener listener, IProduct product)
		{
			PrepareUpgradeBackup(model);

			Log.Debug("Deploying Model: {@Model}", model);
			var sequence = new DeploymentSequence(listener);
			sequence.Steps.AddRange(
				DefaultDeploymentSteps.Create(product.Configuration.PostDeployScriptName, product.FullProductName, model.Certificate.CertificateType));

			// With an existing pool and throttling on, the pool's current identity replaces the
			// requested Username; this may be an identity name like "NetworkService", and
			// IsNetworkService and Password are left untouched.
			var existingPoolUser = IIS.IIS.GetExistingPoolUser(model.IISConfig.ApplicationPool);
			if (!string.IsNullOrEmpty(existingPoolUser) && model.Identity.ThrottleIdentityChangeIfPoolExists)
			{
				model.Identity.Username = existingPoolUser;
			}

			if (model.IsUpgrade)
			{
				var authModeString = IIS.IIS.GetExistingPoolAuthentication(model.Upgrade.Path);
				// Only these three modes carry over; "anon", "passport", "unknown" or null (no
				// application at that path) keep the current AuthenticationMode and log a warning.
				if (authModeString == "forms" || authModeString == "windows" || authModeString == "none")
				{
					Log.Debug("Installation is upgrade: Detected and will apply {Mode} authentication post-install",
						authModeString);
					model.IISConfig.AuthenticationMode = authModeString;
				}
				else
				{
					Log.Warning("Falling back to default authentication: existing installation has unknown authentication mode {Mode}", authModeString);
				}
			}
			
			return sequence.Run(model);
		}
		
		public static DeploymentResult Uninstall(DeploymentModel model, IDeploymentListener listener)
		{
			// With nothing to uninstall, reports success with an empty list and runs no commands.
			if (model.Uninstall.Count == 0)
				return new DeploymentResult
				{
					Success = true,
					Performed = new List<string>()
				};

			var sequence = new DeploymentSequence(listener);
			sequence.Steps.AddRange(DefaultUninstallSteps.Create());

			return sequence.Run(model);
		}
	}
}
