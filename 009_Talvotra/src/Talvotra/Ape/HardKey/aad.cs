/*
 * Holds licence registration results and wraps the licensing checks and the registry settings
 * around them. RegistrationData carries name, code, licence type, trial days, site count and
 * validity, and can be rebuilt from a '#'-separated string. RegistrationHelper reads its key and
 * value names from the string table in a static constructor. It then reads and writes flags under
 * those keys and turns LicenseManager results into booleans or exceptions.
 */
using System.Runtime.CompilerServices;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App.Popup;
using Talvotra.Ape.Editor.IIS;
using Licensing.Core;
using LicenseManager = Licensing.Core.LicenseManager;
using Microsoft.Web.Administration;
using Microsoft.Web.Management.Server;
using Microsoft.Win32;

// ncrunch: no coverage start

namespace Talvotra.Ape.HardKey {
    using System;
    using System.Text;
    
    public class RegistrationData {

        public string Name;

        public string Code;

        public LicenseType LicenseType;

        public string LicenseName;

        public string LicenseInfo;

        public int TrialDaysLeft;

        public int NumOfSites;

        public bool Valid;

        public override string ToString() {
            return new StringBuilder()
                .AppendFormat((string)StringTable.ReadSegment292Len46(), this.Name, this.Code, (int)this.LicenseType, this.TrialDaysLeft, this.NumOfSites, this.Valid)
                .ToString();
        }
        
        /// <summary>
        /// Needs exactly six '#'-separated fields; any other count returns an object with default
        /// fields. For example "a#b#1#30#5#True" gives Name a, Code b, LicenseType 1, TrialDaysLeft
        /// 30, NumOfSites 5 and Valid true. A field that is not a number or a boolean makes
        /// int.Parse or bool.Parse throw.
        /// </summary>
        public static RegistrationData Parse(string s) {
            RegistrationData registrationData = new RegistrationData();
            string[] elems = s.Split('#');
            if (6 == elems.Length) {
                registrationData.Name = elems[0];
                registrationData.Code = elems[1];
                registrationData.LicenseType = (LicenseType)int.Parse(elems[2]);
                registrationData.TrialDaysLeft = int.Parse(elems[3]);
                registrationData.NumOfSites = int.Parse(elems[4]);
                registrationData.Valid = bool.Parse(elems[5]);
            }
            return registrationData;
        }
    }
    
    public class RegistrationHelper {

        public static readonly string KEY_TALVOTRA_APE;

        public static readonly string KEY_TALVOTRA_APE_X64;

        public static readonly string FREE_INSTALLATION;

        public static readonly string VALUE_PER_SITE_LICENSING;

        public static readonly string ACCEPT_EULA;

        /// <summary>
        /// Fills every key and value name before any static member runs, so the properties below
        /// can rely on them.
        /// </summary>
        static RegistrationHelper() {
            KEY_TALVOTRA_APE = (string)StringTable.ReadSegment19576Len78();
            KEY_TALVOTRA_APE_X64 = (string)StringTable.ReadSegment10282Len102();
            FREE_INSTALLATION = (string)StringTable.ReadSegment21992Len22();
            VALUE_PER_SITE_LICENSING = (string)StringTable.ReadSegment8910Len26();
            ACCEPT_EULA = (string)StringTable.ReadSegment8550Len20();
        }
        
