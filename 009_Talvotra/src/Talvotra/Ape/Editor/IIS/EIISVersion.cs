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
		None,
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
		IIS8
	}
}
