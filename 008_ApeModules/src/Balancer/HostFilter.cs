/*
 * Tests a host against one pattern: "*" matches any host and anything else must equal the host
 * ignoring case, e.g. "Web1" matches "web1".
 */
using System;
using System.Net;

namespace Balancer
{
    class HostFilter
    {
        string ipPatternW;
        IPAddress [] ipAddresses;
        public HostFilter(string ipPatternW)
        {
            this.ipPatternW = ipPatternW;
        }

        public string HostName
        {
            get
            {
                return this.ipPatternW;
            }
        }

        public bool MatchesHost(string ip)
        {
            // The "*" test is exact, so a pattern such as "*.x" only matches that literal text.
            if (ipPatternW.Equals("*"))
            {
                return true;
            }

            if (string.Equals(ip, this.ipPatternW, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
