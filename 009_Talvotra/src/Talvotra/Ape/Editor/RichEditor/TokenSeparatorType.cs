#region Using Directives

using System.ComponentModel;

#endregion

namespace Talvotra.Ape.Editor.RichEditor
{
	/// <summary>
	/// Token colorizing type.
	/// </summary>
	enum TokenSeparatorType
	{
		/// <summary>
		/// Do not save descriptor separator
		/// </summary>
		NotSave,
		/// <summary>
		/// Save at begin of token
		/// </summary>
		SaveAtBeginOfToken,
		/// <summary>
		/// Save at end of token
		/// </summary>
		SaveAtEndOfToken
	}
}
