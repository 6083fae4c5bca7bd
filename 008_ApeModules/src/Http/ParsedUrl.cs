/*
 * Splits a URL with the UrlParts pattern and stores a normalized form: scheme, host and path are
 * lowercased, a default port is dropped for http or https, and query names are lowercased and
 * rejoined with single ampersands. The Build methods reassemble scheme, host, port, path and
 * optionally the query from those stored parts. User name, password and fragment are kept but
 * never written back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;

namespace Http {
  /// <summary>
  /// Represents a URL, parsed into its components.
  /// The query string is sorted by names and ampersands normalized.
  /// </summary>
  internal class ParsedUrl {
    public static ParsedUrl Parse(string url) {
      // Returns null when the text does not match, and groups 1 to 8 map in order to the
      // constructor's parts.
      if (DirectivePatterns.UrlParts.IsMatch(url)) {
        GroupCollection groups = DirectivePatterns.UrlParts.Match(url).Groups;
        return new ParsedUrl(groups[1].Value, groups[2].Value, groups[3].Value, groups[4].Value, groups[5].Value, groups[6].Value, groups[7].Value, groups[8].Value);
      }

      return null;
    }

    public string Scheme {
      get { return scheme; }
    }

    public string UserName {
      get { return userName; }
    }

    public string Password {
      get { return password; }
    }

    public string Host {
      get { return host; }
    }

    public string Port {
      get { return port; }
    }

    public string Path {
      get { return path; }
    }

    public string Query {
      get { return query; }
    }

    public string Fragment {
      get { return fragment; }
    }

    private ParsedUrl(string schemePart, string userPart, string passwordPart, string hostPart, string portPart, string pathPart, string queryPart, string fragmentPart) {
      scheme = schemePart.ToLowerInvariant();
      userName = userPart;
      password = passwordPart;
      host = hostPart.ToLowerInvariant();
      port = portPart;
      path = pathPart.ToLowerInvariant();
      query = queryPart;
      fragment = fragmentPart;
      if (port.Equals("80") && scheme.Equals("http")) {
        port = null;
      } else if (port.Equals("443") && scheme.Equals("https")) {
        port = null;
      }

      // queryParams is filled only for a non-empty query, and AppendQuery reads it only in that
      // case.
      if (query.Length > 0) {
        queryParams = ServerTools.ParseQueryString(query);
        Array.Sort(queryParams.AllKeys);
        StringBuilder normalized = new StringBuilder(query.Length);
        foreach (string name in queryParams.AllKeys) {
          normalized.Append(name.ToLowerInvariant()).Append('=').Append(queryParams[name]).Append('&');
        }

        // Drops the ampersand added after the last pair.
        normalized.Remove(normalized.Length - 1, 1);
        query = normalized.ToString();
      }
    }

    public string ToFullString() {
      return BuildString(true);
    }

    public string BuildString(bool withQuery) {
      StringBuilder builder = BuildBase();
      if (withQuery) {
        AppendQuery(builder, (ICollection<string>)null);
      }

      return builder.ToString();
    }

    public string BuildStringExcluding(ICollection<string> excluded) {
      StringBuilder builder = BuildBase();
      AppendQuery(builder, excluded);
      return builder.ToString();
    }

    private StringBuilder BuildBase() {
      StringBuilder builder = new StringBuilder();
      // Scheme and host are written only together, and a port is still appended when they are
      // missing.
      if (!string.IsNullOrEmpty(scheme) && !string.IsNullOrEmpty(host)) {
        builder.Append(scheme);
        builder.Append("://");
        builder.Append(host);
      }

      if (!string.IsNullOrEmpty(port)) {
        builder.Append(":").Append(port);
      }

      if (!string.IsNullOrEmpty(path)) {
        builder.Append(path);
      } else {
        builder.Append('/');
      }

      return builder;
    }

    private void AppendQuery(StringBuilder builder, ICollection<string> excluded) {
      if (!string.IsNullOrEmpty(query)) {
        builder.Append('?');
        // With exclusions the query is rebuilt from queryParams instead of the normalized query
        // string. If every name is excluded, the Remove below takes off the '?' itself.
        if (excluded != null && excluded.Count > 0) {
          foreach (string name in queryParams) {
            if (!excluded.Contains(name)) {
              builder.Append(name).Append('=').Append(queryParams[name]).Append('&');
            }
          }

          builder.Remove(builder.Length - 1, 1);
        } else {
          builder.Append(query);
        }
      }
    }

    private readonly string scheme;
    private readonly string userName;
    private readonly string password;
    private readonly string host;
    private readonly string port;
    private readonly string path;
    private readonly string query;
    private readonly string fragment;
    private readonly NameValueCollection queryParams;
  }
}
