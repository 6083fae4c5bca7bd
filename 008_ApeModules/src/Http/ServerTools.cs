/*
 * Static helpers for the module's HTTP code: they test and take apart directive arguments
 * (patterns, quoted values, brackets, URL schemes), build and resolve file paths, read and append
 * text files, parse query strings, turn IP addresses into numbers and run an external command to
 * capture its output. The methods share no state except the read-only whitespace array, so they
 * can be called in any order.
 */
namespace Http
{
	using System;
	using System.Text.RegularExpressions;
	using System.Net;
  using System.Diagnostics;

  static partial class ServerTools
  {
    /// <summary>
    /// Space and tab, the two characters treated as whitespace.
    /// </summary>
    public	static readonly	char[]	WhitespaceChars					= { ' ', '\t' };

    /// <summary>
    /// True when the text contains a character that the shared RegexMetacharacter pattern matches.
    /// </summary>
    public static bool IsMatchingPattern(string text)
    {
      if((DirectivePatterns.RegexMetacharacter).IsMatch(text)) return true;

      return false;
    }
    public static bool IsUrlWithKnownScheme(string url)
    {
      // Strings of five characters or fewer are rejected, so even "news:" alone fails.
      if(url.Length == 0 || url[0] == '/' || url.Length <= 5) return false;

      string lowerCase	= url.ToLowerInvariant();

      // The lowercased copy picks a case by its first letter; each case then tests its prefixes
      // against the url as given.
      switch(lowerCase[0])
      {
        case 'a':
          if(url.StartsWith("ajp://")) return true;
        break;
        case 'b':
          if(url.StartsWith("balancer://")) return true;
        break;
        case 'f':
          if(url.StartsWith("ftp://")) return true;
        break;
        case 'g':
          if(url.StartsWith("gopher://")) return true;
        break;
        case 'h':
          if(url.StartsWith("http://")) return true;
          if(url.StartsWith("https://")) return true;
        break;
        case 'l':
          if(url.StartsWith("ldap://")) return true;
        break;
        case 'm':
          if(url.StartsWith("mailto:")) return true;
        break;
        case 'n':
          if(url.StartsWith("news:")) return true;
          if(url.StartsWith("nntp://")) return true;
        break;
      }

      return false;
    }
    /// <summary>
    /// Removes one leading '[' and one trailing ']' if present, each on its own: "[abc]" gives
    /// "abc", "[ab" gives "ab", "[]" gives "". A single character is returned unchanged.
    /// </summary>
    public static string StripBrackets(string text)
    {
      if(text.Length > 1)
      {
        int start = 0;
        int end	= text.Length;

        if('['	== text[0]) start++;
        if(']'	== text[end-1]) end--;

        return text.Substring(start, end - start);
      }

      return text;
    }
    /// <summary>
    /// Joins the values with ", ": {1, "a"} builds "1, a, " and the final two characters are cut to
    /// give "1, a"; an empty array gives "".
    /// </summary>
    public	static string JoinArguments(object[] args)
    {
      string result = string.Empty;

      foreach(object	i in	args) result += i + ", ";

      if(result.Length < 2) return result;

      return result.Substring(0, result.Length - 2);
    }

