/*
 * Rewrite rules expose one Compile step that returns a bool.
 */
namespace Talvotra.Ape.Mod
{
	internal interface IRewriteRule
	{
		bool Compile();
	}
}
