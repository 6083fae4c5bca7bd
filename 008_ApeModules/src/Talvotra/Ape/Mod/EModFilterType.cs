namespace Talvotra.Ape.Mod
{
	/// <summary>
	/// mod_filter filter types (FilterDeclare); the upper-case names are aliases.
	/// </summary>
	internal enum EModFilterType
	{
		Resource,
		ContentSet,
		Protocol,
		Transcode,
		Connection,
		Network,

		RESOURCE = Resource,
		CONTENT_SET = ContentSet,
		PROTOCOL = Protocol,
		TRANSCODE = Transcode,
		CONNECTION = Connection,
		NETWORK = Network,
	}
}
