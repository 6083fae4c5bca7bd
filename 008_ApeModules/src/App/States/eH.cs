/*
 * Declares exception types for licensing, configuration, blocked-site and invalid-key failures;
 * InvalidKeyException builds its message from error, detail and location, in that order.
 */
using System;

namespace App.States {
	internal class LicenseException:Exception {
		public LicenseException(string message):base(message) {}
	}
	internal class ConfigurationException:Exception {
		public ConfigurationException(string message) : base(message) {}
	}
	internal class BlockedSiteException : Exception {
		public BlockedSiteException() {
		}
	}
	internal class InvalidKeyException:Exception {
		public InvalidKeyException(string location,string error,string detail):base(string.Format("Invalid key provided: {0} {1} for Ape in the {2}",error,detail,location))
		{
		}
	}
}
