/*
 * Adds or removes a pair of comment markers around text in a code text box. Both toggles copy the
 * box's selection into the selectionStart and selectionLength fields and widen a nonempty
 * selection to whole lines. They then replace that text, adjust the saved values by the change in
 * length, and write them back so the selection covers the edited text. With no selection, only the
 * caret's line is changed.
 */
using System;
using System.Windows.Forms;

namespace App.Popup
{
	/// <summary>
	/// CommentToggler
	/// </summary>
	internal partial class CommentToggler : CodeTextBox
	{
		private int selectionStart;
		private int selectionLength;

		private static string CommentStart
		{
			get { return (string)StringTable.ReadSegment17864Len10(); }
		}

		private static string CommentEnd
		{
			get { return (string)StringTable.ReadSegment17682Len8(); }
		}

		public CommentToggler()
		{
			si();
			Highlighting = true;
		}

		protected override bool doUncommentSelection()
		{
			if(TextLength == 0)
				return false;

			bool result = false;

			SaveSelection();

			if(selectionLength == 0)
			{
				// uncomment the entire line

				string sline = Lines[GetLineFromCharIndex(selectionStart)];

				// check: is line commented already
				if(sline.Length > 0 && sline.StartsWith(CommentStart) && sline.EndsWith(CommentEnd))
				{
					string uncommented = sline.Substring(CommentStart.Length, sline.Length - CommentStart.Length - CommentEnd.Length);

					int lineStart = GetFirstCharIndexOfCurrentLine();
					SelectionStart = lineStart;
					SelectionLength = sline.Length;

					SelectedText = uncommented;

					// Keep the caret on the same character, but not before the line start when the
					// marker is longer than the caret's offset into the line.
					selectionStart = Math.Max(lineStart, selectionStart - CommentStart.Length);

					result = true;
				}
			}
			else
			{
				// Point the end at the last selected character, so a selection ending right after
				// a line break does not take in the next line.
				selectionLength--;

				int p = GetLineSpanLength();
				
				SetSelection(GetFirstCharIndexOfCurrentLine(), p);

				string sel = SelectedText;
				int selLen = sel.Length;

				// Trimming also drops surrounding whitespace, so the whitespace is lost when
				// markers are found.
				string trimmed = sel.Trim();
				if(trimmed.StartsWith(CommentStart) && trimmed.EndsWith(CommentEnd))
				{
					sel = trimmed.Substring(CommentStart.Length, trimmed.Length - CommentStart.Length - CommentEnd.Length);
					result = true;
				}

				SelectedText = sel;

				// Adjust by the change in text length, which also counts any surrounding
				// whitespace that Trim removed.
				selectionLength = selectionLength + (sel.Length - selLen);
			}

			RestoreSelection();
			return result;
		}

		protected override bool doCommentSelection()
		{
			if(TextLength == 0)
				return false;
			
			SaveSelection();

			if(selectionLength == 0)
			{
				// comment the entire line
				string txtline = Lines[GetLineFromCharIndex(selectionStart)];
				string sline = CommentStart + txtline + CommentEnd;

				SelectionStart = GetFirstCharIndexOfCurrentLine();
				SelectionLength = txtline.Length;

				SelectedText = sline;

				selectionStart = selectionStart + CommentStart.Length;
			}
			else
			{
				selectionLength--;

				int p = GetLineSpanLength();

				SetSelection(GetFirstCharIndexOfCurrentLine(), p);

				string sel = SelectedText;
				int selLen = sel.Length;

				sel = CommentStart + sel + CommentEnd;

				SelectedText = sel;
				selectionLength = selectionLength + (sel.Length - selLen);
			}

			RestoreSelection();

			return true;
		}

		/// <summary>
		/// Gives the length from the current line's start to the end of the line holding the last
		/// selected character. With the current line at 10, selectionStart 12 and selectionLength
		/// 5, end is 17. If that line starts at 15 with length 6, rest is 4 and the result is 5 +
		/// 12 - 10 + 4 = 11.
		/// </summary>
		private int GetLineSpanLength()
		{
			int end = selectionStart + selectionLength;
			int line = GetLineFromCharIndex(end);
			int lineStart = GetFirstCharIndexFromLine(line);
			int rest = Lines[line].Length - (end - lineStart);
			return selectionLength + selectionStart - GetFirstCharIndexOfCurrentLine() + rest;
		}

		private void SetSelection(int start, int length)
		{
			SelectionStart = start;
			SelectionLength = length;
			selectionStart = start;
			selectionLength = length;
		}

		private void SaveSelection()
		{
			selectionStart = SelectionStart;
			selectionLength = SelectionLength;
		}

		private void RestoreSelection()
		{
			SelectionStart = selectionStart;
			SelectionLength = selectionLength;
		}
	}
}
