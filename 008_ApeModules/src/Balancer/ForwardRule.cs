/*
 * One reverse mapping of a match text to its replacement, which ProxyConfig uses to rewrite
 * backend headers and cookie Domain and Path values, and to print the rule in Describe.
 */
using System;
using System.Web;

namespace Balancer
{
    class ForwardRule
    {
        string header;
        string value;

        public string ReplaceValue
        {
            set
            {
                this.value = value;
            }
        }

        public string MatchValue
        {
            set
            {
                header = value;
            }
        }

        public ForwardRule()
        {
        }

        public ForwardRule(string header, string value)
        {
            this.value = value;
            this.header = header;
        }

        public string FormatCookieHeader(string unmappedUrl)
        {
            // Directive names containing "Cookie" after their first character print the match
            // before the replacement; others print the replacement first.
            if (unmappedUrl.IndexOf("Cookie") > 0)
            {
                return string.Format("{0} {2} {1}", unmappedUrl, this.value, this.header);
            }

            return string.Format("{0} {1} {2}", unmappedUrl, this.value, this.header);
        }

        public string BuildForwardUrl(string headerName, HttpContext ctx)
        {
            if (0 == headerName.IndexOf(this.header))
            {
                return string.Format("{0}://{1}{2}{3}",
                    string.Format("http{0}", ctx.Request.IsSecureConnection ? "s" : ""),
                    ctx.Request.Headers["Host"],
                    this.value,
                    headerName.Substring(this.header.Length));
            }

            return null;
        }

        public string RewriteUrl(string headerName)
        {
            if ((true == headerName.StartsWith(this.header, StringComparison.OrdinalIgnoreCase)) ||
                (true == headerName.EndsWith(this.header, StringComparison.OrdinalIgnoreCase)))
            {
                return headerName.Replace(this.header, this.value);
            }

            return headerName;
        }

    }
}
