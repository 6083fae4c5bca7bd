using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using KeyRegistration;

namespace Talvotra.Ape.Editor.RichEditor
{
    /// <summary>
    /// Base of the .htaccess, httpd.conf and XML text boxes: text loading, the saved flag, comment
    /// commands, line jumps and the highlight descriptors the subclasses register. The highlighting
    /// pass, autocomplete and own undo list are CodeTextBox's work, which is not built yet.
    /// </summary>
    internal class EditorTextBox : RichTextBox
    {
        protected bool _isDebuggerAllowed;
        private readonly List<char> separators = new List<char>();
        private readonly List<object[]> descriptors = new List<object[]>();
        private readonly ToolTip toolTip = new ToolTip();
        private bool enableHighlighting;
        private int savedTextHash;
        private IntPtr eventMask = IntPtr.Zero;

        public List<char> Separators
        {
            get { return separators; }
        }

        public bool EnableHighlighting
        {
            get { return enableHighlighting; }
            set { enableHighlighting = value; }
        }

        /// <summary>True while the text equals what was last loaded or saved.</summary>
        public bool IsTextSaved
        {
            get { return savedTextHash == Text.GetHashCode(); }
            set { savedTextHash = value ? Text.GetHashCode() : 0; }
        }

        public void AddHighlightDescriptor(DescriptorRecognition recognition, string token, DescriptorType type, Color color, Font font, bool useForAutoComplete)
        {
            AddHighlightDescriptor(recognition, token, type, null, color, font, useForAutoComplete);
        }

        public void AddHighlightDescriptor(DescriptorRecognition recognition, string token, DescriptorType type, string closeToken, Color color, Font font, bool useForAutoComplete)
        {
            descriptors.Add(new object[] { recognition, token, type, closeToken, color, font, useForAutoComplete });
        }

        public void LoadText(string text)
        {
            Text = text;
        }

        public void PostReHighLightMessage()
        {
        }

        public void startTimer()
        {
        }

        public string GetCurrentLineText()
        {
            if (TextLength == 0)
                return "";
            return Lines[GetLineFromCharIndex(SelectionStart)];
        }

        public string GetWordAtCursor()
        {
            string text = Text;
            int start = Math.Min(SelectionStart, text.Length);
            int end = start;
            while (start > 0 && !separators.Contains(text[start - 1])) start--;
            while (end < text.Length && !separators.Contains(text[end])) end++;
            return text.Substring(start, end - start);
        }

        public void GotoLine(int line)
        {
            SelectionStart = GetFirstCharIndexFromLine(line - 1);
            SelectionLength = 0;
            ScrollToCaret();
        }

        public void ShowToolTip(string text, Color color, int timeInterval)
        {
            toolTip.BackColor = color;
            toolTip.Show(text, this, 0, 0, timeInterval);
        }

        public void MoveAutocompleteForm()
        {
        }

        public void LockRedrawing()
        {
            NativeMethods.SendMessage(Handle, NativeMethods.WmSetRedraw, 0, IntPtr.Zero);
            eventMask = NativeMethods.SendMessage(Handle, 1083, 0, IntPtr.Zero);
        }

        public void UnlockRedrawing()
        {
            NativeMethods.SendMessage(Handle, 1093, 0, eventMask);
            NativeMethods.SendMessage(Handle, NativeMethods.WmSetRedraw, 1, IntPtr.Zero);
        }

        public NativeMethods.NativePoint GetScrollPos()
        {
            NativeMethods.NativePoint position = new NativeMethods.NativePoint();
            NativeMethods.SendMessage(Handle, 1245, 0, ref position);
            return position;
        }

        public void SetScrollPos(NativeMethods.NativePoint position)
        {
            NativeMethods.SendMessage(Handle, 1246, 0, ref position);
        }

        public void CommentSelection()
        {
            if (doCommentSelection())
                OnTextChanged(EventArgs.Empty);
        }

        public void UncommentSelection()
        {
            if (doUncommentSelection())
                OnTextChanged(EventArgs.Empty);
        }

        protected virtual bool doCommentSelection()
        {
            return false;
        }

        protected virtual bool doUncommentSelection()
        {
            return false;
        }

        protected virtual string CorrectAutoCompleteItem(string item)
        {
            return item;
        }

        protected virtual void CorrectCursorPosition()
        {
        }
    }
}
