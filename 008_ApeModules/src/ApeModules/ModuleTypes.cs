using Core;

namespace ApeModules
{
	/// <summary>An authentication type's configuration (Basic, Digest).</summary>
	internal interface IModule
	{
		bool IsEnabled { get; }
	}

	/// <summary>An authentication provider: looks up the stored hash of a user in a realm.</summary>
	internal interface IMatcher
	{
		ResultCode TryMatch(IRequestContext context, string userName, string realm, out string hash);
	}

	internal enum ResultCode
	{
		Success,
		Found,
		NotFound,
		DoesntExist,
		Error,
	}

	/// <summary>The dbd connection settings held by ModuleSettings.</summary>
	internal class ModuleContext
	{
	}
}
