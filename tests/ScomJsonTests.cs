/*
 * Writes a SCOM server address through ScomJson over a raw filesystem rooted in a temporary
 * folder, then reads it back with a fresh ScomJson, checking that it reaches
 * User/Configuration/scom.json under server-address.
 */
using System.IO;
using deploylib.Filesystem;
using deploylib.Scom;
using Xunit;

namespace deploylib.Tests
{
    public class ScomJsonTests
    {
        [Fact]
        public void WritesAndReadsServerAddressOnDisk()
        {
            using (var folder = new TempFolder())
            {
                new ScomJson(new RawFilesystem(folder.Path)).Write("scom.example");
                Assert.True(File.Exists(Path.Combine(folder.Path, "User/Configuration/scom.json")));
                Assert.Equal("scom.example", new ScomJson(new RawFilesystem(folder.Path)).Read()["server-address"]);
            }
        }
    }
}
