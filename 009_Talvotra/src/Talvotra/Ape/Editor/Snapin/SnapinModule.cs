using System;
using Microsoft.Web.Management.Client;

namespace Talvotra.Ape.Editor.Snapin
{
    /// <summary>
    /// The IIS Manager module SnapinProvider names: registers the editor page (Pages.ApePage) with
    /// the Ape icon in the control panel.
    /// </summary>
    [NineRays.Obfuscator.NotObfuscate]
    internal class SnapinModule : Module
    {
        protected override void Initialize(IServiceProvider serviceProvider, ModuleInfo moduleInfo)
        {
            base.Initialize(serviceProvider, moduleInfo);
            IControlPanel controlPanel = (IControlPanel)GetService(typeof(IControlPanel));
            controlPanel.RegisterPage(new ModulePageInfo(this, typeof(Pages.ApePage), "Talvotra Ape", "Edit the Apache-style configuration (.htaccess, httpd.conf)", Resources.Ape16x16.ToBitmap(), Resources.Ape.ToBitmap()));
        }
    }
}
