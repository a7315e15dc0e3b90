/*
 * Reports the short name of the computer's domain, or an empty string when the lookup fails.
 */
using System;
using System.DirectoryServices.ActiveDirectory;

namespace deploylib.Common.Username
{
    public class WindowsDomain : IWindowsDomain
    {
        /// <summary>
        /// Lazy runs the lookup once per instance, on the first read of Current, and caches the
        /// result.
        /// </summary>
        private readonly Lazy<string> _current = new Lazy<string>(GetComputerDomain);

        public string Current => _current.Value;

        private static string GetComputerDomain()
        {
            string domain = string.Empty;
            try
            {
                domain = Domain.GetComputerDomain().Name;
                var dot = domain.IndexOf('.');

                // Only return the first component
                if (dot != -1)
                {
                    // Keeps the part before the first dot: corp.example.com becomes corp.
                    domain = domain.Substring(0, dot);
                }
            }
            catch
            {
                // Not all systems belong to domains, so don't crash
            }

            return domain;
        }


    }
}
