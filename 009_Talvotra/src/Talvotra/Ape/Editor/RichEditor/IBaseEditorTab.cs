/*
 * Tabs report whether a close attempt, optionally forced, succeeded, and expose IsSticked.
 */
using System.Windows.Forms;

namespace Talvotra.Ape.Editor.RichEditor
{
	interface IBaseEditorTab
	{
		bool TryClose( bool force );

		bool IsSticked { get; }
	}
}
