#region Using Directives


#endregion

namespace Talvotra.Ape.Editor.RichEditor
{
	/// <summary>
	/// Service panel state.
	/// </summary>
	enum EServicePanelState
	{
		/// <summary>
		/// None state - panel closed.
		/// </summary>
		None,
		/// <summary>
		/// Find panel opened.
		/// </summary>
		Find,
		/// <summary>
		/// Replace panel opened.
		/// </summary>
		Replace,
		/// <summary>
		/// Goto line panel opened.
		/// </summary>
		Goto,
	}
}
