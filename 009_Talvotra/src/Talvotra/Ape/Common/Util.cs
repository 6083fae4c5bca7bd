/*
 * Stateless helpers shared by the module: scheme and e-mail checks, URL building from the current
 * request, string trimming, joining and unescaping, tokenizing of config lines, query-string and
 * time-interval parsing, and small conversions. The request-aware helpers reach the ASP.NET
 * HttpRequest through getRequest, so they need a live IRequestContext.
 * GetRequestProcessingDuration also reads HttpContext.Current. The only shared state is the
 * readonly regex in Regexp and the SpaceSplitterChars array.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;

using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Web;

using System.Xml.XPath;
using System.Xml.Serialization;


using Microsoft.Win32;

using IRequestContext = Core.IRequestContext;

namespace Talvotra.Ape.Common
{
    /// <summary>
    /// Some helper methods.
    /// </summary>
    static class Util
    {
        /// <summary>
        /// The shared patterns Util reads.
        /// </summary>
        static class Regexp
        {
            public static readonly System.Text.RegularExpressions.Regex reEmail = new System.Text.RegularExpressions.Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        #region Network methods
        /// <summary>
        /// Returns the regex result directly; a null email makes IsMatch throw
        /// ArgumentNullException.
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            if(Regexp.reEmail.IsMatch(email))
                return true;
            return false;
        }
        /// <summary>
        /// Checks to see if the given uri is a FQ uri or a relative uri.
        /// </summary>
        /// <param name="uri"> A uri to examine. </param>
        /// <returns> True if the uri is a absolute rooted uri, false if it is a relative uri. </returns>
        /// <remarks> It's kind of a hack of a method, but I assume it is about as efficent as you can get. </remarks>
        public static bool IsAbsoluteUri(string uri)
        {
            // Anything of five characters or fewer, or starting with '/', counts as relative, so
            // even 'news:' alone returns false; uri must not be null.
            if (uri.Length == 0 || uri[0] == '/' || uri.Length <= 5)
                return false;

            string luri = uri.ToLowerInvariant();
            // Only the first letter is lowered to pick a case. Each branch then tests its scheme
            // prefixes with StartsWith on the uri argument, and any other first letter falls
            // through to false.
            switch (luri[0])
            {
                case 'a':
                    if (uri.StartsWith("ajp://")) return true;
                    break;
                case 'b':
                    if (uri.StartsWith("balancer://")) return true;
                    break;
                case 'f':
                    if (uri.StartsWith("ftp://")) return true;
                    break;
                case 'g':
                    if (uri.StartsWith("gopher://")) return true;
                    break;
                case 'h':
                   if (uri.StartsWith("http://"))  return true;
                   if (uri.StartsWith("https://")) return true;
                    break;
                case 'l':
                   if (uri.StartsWith("ldap://"))  return true;
                    break;
                case 'm':
                   if (uri.StartsWith("mailto:"))  return true;
                    break;
                case 'n':
                   if (uri.StartsWith("news:"))    return true;
                   if (uri.StartsWith("nntp://"))  return true;
                    break;
            }

            return false;
        }
        public static string FullyQualifyUri(IRequestContext requestContext, string uri)
        {
            string dest = uri;
            // A uri already beginning with 'http' in any case is returned unchanged; any other uri
            // gets a scheme and host prepended.
            if (!uri.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
            {
                // Make it fully qualified + add protocol marker
                string host = requestContext.GetServerVariable("HTTP_HOST");
                bool secure = Util.getRequest(requestContext).IsSecureConnection;

                dest = String.Format("http{0}://{1}{2}", (secure ? "s" : ""), host, uri);
            }
            return dest;
        }

        public static string FullRequestedUrl(IRequestContext request_context)
        {
            string host = request_context.GetServerVariable("HTTP_HOST");
            bool secure = Util.getRequest(request_context).IsSecureConnection;
            string uri = Util.getRequest(request_context).RawUrl;

            return String.Format("http{0}://{1}{2}", (secure ? "s" : ""), host, uri);
        }
        #endregion

        public static String RemoveBrackets(String options)
        {
            // Strips at most one leading '[' and one trailing ']', independently of each other:
            // '[a b]' gives 'a b', '[x' gives 'x', and '[]' gives ''. Strings shorter than two
            // characters come back unchanged.
            if (options.Length > 1)
            {
                int offset = 0;
                int length = options.Length;
                if ('[' == options[0])
                    offset++;
                if (']' == options[length - 1])
                    length--;

                return options.Substring(offset, length - offset);
            }

            return options;
        }

        public static string SerializeArray(object[] array)
        {
            // Each element is followed by ', ' and the final separator is cut off: {1, "a"} gives
            // '1, a', an empty array gives '', and null elements print as nothing.
            string str = string.Empty;
            foreach (object s in array)
                str = str + s + ", ";
            return str.Length == 0 ? str : str.Substring(0, str.Length - 2);
        }   
        
        public static string Join(string separator, IEnumerable<string> values)
        {
            string result = string.Empty;
            // Null and empty values are dropped, so Join(", ", {"a", "", null, "b"}) gives 'a, b'.
            foreach (var v in values)
            {
                if (!String.IsNullOrEmpty(v))
                    result += v + separator;
            }

            // Reached only when nothing was kept and result is '', because any kept value plus the
            // separator is longer than the separator alone.
            if (result.Length <= separator.Length)
                return result;
            return result.Substring(0, result.Length - separator.Length);
        }  

        public static string EscapeScreening(string inputString)
        {
            // Undoes backslash escapes in this order: \' to ', \" to ", backslash-space to space,
            // and then a doubled backslash to one. Later replacements see the output of earlier
            // ones, so the order affects the result.
            return inputString.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\ ",
                " ").Replace("\\\\", "\\");
        }

        #region apache conf file processing helpers

        /// <summary>
        /// Space and tab, the word separators of config lines.
        /// </summary>
        public static readonly char[] SpaceSplitterChars = new char[2] {' ', '\t'};

        /// <summary>
        /// Tokenizes a config line into words appended to the caller's list. Unquoted words end at
        /// spaces or tabs, a word can be wrapped in ' or " to keep its spaces, and a backslash
        /// escapes the next character. It returns false as soon as the syntax breaks, keeping the
        /// words already added; e.g. 'a "b c" d' yields a, b c and d, and returns true.
        /// </summary>
        [Obsolete]
        public static bool SplitWords(string s, List<string> words)
        {
            StringBuilder sb = new StringBuilder();
            bool success = true;
            string spaceChars = " \t";
            // '\0' means not inside quotes; while inside a quoted word, del holds the opening
            // quote character.
            char quote = '\0';
            char del = quote;
            bool escapeNext = false;
            bool escapeNextTime = false;

            foreach (char c in s)
            {
                // After a closing quote the next character must be a space or tab: '"ab"c' fails
                // here with 'ab' already added.
                if (escapeNextTime)
                {
                    if (spaceChars.IndexOf(c) == -1)
                    {
                        success = false;
                        break;
                    }
                    else
                        escapeNextTime = false;
                }
                // A closing quote ends the word even if it is empty, so '""' adds an empty word. A
                // quote preceded by a backslash is kept as a literal character.
                if (c == del)
                {
                    if (escapeNext)
                    {
                        sb.Append(c);
                        escapeNext = false;
                    }
                    else
                    {
                        words.Add(sb.ToString());
                        sb.Length = 0;
                        del = quote;
                        escapeNextTime = true;
                    }
                }
                else if ((c == '\'' || c == '"') && (del == '\0'))
                {
                    // Saw a quote
                    if (sb.Length > 0)
                    {
                        // A quote in the middle of an unquoted word, as in 'ab"c', is a syntax
                        // error.
                        success = false;
                        break;
                    }
                    else
                        del = c;
                }
                else if (c == '\\')
                {
                    // Two backslashes in a row are both kept in the word.
                    if (escapeNext)
                    {
                        // Odd case: '\\'
                        sb.Append('\\');
                        sb.Append(c);
                        escapeNext = false;
                    }
                    else
                        escapeNext = true;
                }
                else if (spaceChars.IndexOf(c) >= 0)
                {
                    // Inside quotes, whitespace is part of the word. Outside quotes, an escaped
                    // space joins words ('a\ b' gives 'a b'), and an unescaped run of spaces ends
                    // the current word.
                    if (del != '\0')
                        sb.Append(c);
                    else if (escapeNext)
                    {
                        sb.Append(c);
                        escapeNext = false;
                    }
                    else
                    {
                        if (sb.Length > 0)
                        {
                            words.Add(sb.ToString());
                            sb.Length = 0;
                        }
                        continue;
                    }
                }
                else
                {
                    // A backslash before an ordinary character is kept along with that character,
                    // so the text stays as written.
                    if (escapeNext)
                    {
                        sb.Append('\\');
                        escapeNext = false;
                    }
                    sb.Append(c);
                }
            }
            // Flushes the last unquoted word; an unterminated quoted word also lands here with its
            // text so far.
            if (sb.Length > 0)
                words.Add(sb.ToString());

            return success;
        }

        public static string RemoveOptionalQuotes(string pattern)
		{
            // Removes one leading and one trailing double quote where present: '"a b"' gives 'a
            // b', and 'ab"' gives 'ab'.
            bool hasQuotesStart = pattern.StartsWith("\"");
            bool hasQuotesEnd = pattern.EndsWith("\"");

            return pattern.Substring(
                hasQuotesStart ? 1 : 0, 
                pattern.Length - (hasQuotesEnd ? hasQuotesStart ? 2 : 1 : 0));
        }

        /// <summary>
        /// Adds the prefix only when it is absent, so 'x' with '/' gives '/x' and '/x' stays as it
        /// is.
        /// </summary>
        public static string ensurePrefix(string str, string prefix)
        {
            if (!str.StartsWith(prefix))
                return prefix + str;
            return str;
        }

        public static string ensureSuffix(string str, string suffix)
        {
            if (!str.EndsWith(suffix))
                return str + suffix;
            return str;
        }

        /// <summary>
        /// Always appends a backslash, whatever Path.DirectorySeparatorChar is: 'c:\dir' becomes
        /// 'c:\dir\'.
        /// </summary>
        public static string FixTrailingSlash(string pattern)
        {
            if (!pattern.EndsWith("\\"))
                return pattern + "\\";
            return pattern;
        }

        public static string SetStraightSlash(string input)
        {
            // On Windows this turns 'a\b' into 'a/b'; where the separator is already '/', the
            // string comes back unchanged.
            return input.Replace(Path.DirectorySeparatorChar, '/');
        }

        #endregion

        /// <summary>
        /// Write StringBuilder sb data to file specified by FullFileName parameter.
        /// </summary>
        /// <param name="sb">String Builder objects</param>
        /// <param name="FullFileName">Full path to the file</param>
        public static bool FileAppendText(string FullFileName, StringBuilder sb)
        {
            try
            {
                // FileMode.Append creates a missing file and writes at its end; FileShare.Read
                // lets others read the file, but not write to it, while it is open.
                using (FileStream fs = new FileStream(FullFileName, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    if (fs.CanWrite)
                    {
                        using (StreamWriter writer = new StreamWriter(fs))
                        {
                            writer.Write(sb.ToString());
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access and I/O failures become false; other exceptions, such as
                // ArgumentException for an invalid path, reach the caller.
                return false;
            }
            catch (IOException)
            {
                return false;
            }

            return true;
        }

        public static List<string> SplitLines(StringBuilder sb)
        {
            // '\r\n' is listed first so a CRLF pair splits once, not twice. 'a\r\nb\n' gives a, b
            // and a trailing empty string, and a lone '\r' is not a line break.
            return new List<string>(sb.ToString().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
        }

        #region QueryString parsing helpers

        public static NameValueCollection ParseQueryString(string query)
        {
            NameValueCollection coll = new NameValueCollection();

            // A null or empty query gives an empty collection; a leading '?' is dropped below.
            if (String.IsNullOrEmpty(query))
                return coll;

            if ('?' == query[0])
                query = query.Substring(1);

            int i;
            // Keys are lowered with the invariant culture and values are kept raw, without URL
            // decoding. '?A=1&b&c=' gives a=1, b='' and c=''. A segment starting with '=' becomes
            // a key as a whole, and repeated keys accumulate values through
            // NameValueCollection.Add.
            foreach (string param in query.Split('&'))
            {
                i = param.IndexOf('=');
                if (i > 0)
                    if (param.Length > (i + 1))
                        coll.Add(param.Substring(0, i).ToLowerInvariant(), param.Substring(i + 1));
                    else
                        coll.Add(param.Substring(0, i).ToLowerInvariant(), string.Empty);
                else
                    coll.Add(param.ToLowerInvariant(), string.Empty);
            }
            return coll;
        }

        /// <summary>
        /// Replaces only the first match: ('a-b-a', 'a', 'x') gives 'x-b-a'. A null or empty
        /// original returns '' rather than null, and a null newValue deletes the match.
        /// </summary>
        public static string ReplaceFirstOccurrance(string original, string oldValue, string newValue)
        {
            // Handle bad values (return empty string.
            if (original == null || original.Length == 0)
            {
                return String.Empty;
            }
            // Don't bother searching for empty string, return original string
            if ((oldValue == null) || (oldValue.Length <= 0))
            {
                return original;
            }
            // Handle empty new values
            if ((newValue == null) || (newValue.Length <= 0))
            {
                newValue = String.Empty;
            }

            // Can't be found
            int foundAt = original.IndexOf(oldValue);
            if (foundAt < 0)
            {
                return original;
            }

            return (original.Remove(foundAt, oldValue.Length).Insert(foundAt, newValue));
        }

        #endregion

        #region Converting helpers

        /// <summary>
        /// Turns the enum's comma-separated ToString into space-separated words and drops TRACE
        /// when it follows another word; a value that renders as just 'TRACE' comes back unchanged.
        /// </summary>
        public static string ELimitToString(ELimit limit)
		{
			return limit.ToString().Replace(", ", " ").Replace(" TRACE", ""); 
		}

		public static string HumanizeBytes(long bytes)
        {
            // Values under 1100 stay as plain byte counts. Values up to 1048576 show as K with one
            // decimal and larger ones as M, using the current culture's decimal separator: 1500
            // gives '1.5K' and 3145728 gives '3.0M'.
            if (bytes < 1100)
                return bytes.ToString();
            if (bytes <= 1024 * 1024)
                return String.Format("{0:F1}K", bytes / 1024.0);
            else
                return String.Format("{0:F1}M", bytes / 1024.0 / 1024.0);
        }

        #endregion

        #region Collection helpers

        // .NET2.0 "anonimizer" bug workaround
        [NineRays.Obfuscator.NotObfuscate, NineRays.Obfuscator.DontAnonymize, NineRays.Obfuscator.DontStub]
        public static void ListOverlapping<KeyType, ValueType> (
            Dictionary<KeyType, ValueType> source,
            Dictionary<KeyType, ValueType> dest
            )
        {
            // Copies every source entry into dest, overwriting values for shared keys and leaving
            // dest's other keys in place.
            foreach (var q in source)
                dest[q.Key] = q.Value;
        }

        public static void ListOverlapping(
            NameValueCollection source,
            NameValueCollection dest
            )
        {
            // The indexer get joins a multi-valued key's values with commas and the set replaces
            // dest's values, so each copied key ends up with one comma-joined value.
            foreach (var k in source.AllKeys)
                dest[k] = source[k];
        }

        #endregion

        #region Log helpers

		public static long GetUnixTimestamp(DateTime date)
		{
			// Subtracting raw ticks ignores DateTime.Kind. Multiplying milliseconds by 1000 makes
			// the result a floored count of microseconds since the Unix epoch.
			DateTime unixBase = new DateTime(1970, 1, 1);
			return Convert.ToInt64(Math.Floor((date - unixBase).TotalMilliseconds * 1000));
		}

        public static TimeSpan ParseTimeInterval(string timeString)
        {
            int interval = 0;
            bool isNumber = false;
            TimeSpan span = TimeSpan.Zero;

            // Tokens alternate number, then unit, and a number with no unit at the end counts as
            // seconds. '1 hour 30' gives 1h 0m 30s, and '2 days 5 minutes' adds both parts. A
            // non-number where a number is expected throws ParseException, and an empty string
            // gives TimeSpan.Zero.
            foreach (string s in timeString.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!isNumber)
                {
                    if (int.TryParse(s, out interval))
                        isNumber = true;
                    else
                        throw new App.Errors.ParseException("Bad interval string: " + timeString);
                    continue;
                }

                span += GetTimeSpan(interval, s);
                isNumber = false;
            }
            if (isNumber)
            {
                span += GetTimeSpan(interval, "seconds");
                isNumber = false;
            }
            return span;
        }

        public static TimeSpan GetTimeSpan(int number, string unit)
        {
            // Singular and plural forms are both accepted after ToLower; any other unit throws
            // ParseException.
            switch (unit.ToLower())
            {
                case "second":
                case "seconds": return TimeSpan.FromSeconds(number);
                case "minute":
                case "minutes": return TimeSpan.FromMinutes(number);
                case "hour":
                case "hours": return TimeSpan.FromHours(number);
                case "day":
                case "days": return TimeSpan.FromDays(number);
                default: throw new App.Errors.ParseException("Unknown time unit: " + unit);
            }
        }

        /// <summary>
        /// Returns the time from the begininning of the request processing by the web server
        /// to the moment then the method is applied.
        /// The result is returned in microseconds.
        /// </summary>
        /// <param name="requestContext">UserRequestControl.Page.Context</param>
        public static long GetRequestProcessingDuration(IRequestContext requestContext)
        {
            // For some reason unknown to me, Context.Timestamp is always less then DateTime.Now by about 2/3 secs.
            double microseconds = HttpContext.Current.Timestamp.Subtract(System.DateTime.Now).TotalMilliseconds * 1000;
            // Timestamp is earlier than Now, so the difference is negative; Math.Abs turns it into
            // a positive microsecond count.
            return Math.Abs(Convert.ToInt64(microseconds));
        }

        public static string GetFirstRequestLine(IRequestContext requestContext)
        {
            HttpRequest request = Util.getRequest(requestContext);
            // Produces an HTTP request line such as 'GET /p?x=1 HTTP/1.1'.
            return string.Format("{0} {1} {2}", request.HttpMethod, request.RawUrl, request.ServerVariables["SERVER_PROTOCOL"]);
        }

        #endregion

        #region datatypes helpers

        /// <summary>
        /// Converts an IP address as string into its 4 byte long equivalent.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>If an IP address is bad or the input was
        /// not a valid IP, returns 0</returns>
        public static long IPAddressToLong(string input)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(input, out ip))
                return 0;

            byte[] bytes = ip.GetAddressBytes();
            long address = 0;
            for (int i = bytes.Length - 1; i > -1 ; i--)
                address += (long)bytes[i] << 8 * (i);
            
            return address;
        }

        #endregion

        /// <summary>
        /// Executes the specified command
        /// </summary>
        /// <param name="cmd">Command line (full path + parameters)</param>
        /// <returns>Command output or an exception message</returns>
        public static string ExecuteCommand(string cmd)
        {
            try
            {
                char[] whitespaceChars = new char[1] { ' ' };
                // Splits once, at the first space: the part before it is the executable and the
                // rest is passed as the argument string.
                string[] fileName_args = cmd.Split(whitespaceChars, 2);

                Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                // Only stdout is redirected, and UseShellExecute has to be false for redirection
                // to work.
                process.StartInfo.RedirectStandardOutput = true;

                process.StartInfo.FileName = fileName_args[0];
                process.StartInfo.Arguments = fileName_args.Length > 1 ? fileName_args[1] : string.Empty;

                process.Start();
                // Reading stdout to the end before WaitForExit keeps the child from blocking on a
                // full pipe buffer while this call waits.
                String result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing executable, is returned as the exception message
                // in place of output.
                return e.Message;
            }
        }

        /// <summary>
        /// Check for if IIS 6.
        /// </summary>
        /// <param name="requestContext">>The request context</param>
        /// <param name="moduleName">The module name</param>
        /// <returns>True if running under IIS 6, otherwise false</returns>
        public static bool IIS6Check(IRequestContext requestContext, string moduleName)
        {
            // IISVersion is null outside IIS. Under major version 6 an error is logged under
            // moduleName and true is returned, so the caller can skip the feature.
            if (HttpRuntime.IISVersion != null && HttpRuntime.IISVersion.Major == 6)
            {
                requestContext.Log(ELogLevel.error, moduleName, "Functionality is not available under IIS6");
                return true;
            }
            return false;

        }

        /// <summary>
        /// Normalizes a file path by stripping the final slash and converting all letters 
        /// to the lower case. 
        /// </summary>
        /// <param name="path"></param>
        /// <returns>A normalized path.</returns>
        public static string NormalizePath(string path)
        {
            // new Uri needs an absolute path or a file URI and throws UriFormatException for a
            // relative one; 'C:\Sites\App\' becomes 'c:\sites\app'.
            return System.IO.Path.GetFullPath(new Uri(path).LocalPath)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                .ToLowerInvariant();
        }

        #region Get real asp.net-related objects from request_context

        /// <summary>
        /// The web module makes no subrequests, so every request is at level 0.
        /// </summary>
        public static int SubrequestLevel(IRequestContext request_context) {
            return 0;
        }

        public static HttpRequest getRequest(IRequestContext request_context) {
            // These are thin accessors; the request-based helpers above go through getRequest.
            return request_context.Request;
        }
        public static HttpResponse getResponse(IRequestContext request_context) {
            return request_context.Response;
        }

        #endregion
    }
}
