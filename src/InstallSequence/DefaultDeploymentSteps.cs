/*
 * Builds the ordered list of install steps. Each step pairs a display name and progress text with
 * an embedded Mustache template resource that yields its commands, plus a hex error code. List
 * order is execution order in DeploymentSequence.Run: pools, upgrade planning and start, file
 * copy, upgrade and permissions, website and CLR config, product then generic post-install,
 * optional HTTPS, then cleanup. Only the HTTPS step depends on input; product name and script
 * suffix change text and resource names only.
 */
using System.Collections.Generic;
using System.Linq;
using deploylib.InstallSequence.Models;

namespace deploylib.InstallSequence
{
	public static class DefaultDeploymentSteps
	{
		/// <summary>
		/// Yields 12 steps when a certificate type is chosen and 11 for None, since only the HTTPS
		/// step can be left out.
		/// </summary>
		public static IEnumerable<DeploymentStep> Create(string productPostDeployScript, string productName, CertificateModel.CertificateTypes certificateType)
		{
			var steps = new List<DeploymentStep>();

			steps.Add(PoolStep());
			steps.Add(PlanUpgradeStep());
			steps.Add(StartUpgradeStep());
			steps.Add(CopyFilesStep());
			steps.Add(UpgradeFilesStep());
			steps.Add(FilePermissionsStep());
			steps.Add(WebsiteStep());
			steps.Add(ClrConfigPoolStep());
			steps.Add(ProductPostDeployStep(productPostDeployScript, productName));
			steps.Add(PostDeployStep(productName));
			
			// HttpsStep returns null for None, which skips the insert; a second instance is built
			// for the Add itself.
			if (ShouldAppend(HttpsStep(certificateType)))
			{
				steps.Add(HttpsStep(certificateType));
			}
			
			steps.Add(CleanupStep());
			
			return steps.ToArray();
		}

		/// <summary>
		/// Null means the step does not apply to this install.
		/// </summary>
		static bool ShouldAppend(DeploymentStep step)
		{
			return step != null;
		}

		/// <summary>
		/// ScriptResource strings are manifest resource names read by DeploymentSequence.Build; one
		/// that matches no embedded resource makes the whole build throw.
		/// </summary>
		static DeploymentStep PoolStep()
		{
			return new DeploymentStep
			{
				Name = "Update application pool",
				UserInterfaceDescription = "Stopping running application pools...",
				ScriptResource = "deploylib.InstallSequence.Steps.1-pool.mustache",
				ErrorCode = "0x0"
			};
		}

		static DeploymentStep PlanUpgradeStep()
		{
			return new DeploymentStep
			{
				Name = "Plan upgrade",
				UserInterfaceDescription = "Testing data upgrade steps...",
				ScriptResource = "deploylib.InstallSequence.Steps.1b-upgrade-prepare.mustache",
				ErrorCode = "0x1"
			};
		}

		static DeploymentStep StartUpgradeStep()
		{
			return new DeploymentStep
			{
				Name = "Detect files for backup",
				UserInterfaceDescription = "Starting upgrade...",
				ScriptResource = "deploylib.InstallSequence.Steps.1c-upgrade-start.mustache",
				ErrorCode = "0x1B"
			};
		}
		
		static DeploymentStep CopyFilesStep()
		{
			return new DeploymentStep
			{
				Name = "Copy files",
				UserInterfaceDescription = "Copying files...",
				ScriptResource = "deploylib.InstallSequence.Steps.2-files.mustache",
				ErrorCode = "0x2"
			};
		}

		static DeploymentStep UpgradeFilesStep()
		{
			return new DeploymentStep
			{
				Name = "Copy files",
				UserInterfaceDescription = "Upgrading configuration data...",
				ScriptResource = "deploylib.InstallSequence.Steps.2b-file-upgrade.mustache",
				ErrorCode = "0x2B"
			};
		}
		
		static DeploymentStep FilePermissionsStep()
		{
			return new DeploymentStep
			{
				Name = "Apply permissions",
				UserInterfaceDescription = "Applying file permissions...",
				ScriptResource = "deploylib.InstallSequence.Steps.2c-file-permissions.mustache",
				ErrorCode = "0x2C"
			};
		}

		static DeploymentStep WebsiteStep()
		{
			return new DeploymentStep
			{
				Name = "Update website and create/update application",
				UserInterfaceDescription = "Checking and modifying websites...",
				ScriptResource = "deploylib.InstallSequence.Steps.3-website.mustache",
				ErrorCode = "0x3"
			};
		}

		static DeploymentStep ClrConfigPoolStep()
		{
			return new DeploymentStep
			{
				Name = "Set the CLRConfigFile for the application pool",
				UserInterfaceDescription = "Configuring application pool...",
				ScriptResource = "deploylib.InstallSequence.Steps.3b-clr-config-pool.mustache",
				ErrorCode = "0x3b"
			};
		}

		/// <summary>
		/// The suffix is pasted directly after "4-postinstall", e.g. suffix "X" selects
		/// "...Steps.4-postinstallX.mustache" and an empty suffix selects
		/// "...Steps.4-postinstall.mustache".
		/// </summary>
		static DeploymentStep ProductPostDeployStep(string productPostDeployScript, string productName)
		{
			return new DeploymentStep
			{
				Name = "Product specific Post-installation tasks",
				UserInterfaceDescription = $"Configuring your new {productName}...",
				ScriptResource = $"deploylib.InstallSequence.Steps.4-postinstall{productPostDeployScript}.mustache",
				ErrorCode = "0x4"
			};
		}

		static DeploymentStep PostDeployStep(string productName)
		{
			return new DeploymentStep
			{
				Name = "Post-installation tasks",
				UserInterfaceDescription = $"Configuring your new {productName}...",
				ScriptResource = $"deploylib.InstallSequence.Steps.4b-postinstall.mustache",
				ErrorCode = "0x4B"
			};
		}

		/// <summary>
		/// SelfSigned and Existing differ only in template and share error code 0x4C; None or any
		/// other value returns null.
		/// </summary>
		static DeploymentStep HttpsStep(CertificateModel.CertificateTypes certificateType)
		{
			switch (certificateType)
			{
				case CertificateModel.CertificateTypes.SelfSigned:
					return new DeploymentStep
					{
						Name = "Post-installation tasks",
						UserInterfaceDescription = "Configuring SSL for VelbeVik...",
						ScriptResource = "deploylib.InstallSequence.Steps.4c-postinstall-https-self-signed.mustache",
						ErrorCode = "0x4C"
					};
				case CertificateModel.CertificateTypes.Existing:
					return new DeploymentStep
					{
						Name = "Post-installation tasks",
						UserInterfaceDescription = "Configuring SSL for VelbeVik...",
						ScriptResource = "deploylib.InstallSequence.Steps.4c-postinstall-https-existing.mustache",
						ErrorCode = "0x4C"
					};
				default:
					return null;
			}
		}

		/// <summary>
		/// Added last in Create, so its commands run after every other step has succeeded.
		/// </summary>
		static DeploymentStep CleanupStep()
		{
			return new DeploymentStep
			{
				Name = "Restart application pool",
				UserInterfaceDescription = "Cleaning up...",
				ScriptResource = "deploylib.InstallSequence.Steps.5-cleanup.mustache",
				ErrorCode = "0x5"
			};
		}
	}
}
