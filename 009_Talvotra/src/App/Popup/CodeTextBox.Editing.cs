using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using KeyRegistration;
using Talvotra.Ape.Editor.RichEditor;

namespace App.Popup
{
  /// <summary>
  /// The other half of CodeTextBox: the highlighting pass, the undo record and the completion list
  /// on each text change, the refresh message and the completion keys, and the completion insert.
  /// </summary>
  internal partial class CodeTextBox
  {
    /// <summary>
    /// Colours the text through the selection, as HighlightRegexRules does: each word takes the
    /// first rule it matches (whole word, starts with, contains), to the end of the word, the line
    /// or the close token; then the pattern rules run. Texts over HighlightLimit stay as they are.
    /// </summary>
    private void ApplyHighlighting()
    {
      string text = Text;
      if (text.Length > HighlightLimit)
        return;
      updating = true;
      ignoreTextChange = true;
      SaveViewState();
      NativeMethods.NativePoint scrollPosition = GetScrollPosition();
      int selectionStart = SelectionStart;
      // Mono's SelectionLength counts one more per line break than Select takes.
      int selectionLength = SelectedText.Length;
      SelectAll();
      SelectionColor = ForeColor;
      SelectionFont = Font;
      int position = 0;
      while (position < text.Length)
      {
        int end = text.IndexOfAny(WordSeparators, position);
        if (end < 0)
          end = text.Length;
        position = end == position ? position + 1 : HighlightWord(text, position, end);
      }
      HighlightRegexRules(text);
      Select(selectionStart, selectionLength);
      SetScrollPosition(scrollPosition);
      RestoreViewState();
      Invalidate();
      ignoreTextChange = false;
      updating = false;
    }

    /// <summary>
    /// Words are compared upper-cased. A "contains" rule colours the token inside the word and lets
    /// the next rules look at the same word. Returns where the scan goes on.
    /// </summary>
    private int HighlightWord(string text, int start, int end)
    {
      string word = text.Substring(start, end - start).ToUpperInvariant();
      for (int i = 0; i < rules.Count; i++)
      {
        TokenStyle style = rules[i];
        string token = style.Token.ToUpperInvariant();
        int from = start;
        if (style.Role == DescriptorRecognition.WholeWord ? word != token
            : style.Role == DescriptorRecognition.StartsWith ? !word.StartsWith(token, StringComparison.Ordinal)
            : style.Role != DescriptorRecognition.Contains || (from = word.IndexOf(token, StringComparison.Ordinal)) < 0)
          continue;
        if (style.Role == DescriptorRecognition.Contains)
        {
          ColorRange(style, start + from, start + from + token.Length);
          continue;
        }
        int to = end;
        if (style.DescriptorType == DescriptorType.ToEOL)
          to = text.IndexOf('\n', start);
        else if (style.DescriptorType == DescriptorType.ToCloseToken)
        {
          to = text.IndexOf(style.CloseToken, start + token.Length, StringComparison.OrdinalIgnoreCase);
          if (to >= 0)
            to += style.CloseToken.Length;
        }
        if (to < 0)
          to = text.Length;
        ColorRange(style, start, to);
        return Math.Max(to, end);
      }
      return end;
    }

    private void ColorRange(TokenStyle style, int from, int to)
    {
      Select(from, to - from);
      if (style.Color != Color.Transparent)
        SelectionColor = style.Color;
      if (style.Font != null)
        SelectionFont = style.Font;
    }

    private void AddColor(StringBuilder rtf, Color color, ref int colorIndex, Hashtable colors)
    {
      rtf.Append("\\red").Append(color.R).Append("\\green").Append(color.G).Append("\\blue").Append(color.B).Append(';');
      colors[color] = colorIndex++;
    }

    /// <summary>
    /// The word from the separator before position up to the separator at or after it.
    /// </summary>
    private string GetWordAt(string text, int position, out int start, out int end)
    {
      position = Math.Min(Math.Max(position, 0), text.Length);
      start = position > 0 ? text.LastIndexOfAny(WordSeparators, position - 1) + 1 : 0;
      end = text.IndexOfAny(WordSeparators, position);
      if (end < 0)
        end = text.Length;
      if (start > end)
        start = end;
      return text.Substring(start, end - start);
    }

    /// <summary>
    /// Shown at the lower right corner of the box, inside the scroll bars; not while the box is on
    /// no form (.NET then shows nothing, Mono's ToolTip.Show fails).
    /// </summary>
    public void ShowTooltip(string text, Color color, int duration)
    {
      if (FindForm() == null)
        return;
      toolTip.BackColor = color;
      using (Graphics graphics = Graphics.FromHwnd(Handle))
      {
        Size size = graphics.MeasureString(text, SystemFonts.StatusFont).ToSize();
        toolTip.Show(text, this, Width - size.Width - SystemInformation.VerticalScrollBarWidth - 8, Height - size.Height - SystemInformation.HorizontalScrollBarHeight - 8, duration);
      }
    }

