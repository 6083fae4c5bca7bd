/*
 * Reads and writes licensing settings under a fixed HKLM registry key and asks a
 * ComCategoryRegistrar for license and trial status. The registry readers turn any failure into a
 * fixed default instead of throwing. ReadLicense packs the registrar's answer into a
 * LicenseRecord, which IsFreeLicensed and IsFullLicensed test. The trial and EULA checks signal
 * refusal by exception or by a false result.
 */
using ApeModules; using App.States; using Attributes; using Core; using Ape.Web; using Http; using App.Errors; using System; using System.IO; using System.Xml; using System.Text; using System.Data.OracleClient; using System.Xml.XPath; using System.Reflection; using System.Diagnostics; using System.Collections; using System.Security.Cryptography; using System.Security.Principal; using System.Runtime.InteropServices; using System.Text.RegularExpressions; using System.Security.AccessControl; using System.Security.Authentication.ExtendedProtection.Configuration; 

namespace App.States
{
    using Microsoft.Win32;

    public class LicenseManager
    {
        public static bool HasFreeVersion
        {
            get
            {
                try
                {
                    // GetValue returns the default 0 when the value is missing, and casting that
                    // int to string throws, so a missing value lands in the catch and reads as
                    // false. A missing key gives null, which also compares unequal.
                    return 0 == string.Compare((string)Registry.GetValue(RegistryKeyPath, FreeVersionValue, 0), "Yes", StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        public static bool FreeLicensingMode
        {
            get
            {
                try
                {
                    // Same pattern as HasFreeVersion: only the text "Free", in any case, gives
                    // true.
                    return 0 == string.Compare((string)Registry.GetValue(RegistryKeyPath, LicensingModeValue, 0), "Free", StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception)
                {
                }
                return false;
            }
            set
            {
                if (value)
                {
                    Registry.SetValue(RegistryKeyPath, LicensingModeValue, "Free");
                    // In a 64-bit process the value is also written under Wow6432Node, the view
                    // that 32-bit processes read, so both views agree.
                    if (IntPtr.Size == 8)
                    {
                        Registry.SetValue(Wow64RegistryKeyPath, LicensingModeValue, "Free");
                        return;
                    }
                }
                else
                {
                    Registry.SetValue(RegistryKeyPath, LicensingModeValue, "Full");
                    if (IntPtr.Size == 8)
                    {
                        Registry.SetValue(Wow64RegistryKeyPath, LicensingModeValue, "Full");
                    }
                }
            }
        }

        public static LicenseRecord ReadLicense(string product, string feature)
        {
            ComCategoryRegistrar registrar = new ComCategoryRegistrar();
            LicenseRecord record = new LicenseRecord();
            int status = 0;
            // The registrar fills Owner, Key, Major and Minor through ref fields. The status comes
            // back through a local int, which is then cast to ToggleState.
            record.IsValid = registrar.CheckLicense(product, feature, ref status, ref record.Owner, ref record.Key, ref record.Major, ref record.Minor);
            record.Product = product;
            record.Feature = feature;
            record.Status = (ToggleState)status;
            return record;
        }

        public static bool IsFreeLicensed(string product, string feature)
        {
            LicenseRecord record = ReadLicense(product, feature);
            // Each call runs a fresh registrar check. A record that is not valid never counts as
            // licensed.
            return record.IsValid && record.Status == ToggleState.Free;
        }

        public static bool IsFullLicensed(string product, string feature)
        {
            LicenseRecord record = ReadLicense(product, feature);
            return record.IsValid && record.Status == ToggleState.Full;
        }

        public static bool IsRunningFromGac
        {
            get
            {
                try
                {
                    // CodeBase is the assembly's location as a URI. Any path that contains
                    // GAC_MSIL, in any case, counts as the GAC, and any failure also reports true.
                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) + "\\";
                    return directory.IndexOf("GAC_MSIL", StringComparison.OrdinalIgnoreCase) != -1;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        public static bool CheckTrialPeriod(out int daysLeft)
        {
            try
            {
                ComCategoryRegistrar registrar = new ComCategoryRegistrar();
                // Only a not-expired answer returns. Expiry throws below, so callers never receive
                // false.
                if (!registrar.IsTrialExpired(out daysLeft))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception from creating or querying the registrar is replaced by this
                // permission message.
                throw new ConfigurationException("Insufficient permission for read/write trial data");
            }
            throw new ConfigurationException("Trial period has left");
        }

        public static bool TryCheckTrial(ref int daysLeft)
        {
            try
            {
                ComCategoryRegistrar registrar = new ComCategoryRegistrar();
                daysLeft = 0;
                // Both conditions are needed: a not-expired answer with zero days left still
                // returns false. Exceptions also give false instead of throwing.
                if (!registrar.QueryTrialExpired(ref daysLeft) && daysLeft > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public static void RequireEula()
        {
            // Starts as "Yes", so a missing value, whose default 0 fails the string cast, counts
            // as accepted. Only an explicit "No", in any case, throws.
            string accepted = "Yes";
            try
            {
                accepted = (string)Registry.GetValue(RegistryKeyPath, AcceptEulaValue, 0);
            }
            catch (Exception)
            {
            }
            if (string.Compare(accepted, "No", StringComparison.OrdinalIgnoreCase) == 0)
            {
                throw new LicenseException("");
            }
        }

        public static readonly string RegistryKeyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Talvotra\\Ape";
        public static readonly string Wow64RegistryKeyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Talvotra\\Ape";
        public static readonly string FreeVersionValue = "FreeVersion";
        public static readonly string LicensingModeValue = "LicensingMode";
        public static readonly string AcceptEulaValue = "AcceptEULA";
    }

}
