/*
 * Plain record of one IIS application, filled by IIS.LazyGetAllApplications from site and pool
 * configuration.
 */
namespace deploylib.IIS
{
    public class IISApplication
    {
        public string Path { get; set; }
        public string VirtualDirectory { get; set; }
        public string Website { get; set; }
        public string PhysicalPath { get; set; }
        public string ApplicationPool { get; set; }
        public string ApplicationPoolUserName { get; set; }

    }
}
