/*
 * Turns IIS model objects into command streams without running them. It covers create, update,
 * delete, start, stop, identity, test and authentication queries for application pools, websites
 * and applications, plus content compression. Each result is an ICommandStream that can be joined
 * with others and then run by an ICommandExecutor.
 */
using deploylib.IIS.Intermediate.Model;

namespace deploylib.IIS.Intermediate
{
    public interface ICommandInterpreter
    {
        ICommandStream CreateApplicationPool(ApplicationPoolInfo pool);
        ICommandStream CreateWebsite(WebsiteInfo website);
        ICommandStream CreateApplication(ApplicationInfo application);

        /// <summary>
        /// allowIdentityChange defaults to true, unlike the three UpdateWebsite flags below, which
        /// all default to false.
        /// </summary>
        ICommandStream UpdateApplicationPool(ApplicationPoolInfo pool, bool allowIdentityChange = true);
        ICommandStream UpdateWebsite(WebsiteInfo website, bool updateApplicationPool = false, 
            bool updatePhysicalPath = false,
            bool updateBindings = false);
        ICommandStream UpdateApplication(ApplicationInfo application);

        /// <summary>
        /// configPath defaults to null.
        /// </summary>
        ICommandStream ClrConfigApplicationPool(ApplicationPoolInfo pool, string configPath = null);

        ICommandStream StartApplicationPool(ApplicationPoolInfo pool);
        ICommandStream StopApplicationPool(ApplicationPoolInfo pool);

        ICommandStream GetApplicationPoolIdentity(ApplicationPoolInfo pool);

        ICommandStream TestWebsite(WebsiteInfo website);
        ICommandStream TestApplicationPool(ApplicationPoolInfo pool);
        ICommandStream WindowsAuthentication(ApplicationInfo application, bool enabled);
        
        ICommandStream EnableContentCompression();

        ICommandStream DeleteApplication(ApplicationInfo application);
        ICommandStream DeleteApplicationPool(ApplicationPoolInfo pool);
        ICommandStream DeleteWebsite(WebsiteInfo website);

        ICommandStream GetWebsiteAuthenticationMode(WebsiteInfo website);
        ICommandStream GetApplicationAuthenticationMode(ApplicationInfo application);
    }
}
