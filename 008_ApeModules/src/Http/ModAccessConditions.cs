/*
 * Implements IPatternMatcher for access rules: each matcher is built from one configured string
 * and tests the client name or address passed to Matches. Most matchers resolve that string with
 * Dns.GetHostAddresses and compare each returned address, so an exception from the lookup reaches
 * the caller. DomainSuffixMatcher, and the first checks in HostNameMatcher and IpAddressMatcher,
 * compare text alone. The IPv4 matchers pack addresses into a 32-bit value with the first octet
 * highest and compare after masking. IpNetworkMatcher and IpAddressMatcher's lookup loop consider
 * only addresses for which IsIpv6Address is true.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Http
{
    /// <summary>
    /// Matches a name ending in the configured suffix on a label boundary, without DNS.
    /// </summary>
    class DomainSuffixMatcher : IPatternMatcher
    {
        protected string _userAgent;

        public DomainSuffixMatcher(string userAgent)
        {
            _userAgent = userAgent;
        }

        public override string ToString()
        {
            return _userAgent;
        }

        public bool Matches(string accessBy)
        {
            // Strings matching either DirectivePatterns agent expression are rejected before any
            // suffix test.
            if (DirectivePatterns.RxIEAgent.IsMatch(accessBy))
                return false;
            if (DirectivePatterns.RxChromeAgent.IsMatch(accessBy))
                return false;

            int wild = _userAgent.Length;
            int len = accessBy.Length;
            if (len >= wild)
            {
                if (_userAgent.Equals(accessBy.Substring(len - wild)))
                {
                    if (wild == len)  // exact match
                        return true;
                    else
                        return _userAgent[0] == '.' || accessBy[len - wild - 1] == '.';
                }
            }
            return false;
        }
    }

    class HostNameMatcher : IPatternMatcher
    {
        string _hostname;

        public HostNameMatcher(string hostname)
        {
            _hostname = hostname;
        }

        public override string ToString()
        {
            return _hostname;
        }

        public bool Matches(string accessBy)
        {
            // An exact text match succeeds without a DNS lookup.
            if (_hostname.Equals(accessBy))
                return true;

            // Each resolved address is compared by its text form, so a pattern written as an
            // address matches any name resolving to it.
            IPAddress[] ipList = Dns.GetHostAddresses(accessBy);
            foreach (IPAddress addr in ipList)
                if (_hostname.Equals(addr.ToString()))
                    return true;
            return false;
        }
    }

    /// <summary>
    /// Compares the configured prefix, as whole bytes, against each resolved IPv4 address.
    /// </summary>
    class HostPrefixMatcher : IPatternMatcher
    {
        string _domain;

        public HostPrefixMatcher(string domain)
        {
            _domain = domain;
        }

        public override string ToString()
        {
            return _domain;
        }

        public bool Matches(string accessBy)
        {
            IPAddress[] ipList = Dns.GetHostAddresses(accessBy);
            foreach (IPAddress addr in ipList)
            {
                // Addresses for which IsIpv6Address is true are skipped.
                if (IpAddressHelpers.IsIpv6Address(addr))
                    continue;
                // Trimming trailing dots makes "10.1." behave like "10.1", and the '.' appended to
                // the client address lets a full four-octet pattern match exactly.
                string accessByIp = addr.ToString();
                // Compared on a byte boundary: "10.1" matches 10.1.x.x, not 10.10.x.x.
                if ((accessByIp + ".").StartsWith(_domain.TrimEnd('.') + "."))
                    return true;
            }
            return false;
        }
    }

    class SubnetMaskMatcher : IPatternMatcher
    {
        protected string _ipAndMask;
        protected uint _address, _net;
        
        public SubnetMaskMatcher(string ipAndMask)
        {
            _ipAndMask = ipAndMask;

            // The regex runs twice: group 1 is the dotted address and group 2 the dotted mask.
            _address = IpAddressHelpers.ParseIpv4ToUInt(DirectivePatterns.RxIpAndSubnetMask.Match(ipAndMask).Groups[1].Value);
            _net = IpAddressHelpers.ParseIpv4ToUInt(DirectivePatterns.RxIpAndSubnetMask.Match(ipAndMask).Groups[2].Value);

            _address &= _net;
        }
        
        public override string ToString()
        {
            return _ipAndMask;
        }

        public bool Matches(string accessBy)
        {
            IPAddress[] ipList = Dns.GetHostAddresses(accessBy);
            foreach (IPAddress addr in ipList)
            {
                if (IpAddressHelpers.IsIpv6Address(addr))
                    continue;

                byte[] bytes = addr.GetAddressBytes();
                // Only four-byte addresses are packed; any other length is skipped.
                if (bytes.Length == 4)
                {
                    // Packs the four bytes with the first octet in the highest byte, as
                    // ParseIpv4ToUInt packs the address and the mask.
                    UInt32 x = (UInt32)(((UInt32)bytes[0] << 24) | ((UInt32)bytes[1] << 16) | ((UInt32)bytes[2] << 8) | bytes[3]);
                    x &= _net;
                    if (x == _address)
                        return true;
                }
            }
            return false;
        }
    }

    class CidrPrefixMatcher : IPatternMatcher
    {
        protected string _subnetMask;
        protected UInt32 _net, _netMask;

        public CidrPrefixMatcher(string ipAndMask)
        {
            _subnetMask = ipAndMask;

            // Group 1 of RxIpAndMask is the dotted address and group 2 the prefix length.
            _net = IpAddressHelpers.ParseIpv4ToUInt(DirectivePatterns.RxIpAndMask.Match(ipAndMask).Groups[1].Value);
            // For a prefix length of 24, MaxValue << 8 gives 0xFFFFFF00, so the first 24 bits are
            // kept; shifted as 64 bits, a length of 0 gives 0 (a 32-bit shift by 32 would shift by 0).
            _netMask = (UInt32)((UInt64)UInt32.MaxValue << (32 - Int32.Parse(DirectivePatterns.RxIpAndMask.Match(ipAndMask).Groups[2].Value)));

            _net &= _netMask;
        }

        public override string ToString()
        {
            return _subnetMask;
        }

        public bool Matches(string accessBy)
        {
            IPAddress[] ipList = Dns.GetHostAddresses(accessBy);
            foreach (IPAddress addr in ipList)
            {
                if (IpAddressHelpers.IsIpv6Address(addr))
                    continue;

                byte[] bytes = addr.GetAddressBytes();
                if (bytes.Length == 4)
                {
                    UInt32 x = (UInt32)(((UInt32)bytes[0] << 24) | ((UInt32)bytes[1] << 16) | ((UInt32)bytes[2] << 8) | bytes[3]);
                    x &= _netMask;
                    if (x == _net)
                        return true;
                }
            }
            return false;
        }
    }

    class IpAddressMatcher : IPatternMatcher
    {
        protected string _ip;
        protected IPAddress _address;

        public IpAddressMatcher(string ip)
        {
            _ip = ip;
            // If the text does not parse, _address stays null and Matches always returns false.
            IPAddress.TryParse(ip, out _address);
        }

        public override string ToString()
        {
            return _ip;
        }

        public bool Matches(string accessBy)
        {
            if (_address == null)
                return false;
            // The comparison uses the parsed address's canonical text, so it matches only a client
            // string written in that exact form.
            if( _address.ToString().Equals(accessBy))
                return true;

            IPAddress[] ipList = Dns.GetHostAddresses(accessBy);
            // Only addresses for which IsIpv6Address is true are compared here, so an IPv4 pattern
            // can match only through the text comparison above.
            foreach (IPAddress addr in ipList)
                if (IpAddressHelpers.IsIpv6Address(addr) && _address.Equals(addr))
                    return true;
            return false;
        }
    }

    /// <summary>
    /// Holds a network given as an address and a prefix length. The mask has the prefix length's
    /// leading bits set.
    /// </summary>
    class IpNetworkMatcher : IPatternMatcher
    {
        protected string _string;
        protected IPAddress _ip;
        protected IPAddress _mask;

        public IpNetworkMatcher(string ipAndMask)
        {
            _string = ipAndMask;

            // If the address part does not parse, _ip and _mask stay null and Matches returns
            // false.
            if (IPAddress.TryParse(DirectivePatterns.RxIpNetwork.Match(ipAndMask).Groups[1].Value, out _ip))
            {
                // Int32.Parse throws from the constructor if the prefix-length group is not a
                // number.
                int maskLen = Int32.Parse(DirectivePatterns.RxIpNetwork.Match(ipAndMask).Groups[2].Value);
                _mask = IpAddressHelpers.ApplyPrefixMask(IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff"), maskLen);
            }
        }

        public override string ToString()
        {
            return _string;
        }

        public bool Matches(string accessBy)
        {
            if (_ip == null)
                return false;

            IPAddress[] ipList = Dns.GetHostAddresses(accessBy);
            IPAddress client;
            foreach (IPAddress addr in ipList)
                if (IpAddressHelpers.IsIpv6Address(addr))
                {
                    // Only the client address is masked, and _ip is compared as it was parsed.
                    client = IpAddressHelpers.AndAddresses(addr, _mask);
                    if (client.Equals(_ip))
                        return true;
                }
            return false;
        }
    }
}
