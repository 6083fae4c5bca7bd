using System;
using System.Web.Configuration;
using System.Runtime.InteropServices;
using Microsoft.Web.Administration;
namespace Talvotra.Ape.InstallHelper
{
    /// <summary>
    /// Exposed to COM for installer scripts; failures come back as false.
    /// </summary>
    [ComVisible(true)]
    public class AspNet40Registrator
    {
        public bool SetRequirePermissionAttribute()
        {
            try
            {
                ServerManager sm = new ServerManager();
                SectionGroup section = sm.GetApplicationHostConfiguration().RootSectionGroup;
                // Throws if the system.webServer group or the TalvotraApe section is not declared,
                // which makes the call return false.
                SectionDefinition ce = section.SectionGroups["system.webServer"].Sections["TalvotraApe"];
                // Lets configuration files below the host level read and set this section.
                ce.RequirePermission = false;
                sm.CommitChanges();

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
