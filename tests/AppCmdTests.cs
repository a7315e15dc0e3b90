/*
 * Tests that build appcmd command streams with AppCmdInterpreter and run them through
 * AppCmdCommandExecutor inside an IisSandbox. They then check the result in three ways: the IIS
 * configuration as read back through ServerManager and IIS.IIS, the values the commands echo, and
 * the command lines the executor writes. Streams are chained with Append, and their commands run
 * in that order. Every call to Run writes into the same two writers, so output from several runs
 * within one test piles up unless a test clears it.
 */
using System.IO;
using System.Linq;
using deploylib.IIS.AppCmd;
using deploylib.IIS.Intermediate;
using deploylib.IIS.Intermediate.Model;
using deploylib.IIS.Shared;
using Microsoft.Web.Administration;
using Xunit;

namespace deploylib.Tests
{
    public class AppCmdTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so these writers start empty in
        /// every test.
        /// </summary>
        private readonly AppCmdInterpreter _interpreter = new AppCmdInterpreter();
        /// <summary>
        /// Receives the command lines the executor runs, or only writes them during a dry run.
        /// </summary>
        private readonly StringWriter _arguments = new StringWriter();
        /// <summary>
        /// Receives the output of the commands; tests read it for echoed values and error text.
        /// </summary>
        private readonly StringWriter _results = new StringWriter();

        /// <summary>
        /// Returns the executor's overall success. By default it really runs the commands and stops
        /// at the first failure.
        /// </summary>
        private bool Run(ICommandStream stream, bool dryRun = false, bool abortOnFirstFailure = true)
        {
            return new AppCmdCommandExecutor().Execute(stream, new TextWriterExecutionOutput(_arguments, _results), dryRun, abortOnFirstFailure);
        }

        /// <summary>
        /// Starts from an empty pool. Only SpecificUser gets a user name and password; every other
        /// identity gets empty strings for both.
        /// </summary>
        private static ApplicationPoolInfo Pool(string name, IdentityType identity = IdentityType.NetworkService)
        {
            var pool = ApplicationPoolInfoFactory.CreateEmpty();
            pool.Name = name;
            pool.Identity.Type = identity;
            pool.Identity.Username = identity == IdentityType.SpecificUser ? @"CORP\svc-velbevik" : string.Empty;
            pool.Identity.Password = identity == IdentityType.SpecificUser ? "s3cret" : string.Empty;
            return pool;
        }

        [Fact]
        public void CreatesPoolWebsiteAndApplicationInIis()
        {
            using (new IisSandbox())
            {
                var website = WebsiteInfoFactory.CreateEmpty();
                website.Name = "Reports Site";
                website.PhysicalPath = "/srv/reports/";
                website.ApplicationPool = "ReportsPool";
                var application = new ApplicationInfo { Name = "VelbeVik", Website = "Reports Site", PhysicalPath = "/srv/velbevik/", ApplicationPool = "VelbeVikPool" };

                // The pools are created before the website and application that name them. The
                // results text becomes the assertion's message, so a failure shows what appcmd
                // printed.
                Assert.True(Run(_interpreter.CreateApplicationPool(Pool("ReportsPool"))
                    .Append(_interpreter.CreateApplicationPool(Pool("VelbeVikPool", IdentityType.SpecificUser)))
                    .Append(_interpreter.CreateWebsite(website))
                    .Append(_interpreter.CreateApplication(application))), _results.ToString());

                Assert.Equal("NetworkService", IIS.IIS.GetExistingPoolUser("ReportsPool"));
                Assert.Equal(@"CORP\svc-velbevik", IIS.IIS.GetExistingPoolUser("VelbeVikPool"));
                var site = new ServerManager().Sites["Reports Site"];
                // The website was given no binding, yet exactly one binding on port 80 with any
                // address and no host is expected.
                Assert.Equal("*:80:", site.Bindings.Single().BindingInformation);
                // The site's root application takes the website's pool and path, and the added
                // application takes its own. The trailing slash given in the physical paths is not
                // in the stored values.
                Assert.Equal(new[] { ("/", "ReportsPool", "/srv/reports"), ("/VelbeVik", "VelbeVikPool", "/srv/velbevik") },
                    site.Applications.Select(a => (a.Path, a.ApplicationPoolName, a.VirtualDirectories.Single().PhysicalPath)));
            }
        }

