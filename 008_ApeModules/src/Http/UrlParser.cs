/*
 * Splits a link into protocol, credentials, host, path, query parameters and anchor using the
 * named groups of DirectivePatterns.LinkParts. Links that OtherScheme matches, or that LinkParts
 * does not match, are rejected. Query rebuilds the query string from the parameter collection and
 * caches it; assigning QueryParameters clears that cache and SetQueryCache overrides it. Static
 * helpers parse query strings, pick the first matched group of a Match and resolve relative paths.
 */
namespace Http
{
  using System;
  using System.Collections.Specialized;
  using System.Text;
  using System.Text.RegularExpressions;

  internal partial class UrlParser
  {
    private readonly string link;

    /// <summary>
    /// Host, user and password stay null when their groups are absent, while path, anchor and
    /// protocol default to empty strings.
    /// </summary>
    private string host;

    private string user;

    private string password;

    /// <summary>
    /// Null means Query must rebuild the string on its next read.
    /// </summary>
    private string queryCache;

    private string path = "";

    private string anchor = "";

    private string protocol = "";

    private NameValueCollection queryParameters = new NameValueCollection();

    private bool enabled = true;

    public UrlParser(string link, bool enabled)
    {
      this.enabled = enabled;
      // Links matched by OtherScheme are rejected before any part is parsed.
      if (DirectivePatterns.OtherScheme.IsMatch(link))
      {
        throw new ApeModules.ReplaceException("Non http protocol: " + link);
      }
      this.link = link;
      Match match = DirectivePatterns.LinkParts.Match(this.link);
      if (match.Success)
      {
        if (match.Groups["protocol"].Success)
        {
          this.protocol = match.Groups["protocol"].Value;
        }
        if (match.Groups["user"].Success)
        {
          this.user = match.Groups["user"].Value;
        }
        if (match.Groups["password"].Success)
        {
          this.password = match.Groups["password"].Value;
        }
        if (match.Groups["host"].Success)
        {
          this.host = match.Groups["host"].Value;
        }
        if (match.Groups["path"].Success)
        {
          this.path = match.Groups["path"].Value;
        }
        if (match.Groups["querystring"].Success)
        {
          // Drops the leading '?' and turns HTML-escaped "&amp;" back into '&' before splitting.
          this.QueryParameters = UrlParser.ParseQueryString(match.Groups["querystring"].Value.Substring(1).Replace("&amp;", "&"));
        }
        if (match.Groups["ancor"].Success)
        {
          // As with the query, the group's first character is dropped.
          this.anchor = match.Groups["ancor"].Value.Substring(1);
          return;
        }
      }
      else
      {
        throw new ApeModules.ReplaceException("incorrect link format: " + this.link);
      }
    }

    public bool HasHost
    {
      get
      {
        return !string.IsNullOrEmpty(this.host);
      }
    }

    public string Host
    {
      get
      {
        return this.host;
      }
    }

    public string Query
    {
      get
      {
        // With no parameters Query is always empty, even after SetQueryCache.
        if (this.queryParameters == null || this.queryParameters.Count == 0)
        {
          this.queryCache = "";
          return this.queryCache;
        }
        if (this.queryCache != null)
        {
          return this.queryCache;
        }
        StringBuilder stringBuilder = new StringBuilder();
        string text;
        foreach (string key in this.queryParameters.AllKeys)
        {
          // A key whose value is null, or which has no values at all, is written without '='.
          foreach (string value in this.queryParameters.GetValues(key) ?? new string[] { null })
          {
            if (stringBuilder.Length > 0)
            {
              stringBuilder.Append('&');
            }
            stringBuilder.Append(key);
            text = value;
            if (text != null)
            {
              stringBuilder.Append('=');
              stringBuilder.Append(text);
            }
          }
        }
        // Example: a=1 plus b with an empty value builds "a=1&b=", which is trimmed to "a=1&b";
        // only a final '=' is removed.
        if ('=' == stringBuilder[stringBuilder.Length - 1])
        {
          stringBuilder.Length = stringBuilder.Length - 1;
        }
        this.queryCache = stringBuilder.ToString();
        return this.queryCache;
      }
    }

