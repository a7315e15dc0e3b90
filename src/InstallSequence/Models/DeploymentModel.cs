/*
 * Holds the settings a deployment renders into its templates: executable settings, pool identity,
 * upgrade and uninstall targets, IIS placement, certificate, version and telemetry.
 * DeploymentModel groups these sub-models, derives mode flags such as upgrade or uninstall from
 * them, and asks the injected web server about website and SSL state. It also checks its planned
 * placement against existing installs. Clone gives a new Id and clones each sub-model so a copy
 * can be edited independently, while the web server object stays shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using deploylib.Common;
using deploylib.Https;
using deploylib.Https.Interfaces;
using deploylib.Model;

namespace deploylib.InstallSequence.Models
{
    public class DeploymentModel : ICloneable
    {
        protected Guid Id { get; set; }
        /// <summary>
        /// Upgrade starts as a new UpgradeModel, so this stays true until Upgrade is assigned null.
        /// </summary>
        public virtual bool IsUpgrade => Upgrade != null;
        public virtual bool IsSxsUpgrade => IsUpgrade && Upgrade.SideBySide;
        public virtual bool IsInPlaceUpgrade => IsUpgrade && !Upgrade.SideBySide;
        public virtual bool IsUninstall => Uninstall.Count != 0;
        /// <summary>
        /// The existence check runs first, so secure bindings are only requested for a site that
        /// exists; one binding is enough.
        /// </summary>
        public virtual bool IsSSLConfigured => WebServer.WebsiteExists(IISConfig.Website) && WebServer.GetSecureBindings(IISConfig.Website).Count >= 1;
        public virtual bool WebsiteExists => WebServer.WebsiteExists(IISConfig.Website);
        protected IWebServer WebServer { get; set; }
        public virtual ExeLocationModel Exe { get; set; } = new ExeLocationModel();
        public virtual IdentityModel Identity { get; set; } = new IdentityModel();
        public virtual UpgradeModel Upgrade { get; set; } = new UpgradeModel();
        public virtual VersionModel Version { get; set; } = new VersionModel();
        public virtual IISModel IISConfig { get; set; } = new IISModel();
        public virtual CertificateModel Certificate { get; set; } = new CertificateModel();
        public virtual List<UninstallModel> Uninstall { get; set; } = new List<UninstallModel>();
        public virtual TelemetryModel Telemetry { get; set; } = new TelemetryModel();

        public DeploymentModel(IWebServer webServer)
        {
            WebServer = webServer;

			Id = Guid.NewGuid();
        }

		/// <summary>
		/// ORs in one flag per kind of clash across all installs; e.g. an install with the same
		/// physical path and pool yields PhysicalPath | ApplicationPool, and an empty sequence
		/// yields None.
		/// </summary>
		public InstallConflicts GetConflicts(IEnumerable<InstallationModel> installs)
		{
			var result = InstallConflicts.None;
			foreach(var install in installs)
			{
				if (install.PhysicalPath != null && install.PhysicalPath.Equals(this.IISConfig.PhysicalPath, StringComparison.InvariantCultureIgnoreCase))
					result |= InstallConflicts.PhysicalPath;
				// Pool names compare under the current culture, while paths and websites use
				// invariant culture.
				if (install.ApplicationPool != null && install.ApplicationPool.Equals(this.IISConfig.ApplicationPool, StringComparison.CurrentCultureIgnoreCase))
					result |= InstallConflicts.ApplicationPool;
				// A root target clashes only with a root install on the same site; otherwise an
				// install on the same site whose Path equals "/" + Application clashes, e.g.
				// Application "app" matches Path "/APP".
				if(this.IISConfig.IsWebsiteRoot) 
				{
					if (install.Website != null && install.Website.Equals(this.IISConfig.Website, StringComparison.InvariantCultureIgnoreCase) && install.IsWebsiteRoot)
						result |= InstallConflicts.Website;
				} else {
					if(install.Website != null && install.Website.Equals(this.IISConfig.Website, StringComparison.InvariantCultureIgnoreCase) && install.Path.Equals("/" + this.IISConfig.Application, StringComparison.InvariantCultureIgnoreCase))
						result |= InstallConflicts.Application;
				}
			}
			return result;
		}

		public virtual object Clone()
		{
			// Upgrade is cloned with ?. so a null Upgrade stays null; the other sub-models are
			// cloned directly.
			return new DeploymentModel(WebServer)
			{
				Id = Guid.NewGuid(),
				Upgrade = (UpgradeModel)this.Upgrade?.Clone(),
				Exe = (ExeLocationModel)this.Exe.Clone(),
				Identity = (IdentityModel)this.Identity.Clone(),
				IISConfig = (IISModel)this.IISConfig.Clone(),
				Certificate = (CertificateModel)this.Certificate.Clone(),
				Uninstall = this.Uninstall.Select(u => (UninstallModel)u.Clone()).ToList(),
				Version = (VersionModel)this.Version.Clone(),
				Telemetry = (TelemetryModel)Telemetry.Clone()
			};
		}
    }


    /// <summary>
    /// Four string settings, empty by default; since strings are immutable, the memberwise clone is
    /// fully independent.
    /// </summary>
    public class ExeLocationModel : ICloneable
    {
        public object Clone()
        {
            return MemberwiseClone();
        }

        public string Deploy { get; set; } = string.Empty;
        public string IIS { get; set; } = string.Empty;
        public string Config { get; set; } = string.Empty;
        public string Upgrade { get; set; } = string.Empty;
    }

    /// <summary>
    /// Pool identity settings; starts as NetworkService with empty credentials, and Deployment may
    /// overwrite Username with an existing pool's identity.
    /// </summary>
    public class IdentityModel : ICloneable
    {
        public bool IsNetworkService { get; set; } = true;
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        /// <summary>
        /// Encodes Password's bytes in Encoding.Default as base64, e.g. "abc" gives "YWJj".
        /// </summary>
        public string PasswordBase64 => Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(Password));
        public bool ThrottleIdentityChangeIfPoolExists { get; set; } = true;

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Null, empty or "NetworkService" in any case selects the built-in account and clears
        /// credentials; any other text is kept as the username and Password gets a fixed non-empty
        /// placeholder.
        /// </summary>
        public void SetFromUsername(string domainUsernameText)
        {
            if (domainUsernameText.IsNullOrEmpty() || domainUsernameText.Equals("NetworkService", StringComparison.InvariantCultureIgnoreCase))
            {
                this.IsNetworkService = true;
                this.Password = string.Empty;
                this.Username = string.Empty;
                return;
            }

            this.IsNetworkService = false;
            this.Username = domainUsernameText;
            this.Password = "This text should never be seen or used";
        }
    }
    
    /// <summary>
    /// Display form: on the default website only the application name, elsewhere "Site/app", or
    /// "Site/&lt;root&gt;" for a root install, e.g. "Shop/&lt;root&gt;".
    /// </summary>
    public abstract class Destination
    {
        public abstract string Website { get; set; }
        public abstract string Application { get; set; }
        public abstract bool IsWebsiteRoot { get; set; }

        public override string ToString()
        {
            return Website.Equals(Defaults.WebsiteName, StringComparison.InvariantCultureIgnoreCase) ? 
                Application : (Website + "/" + (IsWebsiteRoot ? "<root>" : Application));
        }

    }

    /// <summary>
    /// Target placement in IIS; AuthenticationMode stays null unless Deployment copies a mode from
    /// the installation being upgraded.
    /// </summary>
    public class IISModel : Destination, ICloneable
    {
        public override string Application { get; set; } = string.Empty;
        public string ApplicationPool { get; set; } = string.Empty;
        public string PhysicalPath { get; set; } = string.Empty;
        public string WebsitePhysicalPath { get; set; } = string.Empty;

        public override string Website { get; set; } = string.Empty;
        public override bool IsWebsiteRoot { get; set; }
        public string AuthenticationMode { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Adds ManagementServerAddress; its Clone repeats the base Clone's copying and carries the
    /// address over.
    /// </summary>
    public class ScomDeploymentModel : DeploymentModel
    {
        public ScomDeploymentModel(IWebServer webServer) : base(webServer) { }

        public string ManagementServerAddress { get; set; }

        public override object Clone()
        {
            return new ScomDeploymentModel(WebServer)
            {
				Id = Guid.NewGuid(),
				Upgrade = (UpgradeModel)this.Upgrade?.Clone(),
				Exe = (ExeLocationModel)this.Exe.Clone(),
				Identity = (IdentityModel)this.Identity.Clone(),
				IISConfig = (IISModel)this.IISConfig.Clone(),
				Certificate = (CertificateModel)this.Certificate.Clone(),
				Uninstall = this.Uninstall.Select(u => (UninstallModel)u.Clone()).ToList(),
				Version = (VersionModel)this.Version.Clone(),
				Telemetry = (TelemetryModel)Telemetry.Clone(),
                ManagementServerAddress = ManagementServerAddress
            };
        }
    }

    /// <summary>
    /// Telemetry settings, enabled by default with empty key, user and session ids.
    /// </summary>
    public class TelemetryModel:ICloneable
    {
        public string InstrumentationKey { get; set; }
        public bool IsTelemetryEnabled { get; set; }
        public string UserId { get; set; }
        public string SessionId { get; set; }

        public TelemetryModel()
        {
            InstrumentationKey = string.Empty;
            SessionId = string.Empty;
            IsTelemetryEnabled = true;
            UserId = string.Empty;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