        [Fact]
        public void EchoesPoolIdentityAndAuthenticationMode()
        {
            using (var iis = new IisSandbox())
            {
                Assert.True(Run(_interpreter.CreateApplicationPool(Pool("Plain"))
                    .Append(_interpreter.CreateApplicationPool(Pool("Specific", IdentityType.SpecificUser)))));
                // Only this folder gets a web.config that sets Forms authentication; the second
                // application points at the sandbox root, where this test writes none.
                var formsPath = Path.Combine(iis.Root, "forms");
                Directory.CreateDirectory(formsPath);
                File.WriteAllText(Path.Combine(formsPath, "web.config"), "<configuration><system.web><authentication mode=\"Forms\" /></system.web></configuration>");
                Assert.True(Run(_interpreter.CreateApplication(new ApplicationInfo { Name = "Forms", Website = "Default Web Site", PhysicalPath = formsPath, ApplicationPool = "Plain" })
                    .Append(_interpreter.CreateApplication(new ApplicationInfo { Name = "Anon", Website = "Default Web Site", PhysicalPath = iis.Root, ApplicationPool = "Plain" }))));
                // Clears the creation output so that only the four query results are compared
                // below.
                _results.GetStringBuilder().Clear();

                Assert.True(Run(_interpreter.GetApplicationPoolIdentity(Pool("Plain"))
                    .Append(_interpreter.GetApplicationPoolIdentity(Pool("Specific")))
                    .Append(_interpreter.GetApplicationAuthenticationMode(new ApplicationInfo { Name = "Forms", Website = "Default Web Site" }))
                    .Append(_interpreter.GetApplicationAuthenticationMode(new ApplicationInfo { Name = "Anon", Website = "Default Web Site" }))));

                // Results come in stream order. Splitting on newlines with RemoveEmptyEntries
                // drops blank lines, and the modes are expected in lower case.
                Assert.Equal(new[] { "NetworkService", @"CORP\svc-velbevik", "forms", "anon" },
                    _results.ToString().Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
        }

        [Fact]
        public void DryRunWritesArgumentsAndChangesNothing()
        {
            using (var iis = new IisSandbox())
            {
                // Snapshot of the configuration, used to prove that the dry run leaves it byte for
                // byte the same.
                var before = File.ReadAllText(iis.ConfigFile);
                Assert.True(Run(_interpreter.DeleteWebsite(new WebsiteInfo { Name = "Default Web Site" }), dryRun: true));

                // A dry run still writes the full command: the appcmd path under the sandbox's
                // inetsrv, the verb, and the quoted site name.
                Assert.Equal(Path.Combine(iis.Inetsrv, "appcmd.exe") + " delete site \"Default Web Site\"", _arguments.ToString().Trim());
                Assert.Equal(before, File.ReadAllText(iis.ConfigFile));
            }
        }

        [Fact]
        public void FailedTestStopsTheStreamUnlessToldToGoOn()
        {
            using (new IisSandbox())
            {
                // The site test fails because no site named Missing exists; the pool stop after it
                // shows whether execution went on past the failure.
                var stream = _interpreter.TestWebsite(new WebsiteInfo { Name = "Missing" }).Append(_interpreter.StopApplicationPool(Pool("DefaultAppPool")));

                Assert.False(Run(stream));
                Assert.Contains("ERROR ( message:Cannot find SITE object", _results.ToString());
                // Aborting at the first failure means the stop command was never even written.
                Assert.DoesNotContain("stop apppool", _arguments.ToString());

                // The same stream, run without aborting, reaches the stop command and reports
                // overall success.
                Assert.True(Run(stream, abortOnFirstFailure: false));
                Assert.Contains("stop apppool", _arguments.ToString());
            }
        }
    }
}
