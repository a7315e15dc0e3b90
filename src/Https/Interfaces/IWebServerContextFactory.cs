/*
 * Opens a new web server context, which is disposable.
 */
namespace deploylib.Https.Interfaces
{
    public interface IWebServerContextFactory
    {
        IWebServerContext Open();
    }
}
