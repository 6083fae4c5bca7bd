namespace ApeModules
{
	// Obfuscated string holders the first commit does not carry: blank placeholders.
	internal static class nn
	{
		internal static readonly string dff = "";
		internal static readonly string dfe = "";
	}

	internal static class mv
	{
		internal static readonly string cyc = "";
		internal static readonly string cyb = "";
	}
}
