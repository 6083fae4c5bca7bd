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

        /// <summary>Each call in a host of its own, as an installer's separate runs would (within one
        /// application domain Mono holds the site's configuration, and a second save writes over the first).</summary>
        [Fact]
        public void ModuleIsFoundAndModuleAndHandlerAreUpgraded()
        {
            Assert.True(SiteHost.Create(site).Run(r => r.IsRegisteredApe("Second Site", "/", "TalvotraApe", null)));
            Assert.True(SiteHost.Create(site).Run(r => r.UpgradeApeModule("Second Site", "/", "TalvotraApe", Module)));
            Assert.True(SiteHost.Create(site).Run(r => r.UpgradeApeHandler("Second Site", "/", "*.apehandler", Handler)));
            Assert.Contains(Module, WebConfig);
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
