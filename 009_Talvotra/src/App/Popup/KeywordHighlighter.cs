/*
 * Turns a CodeTextBox into a highlighter driven by fixed word lists, and adds caret-aware comment
 * and uncomment editing. Six static string arrays, filled from StringTable when the type
 * initializes, are read by ApplyHighlighting through virtual getters. This lets a subclass such as
 * ExtendedHighlighter swap lists, while the loop hands every entry to SetScrollPosition with a
 * colour, font and flag chosen by its group. CorrectAutoCompleteItem sets the closingBracketAdded
 * flag and CorrectCursorPosition consumes it. The comment commands share savedSelectionStart and
 * savedSelectionLength: SaveSelection captures them, SetSelection and ShiftSelection rewrite them,
 * and RestoreSelection applies them last.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace App.Popup
{
	partial class KeywordHighlighter : CodeTextBox
	{
		#region Fields 

		/// <summary>
		/// The colours are static and not readonly, so every instance shares them, and assigning
		/// one changes what every highlighter passes on its next ApplyHighlighting call.
		/// </summary>
		protected static Color KeywordColor = Color.FromArgb(0, 0, 170);
		protected static Color SpecialKeywordColor = Color.FromArgb(0, 0, 230);
		protected static Color ContainerColor = Color.FromArgb(0, 0, 90);
		protected static Color ErrorColor = Color.Red;
		/// <summary>
		/// Each entry is read from StringTable once, during type initialization. The getters return
		/// this same array instance, so a caller that writes into it changes the list for every
		/// highlighter.
		/// </summary>
		protected static readonly string[] Keywords = new string[]
		{
			StringTable.ReadSegment2976Len16(),
			StringTable.ReadSegment2886Len16(),
			StringTable.ReadSegment2760Len14(),
			StringTable.ReadSegment2670Len14(),
			StringTable.ReadSegment2516Len28(),
			StringTable.ReadSegment2188Len30(),
			StringTable.ReadSegment1910Len20(),
			StringTable.ReadSegment17406Len26(),
			StringTable.ReadSegment1412Len34(),
			StringTable.ReadSegment16872Len44(),
			StringTable.ReadSegment434Len38(),
			StringTable.ReadSegment38Len32(),
			StringTable.ReadSegment24820Len42(),
			StringTable.ReadSegment15152Len46(),
			StringTable.ReadSegment24020Len36(),
			StringTable.ReadSegment23662Len26(),
			StringTable.ReadSegment12566Len18(),
			StringTable.ReadSegment23226Len36(),
			StringTable.ReadSegment22794Len46(),
			StringTable.ReadSegment12566Len36(),
			StringTable.ReadSegment22014Len42(),
			StringTable.ReadSegment21388Len36(),
			StringTable.ReadSegment11018Len42(),
			StringTable.ReadSegment20766Len48(),
			StringTable.ReadSegment9838Len24(),
			StringTable.ReadSegment9714Len50(),
			StringTable.ReadStringAt8954Length26(),
			StringTable.ReadStringAt18830Length54(),
			StringTable.ReadStringAt1356Length10(),
			StringTable.ReadStringAt7810Length8(),
			StringTable.ReadStringAt18162Length10(),
			StringTable.ReadStringAt18054Length44(),
			StringTable.ReadStringAt16114Length18(),
			StringTable.ReadStringAt17192Length28(),
			StringTable.ReadStringAt16114Length32(),
			StringTable.ReadStringAt16612Length56(),
			StringTable.ReadStringAt16114Length52(),
			StringTable.ReadStringAt15418Length28(),
			StringTable.ReadStringAt15198Length22(),
			StringTable.ReadStringAt14986Length22(),
			StringTable.ReadStringAt4148Length26(),
			StringTable.ReadStringAt14522Length26(),
			StringTable.ReadStringAt14180Length20(),
			StringTable.ReadStringAt13876Length28(),
			StringTable.ReadStringAt4126Length22(),
			StringTable.ReadStringAt13614Length24(),
			StringTable.ReadStringAt13118Length20(),
			StringTable.ReadStringAt13118Length30(),
			StringTable.ReadStringAt12540Length26(),
			StringTable.ReadStringAt12190Length26(),
			StringTable.ReadStringAt11672Length28(),
			StringTable.ReadStringAt4312Length12(),
			StringTable.ReadStringAt8980Length26(),
			StringTable.ReadStringAt10866Length14(),
			StringTable.ReadStringAt8570Length12(),
			StringTable.ReadStringAt10646Length16(),
			StringTable.ReadStringAt10384Length24(),
			StringTable.ReadStringAt24862Length36(),
			StringTable.ReadStringAt9314Length16(),
			StringTable.ReadStringAt9314Length28(),
			StringTable.ReadStringAt9020Length36(),
			StringTable.ReadStringAt8634Length24(),
			StringTable.ReadStringAt8310Length22(),
			StringTable.ReadStringAt8118Length46(),
			StringTable.ReadStringAt7506Length40(),
			StringTable.ReadStringAt7116Length46(),
			StringTable.ReadStringAt6802Length28(),
			StringTable.ReadStringAt6414Length34(),
			StringTable.ReadStringAt5926Length34(),
			StringTable.ReadStringAt5716Length44(),
			StringTable.ReadStringAt5024Length34(),
			StringTable.ReadStringAt4632Length36(),
			StringTable.ReadStringAt4292Length32(),
			StringTable.ReadStringAt3856Length22(),
			StringTable.ReadStringAt3476Length50(),
			StringTable.ReadStringAt2792Length34(),
			StringTable.ReadStringAt2544Length52(),
			StringTable.ReadStringAt1960Length52(),
			StringTable.ReadStringAt1458Length42(),
			StringTable.ReadStringAt1114Length42(),
			StringTable.ReadStringAt388Length46(),
			StringTable.ReadStringAt25274Length36(),
			StringTable.ReadStringAt24722Length52(),
			StringTable.ReadStringAt14200Length46(),
			StringTable.ReadStringAt23844Length26(),
			StringTable.ReadStringAt13336Length28(),
			StringTable.ReadStringAt23322Length22(),
			StringTable.ReadStringAt22938Length22(),
			StringTable.ReadStringAt22694Length28(),
			StringTable.ReadStringAt22526Length24(),
			StringTable.ReadStringAt22326Length22(),
			StringTable.ReadStringAt22056Length28(),
			StringTable.ReadStringAt21712Length32(),
			StringTable.ReadStringAt21226Length28(),
			StringTable.ReadStringAt20958Length32(),
			StringTable.ReadStringAt20734Length32(),
			StringTable.ReadStringAt20390Length24(),
			StringTable.ReadStringAt20040Length24(),
			StringTable.ReadStringAt19788Length24(),
			StringTable.ReadStringAt8274Length30(),
			StringTable.ReadStringAt18986Length30(),
			StringTable.ReadStringAt18712Length34(),
			StringTable.ReadStringAt18276Length28(),
			StringTable.ReadStringAt18108Length32(),
			StringTable.ReadStringAt17628Length18(),
			StringTable.ReadStringAt17356Length18(),
			StringTable.ReadStringAt17162Length22(),
			StringTable.ReadStringAt17032Length20(),
			StringTable.ReadStringAt16790Length20(),
			StringTable.ReadStringAt16568Length22(),
			StringTable.ReadStringAt5058Length28(),
			StringTable.ReadStringAt16050Length22(),
			StringTable.ReadStringAt15654Length30(),
			StringTable.ReadStringAt15386Length14(),
			StringTable.ReadStringAt15244Length30(),
			StringTable.ReadStringAt14950Length36(),
			StringTable.ReadStringAt14564Length30(),
			StringTable.ReadStringAt14246Length26(),
			StringTable.ReadStringAt13904Length28(),
			StringTable.ReadStringAt13680Length26(),
			StringTable.ReadStringAt13302Length34(),
			StringTable.ReadStringAt12856Length28(),
			StringTable.ReadStringAt12388Length36(),
			StringTable.ReadStringAt11846Length20(),
			StringTable.ReadStringAt260Length32(),
			StringTable.ReadStringAt11204Length46(),
			StringTable.ReadStringAt10662Length28(),
			StringTable.ReadStringAt10226Length38(),
			StringTable.ReadStringAt9810Length28(),
			StringTable.ReadStringAt23734Length40(),
			StringTable.ReadStringAt8980Length40(),
			StringTable.ReadStringAt8512Length26(),
			StringTable.ReadStringAt8230Length26(),
			StringTable.ReadStringAt7818Length26(),
			StringTable.ReadStringAt16644Length24(),
			StringTable.ReadStringAt7310Length26(),
			StringTable.ReadStringAt7020Length20(),
			StringTable.ReadStringAt21188Length22(),
			StringTable.ReadStringAt6700Length28(),
			StringTable.ReadStringAt6256Length28(),
			StringTable.ReadStringAt5898Length28(),
			StringTable.ReadStringAt5760Length20(),
			StringTable.ReadStringAt5290Length14(),
			StringTable.ReadStringAt5184Length12(),
			StringTable.ReadStringAt5012Length12(),
			StringTable.ReadStringAt4930Length20(),
			StringTable.ReadStringAt4614Length18(),
			StringTable.ReadStringAt4518Length26(),
			StringTable.ReadStringAt4174Length28(),
			StringTable.ReadStringAt3806Length16(),
			StringTable.ReadStringAt3450Length26(),
			StringTable.ReadStringAt2962Length14(),
			StringTable.ReadStringAt2722Length18(),
			StringTable.ReadStringAt2722Length38()
		};
		/// <summary>
		/// ApplyHighlighting draws these in ErrorColor with a false flag; ExtendedHighlighter
		/// appends them to the keyword list instead and reports this group as empty.
		/// </summary>
		protected static readonly string[] UnexceptedKeywords = new string[]
		{
			StringTable.ReadStringAt2314Length16(),
			StringTable.ReadStringAt2146Length16(),
			StringTable.ReadStringAt2012Length20(),
			StringTable.ReadStringAt1832Length14(),
			StringTable.ReadStringAt1620Length28(),
			StringTable.ReadStringAt1356Length26(),
			StringTable.ReadStringAt1156Length14(),
			StringTable.ReadStringAt942Length34(),
			StringTable.ReadStringAt350Length38(),
			StringTable.ReadStringAt25324Length14(),
			StringTable.ReadStringAt25150Length28(),
			StringTable.ReadStringAt24632Length20(),
			StringTable.ReadStringAt24510Length22(),
			StringTable.ReadStringAt24224Length36(),
			StringTable.ReadStringAt13042Length34(),
			StringTable.ReadStringAt2826Length32(),
			StringTable.ReadStringAt23344Length44(),
			StringTable.ReadStringAt22760Length34(),
			StringTable.ReadStringAt22294Length22(),
			StringTable.ReadStringAt22294Length32(),
			StringTable.ReadStringAt21888Length26(),
			StringTable.ReadStringAt21454Length24(),
			StringTable.ReadStringAt21210Length16(),
			StringTable.ReadStringAt21110Length40(),
			StringTable.ReadStringAt8872Length38(),
			StringTable.ReadStringAt20326Length48(),
			StringTable.ReadStringAt19750Length38(),
			StringTable.ReadStringAt19148Length44(),
			StringTable.ReadStringAt18756Length20(),
			StringTable.ReadStringAt20706Length28(),
			StringTable.ReadStringAt18214Length28(),
			StringTable.ReadStringAt17990Length32(),
			StringTable.ReadStringAt17374Length32(),
			StringTable.ReadStringAt17102Length18()
		};
		/// <summary>
		/// Drawn in SpecialKeywordColor; the flag passed for an entry is false only when it ends
		/// with the StringTable value checked in ApplyHighlighting.
		/// </summary>
		protected static readonly string[] SpecialKeywords = new string[]
		{
			StringTable.ReadStringAt2422Length34(),
			StringTable.ReadStringAt14286Length34(),
			StringTable.ReadStringAt128Length18()
		};
		/// <summary>
		/// This is the only group passed with the control's ForeColor and a null font rather than
		/// the bold one.
		/// </summary>
		protected static readonly string[] SpecialVariables = new string[]
		{
			StringTable.ReadStringAt16072Length42(),
			StringTable.ReadStringAt15492Length32(),
			StringTable.ReadStringAt15220Length24(),
			StringTable.ReadStringAt15018Length24(),
			StringTable.ReadStringAt14670Length34(),
			StringTable.ReadStringAt14338Length30(),
			StringTable.ReadStringAt14032Length40(),
			StringTable.ReadStringAt13598Length16(),
			StringTable.ReadStringAt13364Length28(),
			StringTable.ReadStringAt13076Length42(),
			StringTable.ReadStringAt12362Length26(),
			StringTable.ReadStringAt11972Length26(),
			StringTable.ReadStringAt11466Length24(),
			StringTable.ReadStringAt11272Length36(),
			StringTable.ReadStringAt10836Length30(),
			StringTable.ReadStringAt10476Length28(),
			StringTable.ReadStringAt10116Length28(),
			StringTable.ReadStringAt23388Length28(),
			StringTable.ReadStringAt9342Length28(),
			StringTable.ReadStringAt9056Length34(),
			StringTable.ReadStringAt8670Length28(),
			StringTable.ReadStringAt23426Length28(),
			StringTable.ReadStringAt21744Length28(),
			StringTable.ReadStringAt7746Length42(),
			StringTable.ReadStringAt7162Length36(),
			StringTable.ReadStringAt6862Length36(),
			StringTable.ReadStringAt6592Length12(),
			StringTable.ReadStringAt6328Length42(),
			StringTable.ReadStringAt5846Length36(),
			StringTable.ReadStringAt5378Length36(),
			StringTable.ReadStringAt4984Length28(),
			StringTable.ReadStringAt19502Length44(),
			StringTable.ReadStringAt4202Length46(),
			StringTable.ReadStringAt3562Length46(),
			StringTable.ReadStringAt2858Length28(),
			StringTable.ReadStringAt2646Length24(),
			StringTable.ReadStringAt2330Length36(),
			StringTable.ReadStringAt2040Length42(),
			StringTable.ReadStringAt1592Length28(),
			StringTable.ReadStringAt1328Length28(),
			StringTable.ReadStringAt1086Length28(),
			StringTable.ReadStringAt518Length38(),
			StringTable.ReadStringAt70Length36(),
			StringTable.ReadStringAt13440Length24(),
			StringTable.ReadStringAt13598Length16(),
			StringTable.ReadStringAt24600Length32(),
			StringTable.ReadStringAt24374Length24(),
			StringTable.ReadStringAt24162Length22(),
			StringTable.ReadStringAt23886Length22(),
			StringTable.ReadStringAt23710Length24(),
			StringTable.ReadStringAt23498Length22(),
			StringTable.ReadStringAt23262Length22(),
			StringTable.ReadStringAt22914Length24(),
			StringTable.ReadStringAt22654Length14()
		};
		protected static readonly string[] Containers = new string[]
		{
			StringTable.ReadStringAt22348Length12(),
			StringTable.ReadStringAt22466Length16(),
			StringTable.ReadStringAt22348Length22(),
			StringTable.ReadStringAt22084Length26(),
			StringTable.ReadStringAt21254Length12(),
			StringTable.ReadStringAt21438Length16(),
			StringTable.ReadStringAt21254Length24(),
			StringTable.ReadStringAt8484Length28(),
			StringTable.ReadStringAt21292Length18(),
			StringTable.ReadStringAt20622Length22()
		};
		/// <summary>
		/// Split by the same suffix rule as Containers, but drawn with ErrorColor and a false flag;
		/// ExtendedHighlighter moves these into the container list.
		/// </summary>
		protected static readonly string[] UnexceptedContainers = new string[]
		{
			StringTable.ReadStringAt19882Length18(),
			StringTable.ReadStringAt20210Length22(),
			StringTable.ReadStringAt19882Length28(),
			StringTable.ReadStringAt20178Length32(),
			StringTable.ReadStringAt18662Length20(),
			StringTable.ReadStringAt6284Length24(),
			StringTable.ReadStringAt18662Length30(),
			StringTable.ReadStringAt18242Length34(),
			StringTable.ReadStringAt4714Length24(),
			StringTable.ReadSegment16982Len28(),
			StringTable.ReadStringAt17010Length12(),
			StringTable.ReadStringAt17086Length16(),
			StringTable.ReadStringAt17010Length22(),
			StringTable.ReadStringAt16754Length26()
		};
		/// <summary>
		/// Set when CorrectAutoCompleteItem extends an item, and cleared by CorrectCursorPosition
		/// once the caret has been stepped back.
		/// </summary>
		private bool closingBracketAdded;
		/// <summary>
		/// Working copy of the selection used by the comment commands; whatever values these hold
		/// when RestoreSelection runs become the visible selection.
		/// </summary>
		private int savedSelectionStart;
		private int savedSelectionLength;
		#endregion Fields 
		#region Constructors 

		public KeywordHighlighter()
		{
			this.InitializeComponent();
			Highlighting = true;
		}
		#endregion Constructors 
		#region Methods 

		// Protected Methods 
		protected void ApplyHighlighting()
		{
			// A new bold copy of the current Font is made on each call; every group except
			// SpecialVariables uses it.
			Font font = new Font(Font, FontStyle.Bold);

			foreach (string keyword in getKeywords())
			{
				SetScrollPosition(Status.Keyword, keyword, Stage.WholeWord, KeywordColor, font, true);
			}
			foreach (string keyword in getUnexceptedKeywords())
			{
				// Error keywords use the same whole-word stage but get ErrorColor and a false
				// flag; under ExtendedHighlighter this loop receives an empty array.
				SetScrollPosition(Status.Keyword, keyword, Stage.WholeWord, ErrorColor, font, false);
			}
			foreach (string keyword in getSpecialKeywords())
			{
				// The flag becomes false for any special keyword ending with the
				// ReadStringAt2454Length2 value, and stays true otherwise.
				SetScrollPosition(Status.Keyword, keyword, Stage.WholeWord, SpecialKeywordColor, font, !keyword.EndsWith(StringTable.ReadStringAt2454Length2()));
			}
			foreach (string keyword in getSpecialVariables())
			{
				SetScrollPosition(Status.Keyword, keyword, Stage.WholeWord, ForeColor, null, true);
			}

			foreach (string container in getContainers())
			{
				// The suffix picks the stage. An entry ending with the ReadSegment3340Len2 value
				// is matched as a whole word; any other entry becomes a Container registered with
				// Stage.ToEndToken and that same value as its extra argument.
				if (container.EndsWith(StringTable.ReadSegment3340Len2()))
				{
					SetScrollPosition(Status.Keyword, container, Stage.WholeWord, ContainerColor, font, true);
				}
				else
				{
					SetScrollPosition(Status.Container, container, Stage.ToEndToken, StringTable.ReadSegment3340Len2(), ContainerColor, font, true);
				}
			}
			foreach (string container in getUnexceptedContainers())
			{
				// Same suffix split as the loop above, but with ErrorColor and a false flag.
				if (container.EndsWith(StringTable.ReadSegment3340Len2()))
				{
					SetScrollPosition(Status.Keyword, container, Stage.WholeWord, ErrorColor, font, false);
				}
				else
				{
					SetScrollPosition(Status.Container, container, Stage.ToEndToken, StringTable.ReadSegment3340Len2(), ErrorColor, font, false);
				}
			}
		}
		/// <summary>
		/// The six getters return the shared static arrays; overriding them changes what
		/// ApplyHighlighting registers without altering its loops.
		/// </summary>
		protected virtual string[] getKeywords()
		{
			return Keywords;
		}
		protected virtual string[] getUnexceptedKeywords()
		{
			return UnexceptedKeywords;
		}
		protected virtual string[] getSpecialKeywords()
		{
			return SpecialKeywords;
		}
		protected virtual string[] getSpecialVariables()
		{
			return SpecialVariables;
		}
		protected virtual string[] getContainers()
		{
			return Containers;
		}
		protected virtual string[] getUnexceptedContainers()
		{
			return UnexceptedContainers;
		}
		/// <summary>
		/// Appends the ReadStringAt3338Length4 value to an item that opens with '&lt;' but does not
		/// close with '&gt;', and records this for CorrectCursorPosition. The item must be
		/// non-empty, because its first character is read before any check.
		/// </summary>
		protected override string CorrectAutoCompleteItem(string item)
		{
			// 0x3C and 0x3E are the character codes of '<' and '>'. For example, "<abc" gets the
			// suffix and sets the flag, while "<abc>" and "abc" come back unchanged.
			if (item[0] == 0x3C && item[item.Length - 1] != 0x3E)
			{
				closingBracketAdded = true;
				return item + StringTable.ReadStringAt3338Length4();
			}
			return item;
		}
		protected override void CorrectCursorPosition()
		{
			// Steps the caret back one place after an item was extended. When SelectionStart is 0
			// nothing moves, and the flag stays set for a later call.
			if (closingBracketAdded && SelectionStart > 0)
			{
				closingBracketAdded = false;
				SelectionStart--;
			}
		}
		/// <summary>
		/// Comments the caret's line, or every line touched by a selection, and returns false only
		/// when the box holds no text. In the block case the restored selection covers all the
		/// changed lines rather than the original selection.
		/// </summary>
		protected override bool doCommentSelection()
		{
			if (TextLength == 0)
			{
				return false;
			}
			SaveSelection();
			if (savedSelectionLength == 0)
			{
				// Lines holds each line's text without its break, so line.Length selects exactly
				// that line's content, starting from its first character.
				string line = Lines[GetLineFromCharIndex(savedSelectionStart)];
				string comm = StringTable.ReadSegment298Len2() + line;
				SelectionStart = GetFirstCharIndexOfCurrentLine();
				SelectionLength = line.Length;
				SelectedText = comm;
				// Moves the restored caret one place right so it stays beside the same character
				// after the insertion.
				savedSelectionStart++;
			}
			else
			{
				// Block case: sstart becomes the distance from the current line's first character
				// to the end of the line holding the selection's end, so that partly selected
				// lines are included whole.
				int sstart = GetExtendedSelectionLength();

				int ind = GetFirstCharIndexOfCurrentLine();
				bool isc = false;
				// Starting one character before the line start puts the boundary in front of the
				// first line inside the text that Replace works on; the length grows by one so the
				// end stays the same.
				if (ind > 0)
				{
					ind--;
					sstart++;
				}
				else
				{
					// At the very start of the text there is no earlier character to include, so
					// the prefix is added to the front by hand below.
					isc = true;
					sstart = savedSelectionLength - 1;
				}
				SetSelection(ind, sstart);
				string str = SelectedText;
				int lenBefore = str.Length;
				// Every occurrence of the ReadStringAt758Length2 value in the block is replaced
				// with the ReadStringAt3146Length4 value; doUncommentSelection applies the reverse
				// replacement.
				str = str.Replace(StringTable.ReadStringAt758Length2(), StringTable.ReadStringAt3146Length4());
				if (isc)
				{
					str = StringTable.ReadSegment298Len2() + str;
				}
				SelectedText = str;
				// The saved length grows by however much the text grew, so the restored selection
				// still reaches the block's end.
				savedSelectionLength += str.Length - lenBefore;

				// When the block began one character early, this moves the saved selection one
				// place right and makes it one shorter, leaving that extra character out.
				ShiftSelection(ind);
			}
			RestoreSelection();
			return true;
		}
		/// <summary>
		/// Mirrors doCommentSelection. It returns false only for empty text, and true otherwise,
		/// even when no line began with '#' and nothing changed.
		/// </summary>
		protected override bool doUncommentSelection()
		{
			if (TextLength == 0)
			{
				return false;
			}
			SaveSelection();
			if (savedSelectionLength == 0)
			{
				string line = Lines[GetLineFromCharIndex(savedSelectionStart)];
				// Only a line whose first character is '#' is changed, and exactly one '#' is
				// removed.
				if (line.Length > 0 && '#' == line[0])
				{
					string uncomm = line.Substring(1);
					SelectionStart = GetFirstCharIndexOfCurrentLine();
					SelectionLength = line.Length;
					SelectedText = uncomm;
					// The caret moves one place left to follow the text after the '#' is removed,
					// unless it stood at the start of the line.
					if (savedSelectionStart > GetFirstCharIndexOfCurrentLine())
					{
						savedSelectionStart--;
					}
				}
			}
			else
			{
				int sstart = GetExtendedSelectionLength();

				int ind = GetFirstCharIndexOfCurrentLine();
				bool isc = false;
				if (ind > 0)
				{
					ind--;
					sstart++;
				}
				else
				{
					isc = true;
					sstart = savedSelectionLength - 1;
				}
				SetSelection(ind,sstart);
				string str = SelectedText;
				int lenBefore = str.Length;
				str = str.Replace(StringTable.ReadStringAt3146Length4(), StringTable.ReadStringAt758Length2());
				// At the start of the text a leading '#' is stripped by hand, because that line
				// had no preceding character inside the block.
				if (isc && str.Length > 0 && '#' == str[0])
				{
					str = str.Substring(1);
				}
				SelectedText = str;
				// The length change is negative or zero here, shrinking the saved selection to
				// match the shortened text.
				savedSelectionLength += str.Length - lenBefore;

				ShiftSelection(ind);
			}
			RestoreSelection();
			return true;
		}

		// Private Methods 

		private void SaveSelection()
		{
			savedSelectionStart = SelectionStart;
			savedSelectionLength = SelectionLength;
		}
		private void RestoreSelection()
		{
			SelectionStart = savedSelectionStart;
			SelectionLength = savedSelectionLength;
		}
		private void ShiftSelection(int i)
		{
			if (i != 0)
			{
				// Post-increment and post-decrement: the control receives the old values, while
				// the saved copy moves one right and one shorter for RestoreSelection. For
				// example, a block saved as start 9 and length 23 becomes start 10 and length 22.
				// Nothing changes when i is 0.
				SelectionStart = savedSelectionStart++;
				SelectionLength = savedSelectionLength--;
			}
		}
		private int GetExtendedSelectionLength()
		{
			// n is the index just past the selection's end. The result is the distance from the
			// current line's first character to the end of n's line. For example, with the current
			// line at 20 and a selection of 10 from 25, n is 35. If n's line starts at 30 and is
			// 12 long, 7 characters remain, giving 35 - 20 + 7 = 22, which reaches index 42.
			int n = savedSelectionStart + savedSelectionLength;
			int r1 = GetLineFromCharIndex(n);
			int cn = GetFirstCharIndexFromLine(r1);
			int len = Lines[GetLineFromCharIndex(n)].Length;
			// n becomes the end's column within its line, and len becomes the number of characters
			// after that column on the same line.
			n = n - cn;
			len = len - n;
			int ss = savedSelectionLength + savedSelectionStart - GetFirstCharIndexOfCurrentLine() + len;
			return ss;
		}
		private void SetSelection(int i, int l)
		{
			// Keeps the control's selection and the saved copy in step, so later arithmetic on the
			// saved fields starts from what is actually selected.
			SelectionStart = i;
			SelectionLength = l;
			savedSelectionStart = i;
			savedSelectionLength = l;
		}
		#endregion Methods 
    }
}
