using System;
using System.DirectoryServices.ActiveDirectory;

namespace deploylib.Common.Username
{
    public class WindowsDomain : IWindowsDomain
    {
        private readonly Lazy<string> _current = new Lazy<string>(GetComputerDomain);

        public string Current => _current.Value;

        private static string GetComputerDomain()
        {
            string dm = string.Empty;
            try
            {
                dm = Domain.GetComputerDomain().Name;
                var dot = dm.IndexOf('.');

                // Only return the first component
                if (dot != -1)
                {
                    dm = dm.Substring(0, dot);
                }
            }
            catch
            {
                // Not all systems belong to domains, so don't crash
            }

            return dm;
        }


    }
}
