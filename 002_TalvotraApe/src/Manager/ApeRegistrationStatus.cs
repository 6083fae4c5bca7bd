/*
 * Carries the result of a registration check: module and handler flags and versions, the pipeline
 * mode, wildcard mapping, an error text and an optional inner status. It also derives an overall
 * registered answer and can extract a line number from the error text.
 */
using System.Text.RegularExpressions;

namespace Talvotra.Ape.Manager
{
    public class ApeRegistrationStatus
    {
        public bool ModuleRegistered { get; set; }
        public string ModuleVersion { get; set; }
        public bool HandlerRegistered { get; set; }
        public string HandlerVersion { get; set; }
        public bool IntegratedMode { get; set; }
        public bool IsWildCardAspNetMapped { get; set; }
        public string Error { get; set; }
        public ApeRegistrationStatus Inner { get; set; }
        public int ErrorLineNumber { get; set; }

        public static string GetVersionFromTypeString(string type)
        {
            string[] parts = type.Split(new char[] { ',' });
            if(parts.Length>2)
                return parts[2].Substring("Version=".Length + 1);
            else
                return "unknown";
        }

        public bool IsApeRegistered()
        {
            // Any error text makes the status count as not registered, whatever the flags say.
            if (!string.IsNullOrEmpty(Error))
                return false;
            if (IntegratedMode) 
                return ModuleRegistered;
            else
            {
                // In classic mode with an inner status, both the wildcard mapping here and the
                // inner module registration are required.
                if (Inner != null)
                    return IsWildCardAspNetMapped && Inner.ModuleRegistered;
            }
            return ModuleRegistered;
        }

        public bool TryFindLineNumber()
        {
            Regex reg = new Regex(@"Line number:\s(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (Error != null)
            {
                Match m=reg.Match(Error);
                if(m.Success)
                {
                    this.ErrorLineNumber = int.Parse(m.Groups[1].ToString());
                    return true;
                }
            }
            return false;
        }
    }
}
