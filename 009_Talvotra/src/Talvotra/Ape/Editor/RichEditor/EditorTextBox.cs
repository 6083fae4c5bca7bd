/*
 * Renames CodeTextBox members for its callers: each property or method forwards to one inherited
 * member and adds nothing. Find is the exception, as it also selects the match, and so is
 * GotoLine, which turns a one-based line number into a caret position.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Popup;
using KeyRegistration;

namespace Talvotra.Ape.Editor.RichEditor
{
    /// <summary>
    /// Base of the .htaccess, httpd.conf and XML text boxes: the names these boxes, EditorTab and
    /// ServicePanel use, over CodeTextBox, which does the work (highlighting, undo, autocomplete).
    /// </summary>
    internal class EditorTextBox : CodeTextBox
    {
        protected bool _isDebuggerAllowed;

        public ArrayListWrapper2 Separators
        {
            get { return Tokens; }
        }

        public bool EnableHighlighting
        {
            get { return Highlighting; }
            set { Highlighting = value; }
        }

        /// <summary>True while the text equals what was last loaded or saved.</summary>
        public bool IsTextSaved
        {
            get { return IsModified; }
            set { IsModified = value; }
        }

        public void AddHighlightDescriptor(DescriptorRecognition recognition, string token, DescriptorType type, Color color, Font font, bool useForAutoComplete)
        {
            // The two overloads pass their arguments to TokenStyle's constructors in different
            // orders. Here color and font come before the type; in the overload with a close token
            // they come after the recognition. Keep each order when editing.
            Rules.Add2(new TokenStyle(token, color, font, type, recognition, useForAutoComplete));
        }

        public void AddHighlightDescriptor(DescriptorRecognition recognition, string token, DescriptorType type, string closeToken, Color color, Font font, bool useForAutoComplete)
        {
            Rules.Add2(new TokenStyle(token, closeToken, type, recognition, color, font, useForAutoComplete));
        }

        /// <summary>Selects the text found, as .NET's RichTextBox.Find does (Mono's does not).</summary>
        public new int Find(string str, int start, int end, RichTextBoxFinds options)
        {
            // Because this method is declared new rather than override, it runs only through an
            // EditorTextBox reference; calls through a base-class reference skip the selection.
            int index = base.Find(str, start, end, options);
            // A miss gives -1 and leaves the selection as it was.
            if (index >= 0)
                Select(index, str.Length);
            return index;
        }

        public void LoadText(string text)
        {
            SetText(text);
        }

        public void PostReHighLightMessage()
        {
            SuspendRefresh();
        }

        public void startTimer()
        {
            StartRefreshWait();
        }

        public string GetWordAtCursor()
        {
            return GetCurrentWord();
        }

        public void GotoLine(int line)
        {
            SelectionStart = GetFirstCharIndexFromLine(line - 1);
            SelectionLength = 0;
            ScrollToCaret();
        }

        public void ShowToolTip(string text, Color color, int timeInterval)
        {
            ShowTooltip(text, color, timeInterval);
        }

        public void MoveAutocompleteForm()
        {
            ResetCompletion();
        }

        public void LockRedrawing()
        {
            // Pairs with UnlockRedrawing, which calls RestoreViewState. In the same way, the
            // position from GetScrollPos can be passed back to SetScrollPos.
            SaveViewState();
        }

        public void UnlockRedrawing()
        {
            RestoreViewState();
        }

        public NativeMethods.NativePoint GetScrollPos()
        {
            return GetScrollPosition();
        }

        public void SetScrollPos(NativeMethods.NativePoint position)
        {
            SetScrollPosition(position);
        }
    }
}
