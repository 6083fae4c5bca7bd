/*
 * Picks a pattern matcher for a directive by testing address patterns in a fixed order, with a
 * domain-suffix matcher as the fallback.
 */
namespace Http {
	internal class HandlerFactory {
		/// <summary>
		/// The first pattern that matches wins, so a full IPv4 address is tested before partial and
		/// masked forms; text that matches none, such as a host name, becomes a
		/// DomainSuffixMatcher.
		/// </summary>
		public static IPatternMatcher Create(string text) {
			if(DirectivePatterns.Ipv4Address.IsMatch(text)) {
				return new HostNameMatcher(text);
			}else if(DirectivePatterns.PartialIpv4Address.IsMatch(text)) {
				return new HostPrefixMatcher(text);
			}else if(DirectivePatterns.Ipv4WithNetmask.IsMatch(text)) {
				return new SubnetMaskMatcher(text);
			}else if(DirectivePatterns.Ipv4WithPrefixLength.IsMatch(text)) {
				return new CidrPrefixMatcher(text);
			}else if(DirectivePatterns.Ipv6Address.IsMatch(text)) {
				return new IpAddressMatcher(text);
			} else if (DirectivePatterns.Ipv6WithPrefixLength.IsMatch(text)) {
				return new IpNetworkMatcher(text);
			} else { 
				return new DomainSuffixMatcher(text);
			}
		}
	}
}
