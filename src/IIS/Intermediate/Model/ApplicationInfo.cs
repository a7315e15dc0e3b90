/*
 * Describes an application by name, physical path, website and pool. ToString renders it as
 * indented JSON with any enums written as names. The factory gives an instance whose four strings
 * are empty rather than null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace deploylib.IIS.Intermediate.Model
{
    public class ApplicationInfo
    {
        public string Name { get; set; }
        public string PhysicalPath { get; set; }
        public string Website { get; set; }
        public string ApplicationPool { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, new JsonConverter[] { new StringEnumConverter() });
        }
    }
    
    public static class ApplicationInfoFactory
    {
        public static ApplicationInfo CreateEmpty()
        {
            return new ApplicationInfo
            {
                Name = string.Empty,
                PhysicalPath = string.Empty,
                Website = string.Empty,
                ApplicationPool = string.Empty
            };
        }
    }
}
