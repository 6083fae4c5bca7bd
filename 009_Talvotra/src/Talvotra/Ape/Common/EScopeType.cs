/*
 * Bit flags; every named value is one distinct bit, and ALL sets the low twenty bits.
 */
#region Using Directives

using System;

#endregion

namespace Talvotra.Ape.Common
{
	[Flags]
	internal enum EScopeType
	{
		None = 0,

		A = 1,
		AREA = 2,
		BASE = 4,
		FORM = 8,
		FRAME = 16,
		HEAD = 32,
		IFRAME = 64,
		IMG = 128,
		INPUT = 256,
		LINK = 512,
		SCRIPT = 1024,

		EMBEDDED = 2048,
		SITEMAP = 4096,

		ALL = 0xFFFFF
	}
}
