/*
 * None, Ok and Last take 0 to 2; the other two equal HTTP statuses 403 and 410.
 */
namespace Talvotra.Ape.Mod
{
	public enum ERewriteRuleResult
	{
		None,
		Ok,
		Last,

		HTTP_FORBIDDEN = 403,
		HTTP_GONE = 410
	}
}
