/*
 * Checks the install helper's registrators against a fresh copy of the samples. Test must succeed
 * and print both configured site names. SetRequirePermissionAttribute must set requirePermission
 * to false on the TalvotraApe section definition, or return false when no section of that name
 * exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Talvotra.Ape.InstallHelper;
using Xunit;

namespace Talvotra.Tests.InstallHelper
{
    public class InstallHelperTests
    {
        [Fact]
        public void TestListsTheSitesOfTheConfiguration()
        {
            Samples.Copy();
            StringWriter output = new StringWriter();
            TextWriter old = Console.Out;
            // Console output is captured and put back in finally, so a throwing Test still leaves
            // Console.Out as it was.
            Console.SetOut(output);
            try { Assert.True(new AspNet20Registrator().Test()); }
            finally { Console.SetOut(old); }
            Assert.Contains("Default Web Site", output.ToString());
            Assert.Contains("Second Site", output.ToString());
        }

        [Fact]
        public void SetRequirePermissionAttributeAllowsTheSectionBelowHostLevel()
        {
            string root = Samples.Copy();
            Assert.True(new AspNet40Registrator().SetRequirePermissionAttribute());
            // Samples.Copy returns the copy's root, and the result is read from its
            // iis/applicationHost.config.
            XDocument doc = XDocument.Load(Path.Combine(root, "iis", "applicationHost.config"));
            XElement section = doc.Descendants("section").First(s => (string)s.Attribute("name") == "TalvotraApe");
            Assert.Equal("false", (string)section.Attribute("requirePermission"));
        }

        [Fact]
        public void SetRequirePermissionAttributeFailsWithoutTheSectionDefinition()
        {
            string root = Samples.Copy();
            string config = Path.Combine(root, "iis", "applicationHost.config");
            // Renaming the section is enough to make the lookup by name find nothing.
            File.WriteAllText(config, File.ReadAllText(config).Replace("<section name=\"TalvotraApe\"", "<section name=\"Other\""));
            Assert.False(new AspNet40Registrator().SetRequirePermissionAttribute());
        }
    }
}
