using Core;

namespace Ape.Web
{
	/// <summary>
	/// Reports no request phase, so no phase-specific handling applies.
	/// </summary>
	internal class PatternMatcher : HtaccessConfigLoader
	{
		private readonly GlobalConfigFile m_config;
		private VirtualHost m_host;

		protected override RequestPhase GetPhase()
		{
			return RequestPhase.None;
		}
	}
}
