/*
 * Conditions compare two strings, with a group collection passed in, and report a match.
 */
using Talvotra.Ape.Common;
using System;

namespace Talvotra.Ape.Mod
{
	internal interface ICondFunctcion
	{
		bool IsMatch( String lhs, String rhs, TalvotraGroupCollection grMatch );
	}
}
