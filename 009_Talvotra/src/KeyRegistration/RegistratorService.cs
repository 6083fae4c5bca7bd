/*
 * Exposes the key-registration operations behind IRegistratorService and hands results back as
 * plain values or strings: licensing mode, trial days, server registration, per-site registration
 * and the IIS site list. Per-site data travels as XML that SiteDictionaryFile parses into a
 * dictionary keyed by long and writes back after LicensesConf has handled it.
 */
using System.Collections.Generic;
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.IIS;
using Talvotra.Ape.HardKey;

namespace KeyRegistration
{
	/// <summary>
	/// Thin adapter. Each member forwards to RegistrationHelper, LicensesConf (licenses.conf, the
	/// file the web module reads) or SiteDictionaryFile.
	/// </summary>
	internal class RegistratorService : IRegistratorService
	{
		public bool IsFreeInstallation()
		{
			return RegistrationHelper.IsFreeInstallation;
		}

		public bool GetPerSiteLicensingMode()
		{
			return RegistrationHelper.IsPerSiteLicensingMode;
		}

		public void SetPerSiteLicensingMode(bool mode)
		{
			RegistrationHelper.IsPerSiteLicensingMode = mode;
		}

		public string CreateRegistrationData(string name, string code)
		{
			return RegistrationHelper.CreateRegistrationData(name, code).ToString();
		}

		public bool IsRegisteredForServer(string name, string code)
		{
			return RegistrationHelper.IsRegisteredForServer(name, code);
		}

		public int CheckTrial()
		{
			int days = 0;
			// days keeps 0 unless CheckFakeTrial fills it, and any result is discarded when that
			// call returns false, so 0 covers both "no trial" and "zero days".
			if (RegistrationHelper.CheckFakeTrial(ref days))
			{
				return days;
			}
			return 0;
		}

		public string GetServerRegistartion()
		{
			return LicensesConf.GetServerRegistration().ToString();
		}

		public void SaveServerRegistration(string name, string code)
		{
			LicensesConf.SaveServerRegistration(name, code);
		}

		public string GetSitesRegistartion(string xmlSites)
		{
			Dictionary<long, SiteInfo> sites = SiteDictionaryFile.LoadSites(xmlSites);
			// The same dictionary is serialized after this call, so whatever GetSitesRegistration
			// puts into it is what the caller receives.
			LicensesConf.GetSitesRegistration(sites);
			return SiteDictionaryFile.SaveSites(sites);
		}

		public void SaveSitesRegistartion(string xmlSites)
		{
			Dictionary<long, SiteInfo> sites = SiteDictionaryFile.LoadSites(xmlSites);
			LicensesConf.SaveSitesRegistration(sites);
		}

		public string GetXmlSiteList()
		{
			IISManagement management = IISManagementFactory.GetIISManagement();
			// When the factory yields no IIS management object, the caller gets an empty string
			// rather than empty XML.
			if (management != null)
			{
				Dictionary<long, SiteInfo> sites = management.GetSiteList();
				return SiteDictionaryFile.SaveSites(sites);
			}
			return string.Empty;
		}
	}
}
