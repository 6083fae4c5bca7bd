using System;
using System.IO;
using System.Web.Hosting;
using Talvotra.Ape.InstallHelper;
using Xunit;

namespace Talvotra.Tests.InstallHelper
{
    /// <summary>
    /// The site-level calls open the site's web.config through ASP.NET, so they run inside an ASP.NET
    /// host for the site's folder, as IIS hosts it.
    /// </summary>
    public class SiteRegistrationTests
    {
        const string Module = "Talvotra.Ape.ApeModule, Talvotra.Ape, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null";
        const string Handler = "Talvotra.Ape.Handler, Talvotra.Ape, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null";

        readonly string site = Path.Combine(Samples.Copy(), "sites", "second");
        string WebConfig { get { return File.ReadAllText(Path.Combine(site, "web.config")); } }

        [Fact]
        public void ModuleIsFoundUpgradedAndRemoved()
        {
            SiteHost host = SiteHost.Create(site);
            Assert.True(host.Run(r => r.IsRegisteredApe("Second Site", "/", "TalvotraApe", null)));
            Assert.True(host.Run(r => r.UpgradeApeModule("Second Site", "/", "TalvotraApe", Module)));
            Assert.Contains("Version=2.0.0.0", WebConfig);
            Assert.True(host.Run(r => r.UnRegisterApeModule("Second Site", "/", "TalvotraApe")));
            Assert.False(host.Run(r => r.IsRegisteredApe("Second Site", "/", "TalvotraApe", null)));
        }

        [Fact]
        public void HandlerIsUpgraded()
        {
            Assert.True(SiteHost.Create(site).Run(r => r.UpgradeApeHandler("Second Site", "/", "*.apehandler", Handler)));
            Assert.Contains(Handler, WebConfig);
        }

        [Fact]
        public void UpgradeOfAnUnregisteredModuleReportsFalse()
        {
            SiteHost host = SiteHost.Create(site);
            Assert.False(host.Run(r => r.UpgradeApeModule("Second Site", "/", "Other", Module)));
        }
    }

    public class SiteHost : MarshalByRefObject
    {
        public static SiteHost Create(string siteRoot)
        {
            string bin = Path.Combine(siteRoot, "bin");
            Directory.CreateDirectory(bin);
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(f, Path.Combine(bin, Path.GetFileName(f)), true);
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", siteRoot);
        }

        public bool Run(Func<AspNet20Registrator, bool> call)
        {
            return call(new AspNet20Registrator());
        }
    }
}
