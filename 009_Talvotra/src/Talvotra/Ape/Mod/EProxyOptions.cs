/*
 * Proxy bit flags; ALL sets the low sixteen bits, including the three named options.
 */
using System;

namespace Talvotra.Ape.Mod
{
	[Flags]
	internal enum EProxyOptions
	{
		NONE = 0,
		USE_CREDENTIALS = 0x01,
		PRESERVE_HOST = 0x02,
		APPEND_AUTH_HEADERS = 0x04,
		ALL = 0xFFFF
	}
}
