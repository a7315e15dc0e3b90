/*
 * Wraps one ServerManager for a single unit of work. Site lookups and binding edits are staged on
 * it until CommitChanges writes them, and disposing the context disposes the manager.
 */
using System;
using deploylib.CommandLine;
using deploylib.Https.Interfaces;
using Microsoft.Web.Administration;

namespace deploylib.Https.IIS
{
    public class WebServerContext : IWebServerContext, IDisposable
    {
        private readonly IConsole _console;
        private readonly ServerManager _instance;

        public WebServerContext(ServerManager instance, IConsole console)
        {
            _instance = instance;
            _console = console;
        }

        public void CommitChanges()
        {
            _instance.CommitChanges();
        }

        public IWebsite GetWebsite(string website)
        {
            // Gives null when the Sites collection has no site of that name; WebServer turns that
            // into InvalidWebsiteException.
            var instance = _instance.Sites[website];

            if (instance == null)
            {
                return null;
            }

            return new Website(instance, _console);
        }

        #region IDisposable Support
        /// <summary>
        /// Guards against disposing the ServerManager twice.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _instance.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

    }
}
