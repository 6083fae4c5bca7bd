/*
 * Fills the site-licence form from _registratorService. Loading selects the server or per-site
 * radio button from the stored mode, and UpdateServerRegistration shows the parsed server name and
 * code. ShowSites builds the site list with per-code licence counts kept in _licenses.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using KeyRegistration;
using Talvotra.Ape.Editor;
using Talvotra.Ape.Editor.IIS;
using Talvotra.Ape.HardKey;

namespace AboutUI
{
	/// <summary>
	/// The other half of SiteLicenseForm: loading the stored mode, the server registration and the
	/// per-site list with the licence counts.
	/// </summary>
	internal partial class SiteLicenseForm
	{
		private void SiteLicenseForm_Load(object sender, EventArgs e)
		{
			_perSiteMode = _registratorService.GetPerSiteLicensingMode();
			if (_perSiteMode)
				rbPerSite.Checked = true;
			else
				rbServer.Checked = true;
		}

		private void UpdateServerRegistration()
		{
			RegistrationData registration = RegistrationData.Parse(_registratorService.GetServerRegistartion());
			tbName.Enabled = true;
			tbKey.Enabled = true;
			btnPurchase.Enabled = true;
			tbName.Text = registration.Name;
			tbKey.Text = registration.Code;
		}

		private void ShowSites(bool reload)
		{
			// The site list is read only on the first call or when reload is true; otherwise the
			// cached _sites is reused.
			if (reload || _sites == null)
				_sites = SiteDictionaryFile.LoadSites(_registratorService.GetSitesRegistartion(_registratorService.GetXmlSiteList()));

			_licenses.Clear();
			LicenseInfo free = new LicenseInfo();
			_licenses[_freeLicenseKey] = free;
			foreach (SiteInfo site in _sites.Values)
			{
				if (site.IsFree)
					free.Used++;
				else if (site.Registration != null && site.Registration.Valid)
				{
					// Codes are upper-cased so that case variants share one count. Two sites
					// registered with abc and ABC, NumOfSites 5, give Used 2 and Left 3. Invalid
					// or missing registrations are counted nowhere.
					string code = site.Registration.Code.ToUpperInvariant();
					if (!_licenses.ContainsKey(code))
						_licenses[code] = new LicenseInfo { Left = site.Registration.NumOfSites };
					_licenses[code].Used++;
					_licenses[code].Left--;
				}
			}
			// Left for free sites is the limit minus the free sites counted, and it goes negative
			// when more free sites exist than the limit allows.
			free.Left = _freeSitesLimit - free.Used;

			lvSites.BeginUpdate();
			lvSites.Items.Clear();
			foreach (SiteInfo site in _sites.Values)
			{
				ListViewItem item = new ListViewItem(site.Name, 0);
				item.Tag = site;
				ListViewItem.ListViewSubItem license = item.SubItems.Add(site.IsFree ? "Free" : (site.Registration != null && site.Registration.Valid ? site.Registration.Name : "Not registered"));
				license.Tag = site.Registration;
				lvSites.Items.Add(item);
			}
			lvSites.EndUpdate();

			tlpLayout.RowStyles[2].Height = 100f;
			tlpLayout.RowStyles[4].Height = 0f;
			lvSites.Visible = true;
			btnReset.Enabled = false;
			btnRegisterSites.Enabled = false;
			btnMakeFree.Enabled = false;
		}
	}
}
