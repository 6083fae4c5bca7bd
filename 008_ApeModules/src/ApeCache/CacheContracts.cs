using Core;

namespace ApeCache
{
	/// <summary>Where the cache keeps its entries.</summary>
	internal enum AccessDecision
	{
		None,
		Disk,
		Memory,
	}

	/// <summary>A cache store (disk or memory).</summary>
	internal interface IAccessChecker
	{
		IRuleResult GetRule(IRequestContext context, string key);
		bool IsAllowed(IRequestContext context, string key);
		bool CheckAccess(IRequestContext context, string key, IRuleResult entry, int timeout);
	}

	/// <summary>A cached entry.</summary>
	internal interface IRuleResult
	{
		int GetDataLength();
		bool IsEnabled();
	}

	internal class CacheBackend
	{
	}
}
