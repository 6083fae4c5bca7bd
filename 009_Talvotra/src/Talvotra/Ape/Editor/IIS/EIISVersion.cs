#region Using Directives


#endregion

namespace Talvotra.Ape.Editor.IIS
{
	/// <summary>
	/// Specifies the IIS version which is used.
	/// </summary>
	public enum EIISVersion
	{
		/// <summary>
		/// IIS version not determined yet.
		/// </summary>
		UNKNOWN,
		/// <summary>
		/// IIS version 6
		/// </summary>
		IIS6,
		/// <summary>
		/// IIS Express. IIS version 7.5.
		/// </summary>
		IIS_EXPRESS,
		/// <summary>
		/// IIS version 7.0
		/// </summary>
		IIS7,
		/// <summary>
		/// IIS version 8.0
		/// </summary>
		IIS8,
		/// <summary>
		/// The names the site tree uses for IIS Express.
		/// </summary>
		WEB_SERVER_4 = IIS_EXPRESS,
		WEB_SERVER_4_X = IIS_EXPRESS
	}
}
