// What an installer does with the install helper (001) and the registration library (002), run on the sample IIS configuration.
// IIS finds a site's web.config through its metabase; here the site's folder is hosted by ASP.NET
// (as IIS would host it), so the helper's site-level calls open that site's web.config.
using System;
using System.IO;
using System.Web.Hosting;
using Microsoft.Web.Administration;
using Talvotra.Ape.InstallHelper;
using Talvotra.Ape.Lib.Registrators;
using Talvotra.Ape.Manager;

class Program
{
    const string Site = "Second Site";
    const string Module = "Talvotra.Ape.ApeModule, Talvotra.Ape, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null";
    const string Handler = "Talvotra.Ape.Handler, Talvotra.Ape, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null";

    static void Main()
    {
        if (Environment.GetEnvironmentVariable(ServerManager.ConfigVariable) == null)
            Environment.SetEnvironmentVariable(ServerManager.ConfigVariable,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "samples", "iis", "applicationHost.config"));

        new AspNet20Registrator().Test();

        string root;
        using (ServerManager sm = new ServerManager())
            root = sm.Sites[Site].Applications["/"].VirtualDirectories["/"].PhysicalPath;
        string webConfig = Path.Combine(root, "web.config");
        string original = File.ReadAllText(webConfig);
        try
        {
            // Each call in a host of its own, as an installer's separate runs would: within one application domain
            // Mono holds the site's configuration, and a second save there writes over the first call's change.
            Console.WriteLine("Registered: " + SiteCalls.Host(root).Run(r => r.IsRegisteredApe(Site, "/", "TalvotraApe", Module)));
            Console.WriteLine("Module upgraded: " + SiteCalls.Host(root).Run(r => r.UpgradeApeModule(Site, "/", "TalvotraApe", Module)));
            Console.WriteLine("Handler upgraded: " + SiteCalls.Host(root).Run(r => r.UpgradeApeHandler(Site, "/", "*.apehandler", Handler)));
            Console.WriteLine(File.ReadAllText(webConfig));
            Console.WriteLine("Module removed: " + SiteCalls.Host(root).Run(r => r.UnRegisterApeModule(Site, "/", "TalvotraApe")));
            Console.WriteLine("Handler removed: " + SiteCalls.Host(root).Run(r => r.UnRegisterApeHandler(Site, "/", "*.apehandler", "*")));
            Console.WriteLine("Registered: " + SiteCalls.Host(root).Run(r => r.IsRegisteredApe(Site, "/", "TalvotraApe", Module)));
            Console.WriteLine(File.ReadAllText(webConfig));
        }
        finally
        {
            File.WriteAllText(webConfig, original);
            Console.WriteLine("Restored " + webConfig);
        }

        // Registration library (002): the module's schema, the install dir read from the registry and the
        // IIS Manager snap-in; the files are put back afterwards.
        string iisDir = Path.GetDirectoryName(Path.GetFullPath(Environment.GetEnvironmentVariable(ServerManager.ConfigVariable)));
        string[] files = { Path.Combine(iisDir, "applicationHost.config"), Path.Combine(iisDir, "administration.config") };
        string[] saved = Array.ConvertAll(files, File.ReadAllText);
        try
        {
            Iis7Metabase iis7 = new Iis7Metabase();
            iis7.RegisterApeSchema();
            string installDir = ApeConfiguration.GetInstallDirFromRegistry();
            Console.WriteLine("InstallDir in the registry: " + (installDir ?? "(not set)"));
            iis7.SetInstallDir(installDir);
            Console.WriteLine(File.ReadAllText(files[0]));
            Console.WriteLine("Snap-in registered: " + (new SnapinRegistrator().Register("1.0.0.0") == 0));
            Console.WriteLine(File.ReadAllText(files[1]));
            Console.WriteLine("Snap-in removed: " + (new SnapinRegistrator().UnRegister() == 0));
        }
        finally
        {
            for (int i = 0; i < files.Length; i++) File.WriteAllText(files[i], saved[i]);
            Directory.Delete(Path.Combine(iisDir, "schema"), true);
            Console.WriteLine("Restored " + iisDir);
        }
    }
}

/// <summary>Runs the helper inside an ASP.NET host for one site folder.</summary>
public class SiteCalls : MarshalByRefObject
{
    public static SiteCalls Host(string siteRoot)
    {
        string bin = Path.Combine(siteRoot, "bin");
        Directory.CreateDirectory(bin);
        foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.*"))
            File.Copy(f, Path.Combine(bin, Path.GetFileName(f)), true);
        return (SiteCalls)ApplicationHost.CreateApplicationHost(typeof(SiteCalls), "/", siteRoot);
    }

    public bool Run(Func<AspNet20Registrator, bool> call)
    {
        return call(new AspNet20Registrator());
    }
}
