/*
 * Implements IRegistratorService in-process by forwarding each call to HardKey.RegistrationHelper,
 * LicensesConf or the IIS management layer. Site lists cross the interface as XML strings.
 * SerializatorHelper turns these strings into Dictionary<long, SiteInfo> through
 * SitesDictionaryXmlSerializable and ApeXmlSerializer, and back again. Registration data goes out
 * as the ToString text of what the helpers return.
 */
using System.Collections.Generic;
using Talvotra.Ape.Common;
using Talvotra.Ape.Editor.IIS;

namespace Talvotra.Ape.Editor
{
    /// <summary>
    /// Summary description for LocalRegistrationService.
    /// </summary>
    class LocalRegistrationService : IRegistratorService
    {
        #region IRegistratorService Members

        public bool IsFreeInstallation()
        {
            return HardKey.RegistrationHelper.IsFreeInstallation;
        }

        public bool GetPerSiteLicensingMode()
        {
            return HardKey.RegistrationHelper.IsPerSiteLicensingMode;
        }

        public void SetPerSiteLicensingMode(bool mode)
        {
            HardKey.RegistrationHelper.IsPerSiteLicensingMode = mode;
        }

        public string CreateRegistrationData(string name, string code)
        {
            return HardKey.RegistrationHelper.CreateRegistrationData(name, code).ToString();
        }

        public bool IsRegisteredForServer(string name, string code)
        {
            return HardKey.RegistrationHelper.IsRegisteredForServer(name, code);
        }

        public int CheckTrial()
        {
            int days = 0;
            // Returns the day count that CheckFakeTrial writes into days only when that call
            // reports true; otherwise the result is 0, whatever days holds.
            if (HardKey.RegistrationHelper.CheckFakeTrial(ref days))
                return days;
            else return 0;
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
            // The XML returned is built from the same dictionary after
            // LicensesConf.GetSitesRegistration has been given it, so it carries whatever that
            // call sets on the entries.
            Dictionary<long, SiteInfo> sites = SerializatorHelper.XmlToSitesDict(xmlSites);
            LicensesConf.GetSitesRegistration(sites);
            return SerializatorHelper.SitesDictToXml(sites);
        }

        public void SaveSitesRegistartion(string xmlSites)
        {
            Dictionary<long, SiteInfo> sites = SerializatorHelper.XmlToSitesDict(xmlSites);
            LicensesConf.SaveSitesRegistration(sites);
        }

        public string GetXmlSiteList()
        {
            IISManagement iis = IISManagementFactory.GetIISManagement();
            // When the factory returns no IISManagement, the result is an empty string rather than
            // the XML of an empty list.
            if (null != iis)
            {
                Dictionary<long, SiteInfo> sites = iis.GetSiteList();
                return SerializatorHelper.SitesDictToXml(sites);
            }
            return string.Empty;
        }

        #endregion
    }

    class SerializatorHelper
    {
        public static Dictionary<long, SiteInfo> XmlToSitesDict(string xmlSites)
        {
            SitesDictionaryXmlSerializable xmlSerializableDict = 
                ApeXmlSerializer.Deserialize<SitesDictionaryXmlSerializable>(xmlSites);
            // XmlToSitesDict and SitesDictToXml go in opposite directions over the same wrapper
            // type, so XML written by one is the form the other reads.
            return xmlSerializableDict.GetDictionary;
        }

        public static string SitesDictToXml(Dictionary<long, SiteInfo> sites)
        {
            SitesDictionaryXmlSerializable xmlSerializableDict = 
                new SitesDictionaryXmlSerializable(sites);
            return ApeXmlSerializer.Serialize<SitesDictionaryXmlSerializable>(xmlSerializableDict);
        }
    }
}
