/*
 * Hands out a web server context on each Open by asking the Ninject kernel. With the module's
 * transient binding each call yields a new context, which the caller disposes.
 */
using deploylib.Https.Interfaces;
using Ninject;

namespace deploylib.Https
{
    public class WebServerContextFactory : IWebServerContextFactory
    {
        private readonly IKernel _kernel;
        
        public WebServerContextFactory(IKernel kernel)
        {
            _kernel = kernel;
        }

        public IWebServerContext Open()
        {
            return _kernel.Get<IWebServerContext>();
        }
    }
}
