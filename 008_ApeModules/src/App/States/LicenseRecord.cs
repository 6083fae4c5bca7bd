/*
 * Carries one license check result and converts it to and from a '#'-separated text form. ToString
 * writes six fields in a fixed order, and Parse reads them back in the same order.
 */
using ApeModules; using App.States; using Attributes; using Core; using Ape.Web; using Http; using App.Errors; using System; using System.IO; using System.Xml; using System.Text; using System.Data.OracleClient; using System.Xml.XPath; using System.Reflection; using System.Diagnostics; using System.Collections; using System.Security.Cryptography; using System.Security.Principal; using System.Runtime.InteropServices; using System.Text.RegularExpressions; using System.Security.AccessControl; using System.Security.Authentication.ExtendedProtection.Configuration; 

namespace App.States
{
    public class LicenseRecord
    {
        public string Product;
        public string Feature;
        public ToggleState Status;
        public string Owner;
        public string Key;
        public int Major;
        public int Minor;
        public bool IsValid = false;

        public override string ToString()
        {
            // Owner and Key are not written, so a record passed through ToString and then Parse
            // comes back with both null. Status is written as its integer value.
            return string.Format("{0}#{1}#{2}#{3}#{4}#{5}", Product, Feature, (int)Status, Major, Minor, IsValid);
        }

        static public LicenseRecord Parse( string aInfoString)
            {
                LicenseRecord akInfo = new LicenseRecord();

                string[] arrInfoString = aInfoString.Split('#');
                // Any other field count, for example a product name that contains '#', returns an
                // empty record with IsValid false. Non-numeric or non-boolean fields make the
                // Parse calls throw. Example: "P#F#1#2#0#True" gives Status 1, version 2.0 and a
                // valid record.
                if (arrInfoString.Length == 6)
                {
                    akInfo.Product = arrInfoString[0];
                    akInfo.Feature = arrInfoString[1];
                    akInfo.Status = (ToggleState)Int32.Parse(arrInfoString[2]);
                    akInfo.Major = Int32.Parse(arrInfoString[3]);
                    akInfo.Minor = Int32.Parse(arrInfoString[4]);
                    akInfo.IsValid = Boolean.Parse(arrInfoString[5]);
                }

                return akInfo;
            }
    }
}