    /// <summary>
    /// Example: "?a=1&amp;b=&amp;c&amp;&amp;=x" gives a="1", b="", c=null and a key "=x" with a
    /// null value, and the empty segment is skipped. Values are not URL-decoded, and repeated keys
    /// collect several values.
    /// </summary>
    public static NameValueCollection ParseQueryString(string query)
    {
      NameValueCollection nameValueCollection = new NameValueCollection();
      if (string.IsNullOrEmpty(query))
      {
        return nameValueCollection;
      }
      if ('?' == query[0])
      {
        query = query.Substring(1);
      }
      string source = query;
      char[] separators = new char[1];
      separators[0] = '&';
      string[] array = source.Split(separators);
      int num;
      foreach (string text in array)
      {
        num = text.IndexOf('=');
        if (num > 0)
        {
          if (text.Length > num + 1)
          {
            nameValueCollection.Add(text.Substring(0, num), text.Substring(num + 1));
          }
          else
          {
            nameValueCollection.Add(text.Substring(0, num), string.Empty);
          }
        }
        else
        {
          if (!string.IsNullOrEmpty(text))
          {
            nameValueCollection.Add(text, null);
          }
        }
      }
      return nameValueCollection;
    }

    public string Protocol
    {
      get
      {
        return this.protocol;
      }
    }

    public string Path
    {
      get
      {
        return this.path;
      }
      set
      {
        this.path = value;
      }
    }

    public string Anchor
    {
      get
      {
        return this.anchor;
      }
    }

    public string Tag { get; set; }

    public NameValueCollection QueryParameters
    {
      get
      {
        return this.queryParameters;
      }
      set
      {
        this.queryParameters = value;
        this.queryCache = null;
      }
    }

    public bool IsLocked { get; }

    public bool IsJavaScript
    {
      get
      {
        // Matched case-insensitively, so "javascript:" also counts.
        return this.path.StartsWith("JavaScript:", StringComparison.OrdinalIgnoreCase);
      }
    }

    public bool IsEnabled
    {
      get
      {
        return this.enabled;
      }
      set
      {
        this.enabled = value;
      }
    }

    /// <summary>
    /// Takes effect only while parameters exist, since Query returns "" otherwise, and the next
    /// QueryParameters assignment discards it.
    /// </summary>
    public void SetQueryCache(string query)
    {
      this.queryCache = query;
    }

    public static string GetMatchedValue(Match match)
    {
      // Groups 1, 2 and 3 are tried in order and the first that took part in the match wins; when
      // none did, the result is "".
      string value = "";
      if (match.Groups[1].Success)
      {
        value = match.Groups[1].Value;
      }
      else
      {
        if (match.Groups[2].Success)
        {
          value = match.Groups[2].Value;
        }
        else if (match.Groups[3].Success)
        {
          value = match.Groups[3].Value;
        }
      }
      return value;
    }

    /// <summary>
    /// Appends relativePath to basePath, with each ".." removing one trailing segment and single
    /// "." segments dropped, e.g. "/a/b" + "../c" gives "/a/c".
    /// </summary>
    public static string ResolvePath(string basePath, string relativePath)
    {
      string text = basePath;
      // A trailing '/' is ensured so that ".." can cut back to the previous slash.
      if (!basePath.EndsWith("/"))
      {
        text = text + "/";
      }
      for (int i = 0; i < relativePath.Length; i++)
      {
        if ('.' == relativePath[i] && i + 1 < relativePath.Length && '.' == relativePath[i + 1])
        {
          // The search starts before the trailing slash, and Remove cuts from the slash before the
          // last segment to the end. The '/' that follows ".." in relativePath then restores the
          // separator.
          int index = text.Length < 2 ? -1 : text.LastIndexOf('/', text.Length - 2);
          if (-1 != index)
          {
            text = text.Remove(index);
            i++;
          }
          else
          {
            // Without an earlier '/' the dots are kept, so base "/" with "../x" gives "/../x".
            text = text + relativePath[i];
          }
        }
        else
        {
          // A '.' is dropped only when it forms a whole segment, between the start or a '/' and
          // the end or a '/'; every other character is appended.
          if ('.' != relativePath[i] || !(i == 0 || '/' == relativePath[i - 1]) || !(i + 1 == relativePath.Length || '/' == relativePath[i + 1]))
          {
            text = text + relativePath[i];
          }
        }
      }
      return text;
    }
  }
}
