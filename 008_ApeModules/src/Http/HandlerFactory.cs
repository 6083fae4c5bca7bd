namespace Http {
	internal class HandlerFactory {
		/// <summary>
		/// The first pattern that matches wins, so order matters; for example, the subnet-mask test
		/// runs before the CIDR test. Text matching none of them is treated as a domain suffix.
		/// </summary>
		public static IPatternMatcher Create(string text) {
			if(DirectivePatterns.bbe.IsMatch(text)) {
				return new HostNameMatcher(text);
			}else if(DirectivePatterns.bbf.IsMatch(text)) {
				return new HostPrefixMatcher(text);
			}else if(DirectivePatterns.bbh.IsMatch(text)) {
				return new SubnetMaskMatcher(text);
			}else if(DirectivePatterns.bbg.IsMatch(text)) {
				return new CidrPrefixMatcher(text);
			}else if(DirectivePatterns.bbi.IsMatch(text)) {
				return new IpAddressMatcher(text);
			} else if (DirectivePatterns.bbj.IsMatch(text)) {
				return new IpNetworkMatcher(text);
			} else { 
				return new DomainSuffixMatcher(text);
			}
		}
	}
}
