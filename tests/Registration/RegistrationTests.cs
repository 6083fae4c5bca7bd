/*
 * Checks the IIS registration layer against a fresh copy of the sample configuration, made by
 * Samples.Copy at the start of each test. Iis7Metabase lists sites, applications and paths and
 * writes the module, handler, wildcard and schema entries. SnapinRegistrator edits
 * administration.config, and ApeConfiguration reads the install folder kept in the registry.
 * Results are checked by loading the written XML with LINQ to XML. Tests that need a different
 * starting point edit the copied files before the metabase object is made. The registry tests
 * change machine-wide values and put the earlier values back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Talvotra.Ape.Lib.Registrators;
using Talvotra.Ape.Manager;
using Xunit;

namespace Talvotra.Tests.Registration
{
    public class RegistrationTests
    {
        const string Site = "Default Web Site";

        /// <summary>
        /// Gives the absolute form of a path under the sample root; for example, root C:\t\s and
        /// "sites/default/app" give C:\t\s\sites\default\app, the form the metabase reports.
        /// </summary>
        static string Full(string root, string relative)
        {
            return Path.GetFullPath(Path.Combine(root, relative));
        }

        static XElement[] Adds(string file, string section)
        {
            XElement e = XDocument.Load(file).Root;
            // Walks one element per '/' segment from the root, so "system.webServer/modules"
            // reaches <modules>; the null-conditional step turns a missing section into an empty
            // array instead of an exception.
            foreach (string part in section.Split('/'))
                e = e?.Element(part);
            return e == null ? new XElement[0] : e.Elements("add").ToArray();
        }

        [Fact]
        public void ListsSitesApplicationsVirtualDirectoriesAndPhysicalPaths()
        {
            string root = Samples.Copy();
            var iis = new Iis7Metabase();

            var sites = iis.GetSitesNames();
            Assert.Equal(new[] { Site, "Second Site" }, sites.Select(s => s.SiteName));
            // A binding is the protocol, address, port and host name joined by ':', with an empty
            // host name at the end.
            Assert.Equal(new[] { "http:127.0.0.1:8080:" }, sites[0].SiteBindings);

            var apps = iis.GetApplications(Site, "");
            Assert.Equal(new[] { "/", "/app" }, apps.Select(a => a.VirtualPath));
            Assert.Equal(Full(root, "sites/default/app"), apps[1].PhysicalPath);
            Assert.Equal("DefaultAppPool", apps[1].ApplicationPoolName);
            Assert.True(apps[1].IsIntegratedMode);

            var dirs = iis.GetVirualDirs(Site, "/");
            Assert.Equal("/shared", dirs.Single().VirtualPath);
            Assert.Equal(Full(root, "shared"), dirs.Single().PhysicalPath);

            // /app/sub has no entry of its own, so its path is the application's folder plus the
            // remaining segment; /shared resolves through the virtual directory instead.
            Assert.Equal(Full(root, "sites/default/app/sub"), iis.GetPhysicalPath(Site, "/app/sub"));
            Assert.Equal(Full(root, "shared"), iis.GetPhysicalPath(Site, "/shared"));
        }

        [Fact]
        public void RegistersUpgradesAndUnregistersTheModuleAndHandlerOfAnApplication()
        {
            string root = Samples.Copy();
            string webConfig = Path.Combine(root, "sites/default/app/web.config");
            var iis = new Iis7Metabase();

            iis.Register(Site, "/app", "1.0.0.0");
            // Registering twice must not duplicate anything: the Single checks below fail if a
            // second module or handler entry was added.
            iis.Register(Site, "/app", "1.0.0.0");
            ApeRegistrationStatus status = iis.GetApeStatus(Site, "/app");
            Assert.True(status.IsApeRegistered());
            Assert.True(status.IntegratedMode && status.HandlerRegistered);
            Assert.Equal("1.0.0.0", status.ModuleVersion);
            Assert.Equal("Talvotra.Ape.ApeModule, Talvotra.Ape, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
                (string)Adds(webConfig, "system.webServer/modules").Single().Attribute("type"));
            Assert.Equal("*.apehandler", (string)Adds(webConfig, "system.webServer/handlers").Single().Attribute("path"));
            // The entries are written to /app's web.config, and the site root reports no module.
            Assert.False(iis.GetApeStatus(Site, "/").ModuleRegistered);

            // Upgrade rewrites the version in both the module entry and the handler entry.
            iis.Upgrade(Site, "/app", "2.0.0.0");
            status = iis.GetApeStatus(Site, "/app");
            Assert.Equal("2.0.0.0", status.ModuleVersion);
            Assert.Equal("2.0.0.0", status.HandlerVersion);

            iis.UnRegister(Site, "/app");
            Assert.False(iis.GetApeStatus(Site, "/app").IsApeRegistered());
            // After unregistering, the modules section has no add element left.
            Assert.Empty(Adds(webConfig, "system.webServer/modules"));
        }

        [Fact]
        public void StatusReportsTheLineOfADuplicateEntry()
        {
            string root = Samples.Copy();
            string webConfig = Path.Combine(root, "sites/second/web.config");
            var iis = new Iis7Metabase();
            // Registering at the site root writes one module entry, which is then copied beside
            // itself to make a duplicate.
            iis.Register("Second Site", "/", "1.0.0.0");
            XElement module = Adds(webConfig, "system.webServer/modules").Single();
            XDocument doc = XDocument.Load(webConfig);
            doc.Root.Element("system.webServer").Element("modules").Add(new XElement(module));
            doc.Save(webConfig);
            // FindLastIndex is zero-based, so + 1 gives the one-based line of the copy: if the
            // copy's text sits at index 11, the expected line is 12. The lines are read after the
            // save, so the count matches the saved layout.
            int line = Array.FindLastIndex(File.ReadAllLines(webConfig), l => l.Contains("Talvotra.Ape.ApeModule")) + 1;

            ApeRegistrationStatus status = iis.GetApeStatus("Second Site", "/");

            // A duplicate makes the status invalid, and TryFindLineNumber points at the later of
            // the two entries.
            Assert.False(status.IsApeRegistered());
            Assert.True(status.TryFindLineNumber());
            Assert.Equal(line, status.ErrorLineNumber);
        }

        [Fact]
        public void ClassicModeNeedsTheWildcardMappingAndTheSystemWebModule()
        {
            string root = Samples.Copy();
            string apphost = Path.Combine(root, "iis/applicationHost.config");
            // Putting /app in the classic pipeline pool is what makes the status report
            // non-integrated mode below.
            File.WriteAllText(apphost, File.ReadAllText(apphost).Replace("<application path=\"/app\">", "<application path=\"/app\" applicationPool=\"Classic .NET AppPool\">"));
            var iis = new Iis7Metabase();

            // The wildcard mapping is written as the only handler entry in the application's
            // web.config, pointing at the 64-bit v4 ISAPI DLL.
            iis.EnableWildcardMappig(Site, "/app");
            ApeRegistrationStatus status = iis.GetApeStatus(Site, "/app");
            Assert.False(status.IntegratedMode);
            Assert.True(status.IsWildCardAspNetMapped);
            // In classic mode the mapping alone is not enough; registration also needs the module
            // under system.web.
            Assert.False(status.IsApeRegistered());
            string webConfig = Path.Combine(root, "sites/default/app/web.config");
            XElement wildcard = Adds(webConfig, "system.webServer/handlers").Single();
            Assert.Equal(@"%windir%\Microsoft.NET\Framework64\v4.0.30319\aspnet_isapi.dll", (string)wildcard.Attribute("scriptProcessor"));

            // What Iis6Metabse.Register writes for classic mode.
            XDocument doc = XDocument.Load(webConfig);
            // The sample web.config must already contain system.web/httpModules, or this chain
            // throws.
            doc.Root.Element("system.web").Element("httpModules").Add(new XElement("add", new XAttribute("name", "TalvotraApe"),
                new XAttribute("type", ApeRegistratorConst.GetTalvotraApeFullModuleType("1.0.0.0"))));
            doc.Save(webConfig);
            status = iis.GetApeStatus(Site, "/app");
            Assert.True(status.IsApeRegistered());
            // In classic mode the module version is checked through Inner rather than on the
            // top-level status.
            Assert.Equal("1.0.0.0", status.Inner.ModuleVersion);

            iis.RemoveWildcardMappig(Site, "/app");
            // Removal is verified through IsWildcardMapped rather than through the status.
            Assert.False(iis.IsWildcardMapped(Site, "/app"));
        }

        [Fact]
        public void RegistersTheSchemaAndTheInstallDirectory()
        {
            string root = Samples.Copy();
            string apphost = Path.Combine(root, "iis/applicationHost.config");
            // The section declaration is removed first, so RegisterApeSchema has to add it.
            File.WriteAllText(apphost, File.ReadAllText(apphost).Replace("<section name=\"TalvotraApe\" overrideModeDefault=\"Allow\" />", ""));
            var iis = new Iis7Metabase();

            iis.RegisterApeSchema();
            // A second call must not add a second declaration; the Single below fails if it does.
            iis.RegisterApeSchema();
            iis.SetInstallDir("/opt/talvotra");

            XDocument doc = XDocument.Load(apphost);
            // Exactly one system.webServer section group is expected, with exactly one matching
            // section inside it.
            XElement declared = doc.Descendants("sectionGroup").Single(g => (string)g.Attribute("name") == "system.webServer")
                .Elements("section").Single(s => (string)s.Attribute("name") == "TalvotraApe");
            Assert.Equal("Allow", (string)declared.Attribute("overrideModeDefault"));
            // The schema file is copied into the schema folder under the copied IIS directory.
            Assert.True(File.Exists(Path.Combine(root, "iis/schema/TalvotraApe_schema.xml")));
            // The module reads it through Microsoft.Web.Administration.
            Assert.Equal("/opt/talvotra", Microsoft.Web.Administration.WebConfigurationManager.GetSection("system.webServer/TalvotraApe").GetAttributeValue("InstallDir"));
        }

        [Fact]
        public void RegistersAndUnregistersTheSnapinInAdministrationConfig()
        {
            string root = Samples.Copy();
            string admin = Path.Combine(root, "iis/administration.config");

            // A return of 0 means success; registering a second version replaces the first rather
            // than adding a second entry.
            Assert.Equal(0, new SnapinRegistrator().Register("1.0.0.0"));
            Assert.Equal(0, new SnapinRegistrator().Register("2.0.0.0"));
            XElement provider = Adds(admin, "moduleProviders").Single(a => (string)a.Attribute("name") == "Talvotra Ape Snapin");
            Assert.Contains("Talvotra.Ape.Editor, Version=2.0.0.0", (string)provider.Attribute("type"));
            // The snap-in is listed once, after the existing Modules entry.
            Assert.Equal(new[] { "Modules", "Talvotra Ape Snapin" }, Adds(admin, "modules").Select(a => (string)a.Attribute("name")));

            // Unregistering leaves only the entries that were there before.
            Assert.Equal(0, new SnapinRegistrator().UnRegister());
            Assert.Equal(new[] { "Modules" }, Adds(admin, "moduleProviders").Select(a => (string)a.Attribute("name")));
            Assert.Equal(new[] { "Modules" }, Adds(admin, "modules").Select(a => (string)a.Attribute("name")));
        }

        [Fact]
        public void SnapinRegistrationFailsOnABadFileAndLeavesItAsItWas()
        {
            string root = Samples.Copy();
            string admin = Path.Combine(root, "iis/administration.config");
            // Turning the closing </modules> into </module> makes the file malformed XML.
            string bad = File.ReadAllText(admin).Replace("</modules>", "</module>");
            File.WriteAllText(admin, bad);

            // The failure returns 1, and the file is left exactly as it was, text included.
            Assert.Equal(1, new SnapinRegistrator().Register("1.0.0.0"));
            Assert.Equal(bad, File.ReadAllText(admin));
        }

        /// <summary>
        /// The same value is kept under the native key and under the 32-bit view; the tests below
        /// show the native one is preferred when it is not empty.
        /// </summary>
        const string ApeKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Talvotra\Ape\";
        const string WowKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Talvotra\Ape\";

        static void WithInstallDirs(string native, string wow, Action check)
        {
            // With a null default, Registry.GetValue returns null when the key or the value is
            // missing, and Restore takes that to mean there is nothing to put back.
            object oldNative = Registry.GetValue(ApeKey, "InstallDir", null);
            object oldWow = Registry.GetValue(WowKey, "InstallDir", null);
            // The finally block restores the machine's values even when the check fails.
            try
            {
                Registry.SetValue(ApeKey, "InstallDir", native);
                Registry.SetValue(WowKey, "InstallDir", wow);
                check();
            }
            finally
            {
                Restore(ApeKey, oldNative);
                Restore(WowKey, oldWow);
            }
        }

        static void Restore(string key, object old)
        {
            // When there was no earlier value, the test value is deleted instead. OpenSubKey needs
            // the path without the hive prefix or trailing backslash, for example
            // SOFTWARE\Talvotra\Ape. DeleteValue with false does not throw if the value is absent.
            if (old != null)
                Registry.SetValue(key, "InstallDir", old);
            else
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key.Substring(@"HKEY_LOCAL_MACHINE\".Length).TrimEnd('\\'), true))
                    k.DeleteValue("InstallDir", false);
        }

        [Fact]
        public void ReadsTheInstallDirectoryFromTheRegistry()
        {
            // A non-empty native value wins over the 32-bit one.
            WithInstallDirs("/opt/talvotra", "/opt/other", () =>
                Assert.Equal("/opt/talvotra", ApeConfiguration.GetInstallDirFromRegistry()));
        }

        [Fact]
        public void FallsBackToThe32BitKeyAndExpandsVariables()
        {
            // The variable is set for the whole test process, so the expansion below has something
            // to resolve.
            Environment.SetEnvironmentVariable("TALVOTRA_TEST_ROOT", "/srv");
            // An empty native value counts as unset, so the 32-bit value is read and
            // %TALVOTRA_TEST_ROOT% expands to /srv.
            WithInstallDirs("", "%TALVOTRA_TEST_ROOT%/talvotra", () =>
                Assert.Equal("/srv/talvotra", ApeConfiguration.GetInstallDirFromRegistry()));
        }
    }
}