        public static bool IsFreeInstallation {
            get {
                try {
                    // A missing value returns the int default, and the cast to string throws and
                    // yields false; a missing key returns null, which compares unequal and also
                    // gives false.
                    return 0 == String.Compare((string)Registry.GetValue(KEY_TALVOTRA_APE, FREE_INSTALLATION, 0), (string)StringTable.ReadSegment12678Len6(), StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception) {
                }
                return false;
            }
        }

        public static bool IsPerSiteLicensingMode {
            get {
                try {
                    return 0 == String.Compare((string)Registry.GetValue(KEY_TALVOTRA_APE, VALUE_PER_SITE_LICENSING, 0), (string)StringTable.ReadSegment128Len8(), StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception) {
                }
                return false;
            }
            // Writes the chosen string to the main key and, in a 64-bit process, to the x64 key
            // too; write errors are not caught here.
            set {
                if (value) {
                    Registry.SetValue(KEY_TALVOTRA_APE, VALUE_PER_SITE_LICENSING, StringTable.ReadSegment128Len8());
                    if (8 == IntPtr.Size) {
                        Registry.SetValue(KEY_TALVOTRA_APE_X64, VALUE_PER_SITE_LICENSING, StringTable.ReadSegment128Len8());
                    }
                }
                else {
                    Registry.SetValue(KEY_TALVOTRA_APE, VALUE_PER_SITE_LICENSING, StringTable.ReadSegment3766Len8());
                    if (8 == IntPtr.Size) {
                        Registry.SetValue(KEY_TALVOTRA_APE_X64, VALUE_PER_SITE_LICENSING, StringTable.ReadSegment3766Len8());
                    }
                }
            }
        }

        /// <summary>
        /// LicenseManager.uk fills the licence name, info, trial days and site count by reference,
        /// and its result becomes Valid; the numeric type it returns is cast to LicenseType.
        /// </summary>
        public static RegistrationData CreateRegistrationData(string name, string code) {
            LicenseManager reg = new LicenseManager();
            
            RegistrationData registrationData = new RegistrationData();
            int type = 0;
            registrationData.Valid = reg.uk(name, code, ref type, ref registrationData.LicenseName, ref registrationData.LicenseInfo, ref registrationData.TrialDaysLeft, ref registrationData.NumOfSites);
            registrationData.Name = name;
            registrationData.Code = code;
            registrationData.LicenseType = (LicenseType)type;
            return registrationData;
        }
        
        public static bool IsRegisteredForServer(string registrationName, string registrationCode) {
            RegistrationData rd = RegistrationHelper.CreateRegistrationData(registrationName, registrationCode);
            return rd.Valid && LicenseType.SERVER == rd.LicenseType;
        }
        
        public static bool IsRegisteredForSite(string registrationName, string registrationCode) {
            RegistrationData rd = RegistrationHelper.CreateRegistrationData(registrationName, registrationCode);
            return rd.Valid && LicenseType.SITE == rd.LicenseType;
        }

        /// <summary>
        /// Searches the assembly's CodeBase directory, plus a suffix, for a fixed marker; any
        /// exception while doing so counts as true.
        /// </summary>
        public static bool IsLoadedFromGAC {
            get {
                try {
                    string codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) + (string)StringTable.ReadSegment126Len2();
                    return -1 != codeBase.IndexOf((string)StringTable.ReadSegment12424Len16(), StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception) {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true only when uk reports false, with daysLeft set by it. When uk reports true,
        /// the exception thrown after the try block leaves the method, and an exception from the
        /// licence manager becomes a LicenseStateException with a different message, so this never
        /// returns false.
        /// </summary>
        public static bool CheckRealTrial(out int daysLeft) {
            try {
                LicenseManager reg = new LicenseManager();
                if (!reg.uk(out daysLeft)) {
                    return true;
                }
            }
            catch (Exception) {
                throw new LicenseStateException((string)StringTable.ReadSegment12216Len98());
            }
            throw new LicenseStateException((string)StringTable.ReadSegment10880Len42());
        }

        /// <summary>
        /// The count is reset to 0 before the call. The method returns true only when up reports
        /// false and leaves a positive count, and any exception gives false.
        /// </summary>
        public static bool CheckFakeTrial(ref int trialDaysLeft) {
            try {
                LicenseManager reg = new LicenseManager();
                trialDaysLeft = 0;
                if (!reg.up(ref trialDaysLeft)) {
                    if (0 < trialDaysLeft) {
                        return true;
                    }
                }
            }
            catch (Exception) {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Starts from a default string that is kept when the registry read throws, for example
        /// when the missing value's int default fails the cast to string. It throws
        /// LicenseCheckException when the stored value equals the fixed comparison string, ignoring
        /// case.
        /// </summary>
        public static void CheckEULA() {
            string accepted = (string)StringTable.ReadSegment12678Len6();
            try {
                accepted = (string)Registry.GetValue(KEY_TALVOTRA_APE, RegistrationHelper.ACCEPT_EULA, 0);
            }
            catch (Exception) {
            }
            if ((String.Compare(accepted, (string)StringTable.ReadSegment6434Len4(), StringComparison.OrdinalIgnoreCase) == 0)) {
                throw new LicenseCheckException(string.Empty);
            }
        }
    }
}

// ncrunch: no coverage end