    public static string UnescapeQuotes(string text)
    {
      // The doubled backslash is replaced last so that its output is not read again as the start
      // of another escape.
      return text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\ ", " ").Replace("\\\\", @"\");
    }
    /// <summary>
    /// Adds each quoted or unquoted argument to values, with escapes removed. Returns true for null
    /// or empty text, and false only when the first match fails.
    /// </summary>
    public static bool ExtractQuotedValues(string text, System.Collections.Generic.IList<string> values)
    {
			if(string.IsNullOrEmpty(text)) return true;

			System.Text.RegularExpressions.Match match	= DirectivePatterns.QuotedArgument.Match(text);

			if(!match.Success) return false;

			int i	= 0;
			do
			{
				string	value = null;

				// The first group that captured gives the value, and i moves to its end.
				for(int n = 1;	n < match.Groups.Count;	n++)
				{
					Group	group	= match.Groups[n];

					if(group.Success)
					{
						value	= group.Value;
						i	= group.Index + group.Length;
						// Except for group 3, i skips one more character past the capture.
						if(3 == n) break;
						++i;
						break;
					}
				}

				if(value == null) break;

				value = UnescapeQuotes(value);

				values.Add(value);

				match	= match.NextMatch();
			}	while(match.Success);

			string	rest;

			// i can point past the end of text, and Substring then throws; that case ends with no
			// remainder added.
			try	{ rest	= text.Substring(i); }
			catch(ArgumentOutOfRangeException) {return true;}

			// Any text after the last match becomes one more value.
			if(!string.IsNullOrEmpty(rest))
			{
				rest = UnescapeQuotes(rest);

				values.Add(rest);
			}

			return true;
		}
		/// <summary>
		/// Strips one double quote from each end that has one: "\"a\"" gives "a", "a\"" gives "a".
		/// </summary>
		public static string TrimQuotes(string text)
    {
      bool startsWithQuote = text.StartsWith("\"");
      bool endsWithQuote = text.EndsWith("\"");
      return text.Substring( (startsWithQuote ? 1 : 0),
                          text.Length - (endsWithQuote ? (startsWithQuote ? 2 : 1) : (startsWithQuote ? 1 : 0)) );
    }
    public static string AppendBackslash(string	path)
    {
      if(!path.EndsWith(@"\"))	return path + @"\";

      return path;
    }
    public static string ToPlatformPath(string path)
    {
      // Swaps the platform's directory separator for '/'; where that separator is already '/', the
      // path is unchanged.
      return path.Replace(System.IO.Path.DirectorySeparatorChar, '/');
    }
    public static string ResolvePath(string	basePath, string	relativePath)
    {
      // Environment variables are expanded only in basePath. Path.Combine drops basePath when
      // relativePath is rooted, and GetFullPath then resolves "." and "..".
      return System.IO.Path.GetFullPath( System.IO.Path.Combine(System.Environment.ExpandEnvironmentVariables(basePath), relativePath) );
    }
    /// <summary>
    /// On failure the exception message goes into error and the result is false; content is left
    /// unchanged.
    /// </summary>
    public static bool ReadFileContent(string path, System.Text.StringBuilder content, ref string error)
    {
			try
			{
        using(System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
        {
          // The reader detects the encoding from a byte order mark.
          if(stream.CanRead) using(System.IO.StreamReader	reader	= new System.IO.StreamReader(stream, true)) content.Append(reader.ReadToEnd());
        }
      }
      catch(UnauthorizedAccessException e) {error	= e.Message; return false;}
			catch(System.IO.IOException e)				 			{	error = e.Message; return false;}

			return true;
		}
    /// <summary>
    /// FileMode.Append creates the file if it is missing. Access and IO errors return false.
    /// </summary>
    public static bool AppendToFile(string path, System.Text.StringBuilder content)
    {
			try
			{
        using(System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read))
        {
          if(stream.CanWrite) using(System.IO.StreamWriter	writer	= new	System.IO.StreamWriter(stream)) writer.Write(content.ToString());
        }
			}
			catch(UnauthorizedAccessException){ return false; }
			catch(System.IO.IOException) 			{	return false;	}

			return true;
		}
    public static System.Collections.Generic.List<string> SplitLines(System.Text.StringBuilder content)
    {
			// "\r\n" comes first so Windows line endings leave no stray '\r'. A trailing newline
			// yields a final empty string.
			return new	System.Collections.Generic.List<string>(content.ToString().Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None));
		}
    /// <summary>
    /// Keys are lowercased and values are not decoded: "?A=1&amp;b=&amp;c" gives a=1, b="" and
    /// c="". A segment starting with '=' becomes a whole key with an empty value.
    /// </summary>
    public static System.Collections.Specialized.NameValueCollection ParseQueryString(string query)
    {
      System.Collections.Specialized.NameValueCollection result = new System.Collections.Specialized.NameValueCollection();

      if(string.IsNullOrEmpty(query)) return result;
      if('?' == query[0]) query	= query.Substring(1);

      foreach(string i in query.Split('&'))
      {
				int e = i.IndexOf('=');
				if(e > 0)
				{
					if(i.Length > e + 1)
            result.Add(i.Substring(0, e).ToLowerInvariant(), i.Substring(e + 1));
					else
            result.Add(i.Substring(0, e).ToLowerInvariant(), string.Empty);
				}
				else
          result.Add(i.ToLowerInvariant(), string.Empty);
			}
			return result;
		}
    public static string ReplaceFirstOccurrence(string	text, string search, string	replacement)
    {
			if(string.IsNullOrEmpty(text))	return	string.Empty;
			if(string.IsNullOrEmpty(search))	return	text;
			// A null replacement is treated as empty, which removes the first match.
			if(string.IsNullOrEmpty(replacement))   replacement = string.Empty;

			int index	= text.IndexOf(search);
			if(index < 0)	return text;

			return text.Remove(index, search.Length).Insert(index, replacement);
		}
    /// <summary>
    /// Turns a flags enum string like "A, B" into "A B" and removes " TRACE". A lone "TRACE" has no
    /// leading space and stays.
    /// </summary>
    public static string DescribeLimit(Talvotra.Ape.ELimit	limit)
    {
      return limit.ToString().Replace(", ", " ").Replace(" TRACE", "");
    }
    [ Attributes.Verify, Attributes.Protect, Attributes.Trial ]
    public static void ListOverlapping<KeyType, ValueType>(System.Collections.Generic.Dictionary<KeyType, ValueType>	source, System.Collections.Generic.Dictionary<KeyType, ValueType>	dest)
    {
      // Every source entry is written into dest, and values for keys already present are
      // overwritten.
      foreach(System.Collections.Generic.KeyValuePair<KeyType, ValueType> p in source) dest[p.Key] = p.Value;
    }
    public static void CopyCollection(System.Collections.Specialized.NameValueCollection	source, System.Collections.Specialized.NameValueCollection	dest)
    {
		  // The indexer reads all values of a key joined by commas and replaces any value dest
		  // already has.
		  foreach(string k in source)
        dest[k] = source[k];
    }
    public static long IpToNumber(string ip)
    {
			IPAddress	address;

			if(!IPAddress.TryParse(ip, out address))	return	0;

			byte[]	bytes	= address.GetAddressBytes();
			long		result	= 0;

			for(int i = 0; i < bytes.Length; i++) result	= (result << 8) + bytes[i];

			return result;
		}
    public static string RunCommandOutput(string command)
    {
			try
			{
				char[]	separators	= { ' ' };
				// The command splits at its first space: the part before it is the program and the
				// rest the arguments.
				string[]	parts	= command.Split(separators, 2);

				Process	process			= new	Process();
				process.StartInfo.UseShellExecute		        = false;
				process.StartInfo.RedirectStandardOutput    = true;
				process.StartInfo.FileName		            = parts[0];
				process.StartInfo.Arguments		            = (parts.Length > 1) ? parts[1] : string.Empty;
				process.Start();
				// Standard output is read to the end before WaitForExit, so the process does not
				// block on a full output pipe.
				string result					= process.StandardOutput.ReadToEnd();
				process.WaitForExit();

				return result;
			}
			catch(Exception e)
			{
				// On any exception the message is returned in place of output, so callers can't
				// tell the two apart by the result alone.
				return e.Message;
			}
		}
  }
}
