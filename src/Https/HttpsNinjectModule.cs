/*
 * Registers the Ninject bindings for the HTTPS setup classes and their helpers. Bindings marked
 * InSingletonScope share one instance per kernel. The rest use Ninject's default transient scope
 * and are built on each request.
 */
using deploylib.Common;
using deploylib.Common.Username;
using deploylib.CommandLine;
using deploylib.Crypto;
using deploylib.Https.Builder;
using deploylib.Https.Interfaces;
using deploylib.Https.Interfaces.Builder;
using Microsoft.Web.Administration;
using Ninject.Modules;

namespace deploylib.Https
{
    public class HttpsNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IWebServer>().To<WebServer>();
            Bind<IProductCertificates>().To<ProductCertificates>();
            Bind<ICertificateBuilder>().To<CertificateBuilder>();
            Bind<ISelfSigningChain>().To<SelfSigningChain>();
            Bind<ICertificateBindings>().To<CertificateBindings>();
            // The store factory has no fields, so one shared instance serves every caller.
            Bind<ICertificateStoreFactory>().To<CertificateStoreFactory>().InSingletonScope();
            Bind<ICertificateNaming>().To<CertificateNaming>().InSingletonScope();
            
            Bind<IPasswordGenerator>().To<CryptoStrongPasswordGenerator>();
            Bind<IConsole>().To<DefaultConsole>().InSingletonScope();
            Bind<IProductCertificateInstallation>().To<ProductCertificateInstallation>().InSingletonScope();

            Bind<IWebServerContextFactory>().To<WebServerContextFactory>().InSingletonScope();
            // Transient, so each WebServerContextFactory.Open builds a new context. Together with
            // the ServerManager factory below, every context gets its own ServerManager, which the
            // context disposes.
            Bind<IWebServerContext>().To<IIS.WebServerContext>();
            Bind<ServerManager>().ToMethod(ctx => new ServerManager());

            Bind<IDns>().To<Dns>().InSingletonScope();
            Bind<ICertificateHostname>().To<DnsCertificateHostname>().InSingletonScope();
            
            Bind<IWindowsDomain>().To<WindowsDomain>().InSingletonScope();
            Bind<IUsernameNormalization>().To<UsernameNormalization>().InSingletonScope();
        }
    }
}