    private void HideCompletion(bool resetNavigation)
    {
      if (resetNavigation)
        navigatingCompletion = false;
      HidePopup();
    }

    /// <summary>
    /// Lists the autocomplete tokens that start with the word being typed, under the caret.
    /// </summary>
    private void ShowCompletion()
    {
      int start;
      int end;
      string prefix = GetCompletionPrefix(Text, out start, out end);
      itemPicker.Items.Clear();
      for (int i = 0; i < rules.Count && prefix.Length > 0; i++)
      {
        string token = rules[i].Token;
        if (rules[i].UseForAutoComplete && token.Length > prefix.Length && token.ToUpperInvariant().StartsWith(prefix, StringComparison.Ordinal) && !itemPicker.Items.Contains(token))
          itemPicker.Items.Add(token);
      }
      if (itemPicker.Items.Count == 0)
      {
        HidePopup();
        return;
      }
      itemPicker.LoadItems();
      Point caret = PointToScreen(GetPositionFromCharIndex(start));
      itemPicker.Location = new Point(caret.X, caret.Y + Font.Height + 2);
      itemPicker.SelectedIndex = 0;
      ignoreLostFocus = true;
      itemPicker.Show();
      Focus();
      ignoreLostFocus = false;
      CompletionActive = true;
    }

    /// <summary>
    /// Puts the picked completion in place of the word being typed.
    /// </summary>
    internal void oy()
    {
      string item = itemPicker.SelectedText;
      if (item != null)
      {
        int start;
        int end;
        GetCompletionPrefix(Text, out start, out end);
        autoCompleteEnabled = false;
        ReplaceRange(start, end, CorrectAutoCompleteItem(item));
        autoCompleteEnabled = true;
        CorrectCursorPosition();
      }
      HideCompletion(true);
    }

    internal partial class Helper
    {
      /// <summary>
      /// A change the box makes itself (highlighting) is not passed on. Otherwise the state before
      /// the change goes to the front of the undo list and the redo states are dropped, unless Undo
      /// or Redo made the change, and typing in the focused box updates the completion list; the
      /// next refresh tick highlights again.
      /// </summary>
      internal static void TextChangedHandler(object target, EventArgs e)
      {
        CodeTextBox box = (CodeTextBox) target;
        if (box.ignoreTextChange)
          return;
        if (!box.undoRedoInProgress)
        {
          if (box.lastUndoEntry != null)
          {
            box.undoList.Insert(0, box.lastUndoEntry);
            box.TrimUndoList();
          }
          box.redoStack.Clear();
          box.lastUndoEntry = new UndoEntry(box.Rtf, box.GetScrollPosition(), box.SelectionStart);
          if (box.autoCompleteEnabled && box.Focused)
            box.ShowCompletion();
        }
        box.refreshPending = true;
        RaiseTextChanged(target, e);
      }

      /// <summary>
      /// Message 1025 highlights the text. While the completion list is shown, Up and Down move in
      /// it, Enter and Tab insert the pick (and the character they type is dropped), Escape closes it.
      /// </summary>
      internal static void WndProcHandler(object target, ref Message m)
      {
        CodeTextBox box = (CodeTextBox) target;
        if (m.Msg == ResumeRedrawMessage)
        {
          if (box.highlighting)
            box.ApplyHighlighting();
          return;
        }
        if (m.Msg == NativeMethods.WmChar && box.completionRequested)
        {
          box.completionRequested = false;
          if (ToIntFromPtr(m.WParam) == '\r' || ToIntFromPtr(m.WParam) == '\t')
            return;
        }
        if (m.Msg == NativeMethods.WmKeyDown && box.CompletionActive)
        {
          Keys key = (Keys) ToIntFromPtr(m.WParam);
          if (key == Keys.Up || key == Keys.Down)
          {
            int index = box.itemPicker.SelectedIndex + (key == Keys.Down ? 1 : -1);
            if (index >= 0 && index < box.itemPicker.Items.Count)
              box.itemPicker.SelectedIndex = index;
            box.navigatingCompletion = true;
            return;
          }
          if (key == Keys.Enter || key == Keys.Tab)
          {
            box.completionRequested = true;
            box.oy();
            return;
          }
          if (key == Keys.Escape)
          {
            box.HideCompletion(true);
            return;
          }
        }
        CallWndProc(target, ref m);
      }
    }
  }
}
