/*
 * An XML editor box that registers separators and highlight rules with its base class and comments
 * or uncomments the current line or the lines the selection touches. Each operation first saves
 * the caret in _selStart/_selLength. It then widens the selection to whole lines and replaces that
 * text with a version wrapped in, or stripped of, "<!-- " and " -->". Finally it shifts the saved
 * values by the change in length and restores them, so the caret stays over the same text. The two
 * fields only mean something within a single comment or uncomment call.
 */
using System.Drawing;

namespace Talvotra.Ape.Editor.RichEditor
{
    /// <summary>
    /// XML syntax highlighting textbox.
    /// </summary>
    internal class XmlEditorTextBox : EditorTextBox
    {
        int _selStart;
        int _selLength;

        /// <summary>
        /// Constructs new XmlEditorTextBox object
        /// </summary>
        public XmlEditorTextBox()
        {
            addXmlDescription();
            EnableHighlighting = true;
        }

        private void addXmlDescription()
        {
            Separators.Add(' ');
            Separators.Add('\r');
            Separators.Add('\n');
            Separators.Add('\t');
            Separators.Add('\"');
            Separators.Add('=');

            AddHighlightDescriptor(DescriptorRecognition.WholeWord
              , "<?xml", DescriptorType.ToCloseToken, "?>", Color.DarkRed, null, false);
            AddHighlightDescriptor(DescriptorRecognition.StartsWith
              , "<!--", DescriptorType.ToCloseToken, "-->", Color.Gray, null, false);
            AddHighlightDescriptor(DescriptorRecognition.Contains
               , "<", DescriptorType.Word, Color.Navy
               , new Font(Font, FontStyle.Bold), false);
            AddHighlightDescriptor(DescriptorRecognition.Contains
               , ">", DescriptorType.Word, Color.Navy
               , new Font(Font, FontStyle.Bold), false);
            AddHighlightDescriptor(DescriptorRecognition.Contains
               , "/>", DescriptorType.Word, Color.Navy
               , new Font(Font, FontStyle.Bold), false);
            // Matches a double-quoted run with no quote inside it, quotes included.
            AddHighlightDescriptor(DescriptorRecognition.RegEx
               , "(\"[^\"]*\")", DescriptorType.Word, Color.Blue, null, false);
        }
        
        /// <summary>
        /// Comment selected lines.
        /// </summary>
        protected override bool doCommentSelection()
        {
            // On an empty box, returns false before the selection is saved or changed.
            if (TextLength == 0)
                return false;

            SaveCursorPos();
            // With no selection, the whole line holding the caret is wrapped.
            if (_selLength == 0)
            {
                string curLine = Lines[GetLineFromCharIndex(_selStart)];
                string newLine = "<!-- " + curLine + " -->";
                SelectionStart = GetFirstCharIndexOfCurrentLine();
                SelectionLength = curLine.Length;
                SelectedText = newLine;
                // Moves the caret right by the 5 characters of "<!-- ". For example, column 3
                // becomes column 8.
                _selStart += 5;
            }
            else
            {
                // Moves the end back one character, so an end sitting just past a line break
                // counts on the line before it.
                _selLength--;
                int len = GetLinesSelection();
                int sel = GetFirstCharIndexFromLine(GetLineFromCharIndex(_selStart));
                SetSelections(sel, len);
                string s = SelectedText;
                int i = s.Length;
                s = "<!-- " + s + " -->";
                SelectedText = s;
                // The selection grows by the 9 added characters (5 + 4), so it still covers the
                // whole commented block.
                _selLength += s.Length - i;
            }
            RestoreCursorPos();

            return true;
        }

        /// <summary>
        /// Uncomment selected lines.
        /// </summary>
        protected override bool doUncommentSelection()
        {
            if (TextLength == 0)
                return false;

            bool res = false;
            SaveCursorPos();
            if (_selLength == 0)
            {
                string curLine = Lines[GetLineFromCharIndex(_selStart)];
                // Needs at least 9 characters with the markers exactly at the line's edges. Unlike
                // the multi-line path, nothing is trimmed here.
                if (curLine.Length >= "<!-- ".Length + " -->".Length && curLine.StartsWith("<!-- ") && curLine.EndsWith(" -->"))
                {
                    string s = curLine.Substring("<!-- ".Length, curLine.Length - "<!-- ".Length - " -->".Length);
                    int lineStart = GetFirstCharIndexOfCurrentLine();
                    SelectionStart = lineStart;
                    SelectionLength = curLine.Length;
                    SelectedText = s;
                    // Moves the caret back 5, clamped to the uncommented line. Example: lineStart
                    // 100, caret 102, s of length 10 gives max(100, 97) = 100, then min(110, 100)
                    // = 100.
                    _selStart = System.Math.Min(lineStart + s.Length, System.Math.Max(lineStart, _selStart - 5));
                    res = true;
                }
            }
            else
            {
                _selLength--;

                int len = GetLinesSelection();
                int sel = GetFirstCharIndexFromLine(GetLineFromCharIndex(_selStart));
                SetSelections(sel, len);

                string s = SelectedText;
                int i = s.Length;
                // Whitespace around the block is ignored when matching. On a match, that outer
                // whitespace is dropped together with the markers.
                string t = s.Trim();
                if (t.StartsWith("<!-- ") && t.EndsWith(" -->"))
                {
                    s = t.Substring("<!-- ".Length, t.Length - "<!-- ".Length - " -->".Length);
                    res = true;
                }
                
                // Without a match, s is still the original text, so it is written back unchanged
                // and res stays false.
                SelectedText = s;
                _selLength += s.Length - i;
            }
            RestoreCursorPos();
            
            return res;
        }

        /// <summary>
        /// Length from the start of the first selected line to the end of the line holding the
        /// selection end. Example: first line starts at 10, the end is 30 on a line starting at 25
        /// with 12 characters, so 7 remain and 30 - 10 + 7 = 27.
        /// </summary>
        private int GetLinesSelection()
        {
            int sel = (_selStart + _selLength);
            int l = GetLineFromCharIndex(sel);
            int pos = GetFirstCharIndexFromLine(l);
            int i = Lines[l].Length;
            sel -= pos;
            i -= sel;
            int res = (_selLength + _selStart) - GetFirstCharIndexFromLine(GetLineFromCharIndex(_selStart)) + i;
            return res;
        }

        private void SetSelections(int selStart, int selLen)
        {
            // Mono drops a selection whose end falls on the line of the old end at the start's
            // column, so the old selection is emptied first.
            SelectionLength = 0;
            SelectionStart = selStart;
            SelectionLength = selLen;
            // Keeps the saved values in step with the whole-line selection, so the later length
            // adjustment starts from it.
            _selStart = selStart;
            _selLength = selLen;
        }
        private void SaveCursorPos()
        {
            _selStart = SelectionStart;
            // The length is taken from SelectedText.Length.
            _selLength = SelectedText.Length;
        }
        private void RestoreCursorPos()
        {
            // The start is set before the length, so the length counts from the restored start.
            SelectionStart = _selStart;
            SelectionLength = _selLength;
        }

    }
}
