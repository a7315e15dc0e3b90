/*
 * Reads IIS configuration through the ServerManager API to report an application pool's identity,
 * an application's authentication mode, and a list of every site's applications. Each query opens
 * its own ServerManager and disposes it before returning. The application list is the exception: a
 * Lazy builds it at most once per process, so later IIS changes do not show in it. With
 * ExecutionAndPublication, concurrent first callers wait for that one build. GetAppPoolUser is the
 * shared helper that turns a pool's process model into a user or identity name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Web.Administration;
using deploylib.Common;

namespace deploylib.IIS
{
    public class IIS
    {
        /// <summary>
        /// Because the factory runs at most once, an exception thrown while building the list is
        /// cached by Lazy and rethrown on every later GetAllApplications call.
        /// </summary>
        static readonly Lazy<IList<IISApplication>> _allApplicationsCache = new Lazy<IList<IISApplication>>(LazyGetAllApplications, LazyThreadSafetyMode.ExecutionAndPublication);

        public static string GetExistingPoolUser(string applicationPool)
        {
            using (var serverManager = new ServerManager())
                return GetAppPoolUser(serverManager, applicationPool);
        }

        public static string GetExistingPoolAuthentication(string physicalInstallPath)
        {
            using (var serverManager = new ServerManager())
            {
                // Takes the first application in any site that has a virtual directory whose
                // physical path matches case-insensitively; the comparison is plain text, so a
                // trailing backslash on only one side prevents a match.
                var app = serverManager
                    .Sites
                    .SelectMany(site => site.Applications)
                    .FirstOrDefault(
                        application =>
                            application.VirtualDirectories.Any(
                                virtualDirectory => virtualDirectory.PhysicalPath.Equals(physicalInstallPath, StringComparison.InvariantCultureIgnoreCase)));

                if (app == null)
                    return null;

                var configuration = app.GetWebConfiguration();
                ConfigurationAttribute attr;
                try
                {
                    attr = configuration.GetSection("system.web/authentication").GetAttribute("mode");
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // A failure reading the section yields "unknown", which Deployment treats as
                    // an unrecognized mode and logs as a fallback.
                    return "unknown";
                }
                // A mode that comes only from defaults reports "anon"; otherwise the enum name is
                // lowercased, e.g. Forms gives "forms" and Passport gives "passport".
                return attr.IsInheritedFromDefaultValue ? "anon" : ((System.Web.Configuration.AuthenticationMode)attr.Value).ToString().ToLower();
            }
        }

        public static IList<IISApplication> GetAllApplications()
        {
            return _allApplicationsCache.Value;
        }

        private static IList<IISApplication> LazyGetAllApplications()
        {
            using (var serverManager = new ServerManager())
            {
                // The first virtual directory supplies both physical path and virtual directory,
                // and First throws for an application without one; ToList forces pool lookups to
                // run while serverManager is still open.
                return serverManager.Sites.SelectMany(site => site.Applications.Select(application => new IISApplication
                {
                    ApplicationPool = application.ApplicationPoolName,
                    Path = application.Path,
                    PhysicalPath = application.VirtualDirectories.First().PhysicalPath,
                    VirtualDirectory = application.VirtualDirectories.First().Path,
                    Website = site.Name,
                    ApplicationPoolUserName = GetAppPoolUser(serverManager, application.ApplicationPoolName)
                })).ToList();
            }
        }
        
        public static string GetDefaultWebsitePhysicalPath()
        {
            // Picks the root application ("/") of the site named Defaults.WebsiteName from the
            // cached snapshot.
            var website = GetAllApplications().FirstOrDefault(s => (s.Path == "/") && (s.Website == Defaults.WebsiteName));
            if (website == null)
                throw new KeyNotFoundException("Default Website not found");
            
            // Stored paths may contain variables, e.g. "%SystemDrive%\inetpub\wwwroot" expands to
            // the real drive.
            return Environment.ExpandEnvironmentVariables(website.PhysicalPath);
        }

        private static string GetAppPoolUser(ServerManager serverManager, string applicationPoolName)
        {
            // A missing pool gives null; a SpecificUser pool gives its account name, any other
            // identity its enum name such as "NetworkService".
            var appPool = serverManager.ApplicationPools[applicationPoolName];
            if (appPool == null)
                return null;

            return (appPool.ProcessModel.IdentityType == ProcessModelIdentityType.SpecificUser)
                ? appPool.ProcessModel.UserName
                : appPool.ProcessModel.IdentityType.ToString();
        }
    }
}
