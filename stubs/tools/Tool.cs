// Stand-in for the product's own tools that the install steps run (deploy.exe, iis.exe, upgrade.exe
// and Path/velbevik.exe; the build copies this one program under each name). It appends its name and
// the arguments it was given to tools.log in the working folder and exits 0; given an
// --archive= that does not exist, it exits 2, as deploy.exe does.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

public static class Tool
{
    public static int Main(string[] args)
    {
        var name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        File.AppendAllText("tools.log", name + " " + string.Join(" ", args) + Environment.NewLine);

        var archive = args.FirstOrDefault(a => a.StartsWith("--archive="))?.Substring("--archive=".Length);
        if (archive != null && !File.Exists(archive))
        {
            Console.Error.WriteLine($"Archive [{archive}] does not exist");
            return 2;
        }

        return 0;
    }
}
