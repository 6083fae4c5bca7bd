/*
 * Pairs a ProxyRemote WebProxy with the URLs it serves: all of them, those a regex matches, or
 * those starting with a prefix. ProxyConfig.GetProxyFor tries the rules in order and takes the
 * proxy of the first whose IsBypassed returns true.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;

namespace Balancer
{
    class RouteRule
    {
        string sourceUrl;
        Regex sourceRegex;
        bool useIt;
        WebProxy webProxy;

        public string HostPattern
        {
            get
            {
                return this.sourceUrl;
            }
        }
        public bool HasPattern
        {
            get
            {
                return (null != this.sourceRegex);
            }
        }
        public Regex Pattern
        {
            get
            {
                return this.sourceRegex;
            }
        }

        public bool BypassAll
        {
            get
            {
                return this.useIt;
            }
        }
        public WebProxy Proxy
        {
            get
            {
                return this.webProxy;
            }
        }

        /// <summary>
        /// This rule matches every URL.
        /// </summary>
        public RouteRule(WebProxy webProxyToUse)
        {
            this.useIt = true;
            this.webProxy = webProxyToUse;
        }

        public RouteRule(string sourceUrl, WebProxy webProxy)
        {
            this.sourceUrl = sourceUrl;
            this.sourceRegex = null;
            this.webProxy = webProxy;
        }

        public RouteRule(Regex sourceRegex, WebProxy webProxy)
        {
            this.sourceUrl = null;
            this.sourceRegex = sourceRegex;
            this.webProxy = webProxy;
        }

        public bool IsBypassed(string url)
        {
            // The checks go catch-all, then regex, then prefix; a rule built with a null prefix
            // and no regex matches nothing.
            if (this.useIt)
            {
                return true;
            }
            else if (null != sourceRegex)
            {
                // The regex may match anywhere in the URL unless it is anchored.
                if (sourceRegex.IsMatch(url))
                {
                    return true;
                }
            }
            else if (null != sourceUrl)
            {
                if (0 == url.IndexOf(this.sourceUrl))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
