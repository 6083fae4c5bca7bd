/*
 * A RichTextBox subclass for editing code that colors text from a list of TokenStyle rules, can
 * assemble RTF from color, font and escaped-text pieces, and keeps its own undo list and redo
 * stack of RTF snapshots together with caret and scroll position. Overrides of the control's event
 * methods forward to static Helper handlers, which do their own work and then call back into
 * private Base* methods to reach the RichTextBox implementation. Operations that rewrite the text
 * wrap their work in SaveViewState and RestoreViewState and set the updating or undoRedoInProgress
 * flags, which the selection and scroll handlers check. A one-shot thread-pool wait that
 * re-registers itself about every 500 ms posts a message to the control's own window while a
 * refresh is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using KeyRegistration;

namespace App.Popup
{
  internal partial class CodeTextBox : RichTextBox
  {
    public const int MaxTextLength = 65535;
    public const int LargeBufferSize = 16384;
    /// <summary>
    /// StartRefreshWait passes the literal 500 rather than this constant; the two values are the
    /// same.
    /// </summary>
    protected const int RefreshIntervalMs = 500;
    protected const int LongDelayMs = 1000;
    public const int HighlightLimit = 9000;
    /// <summary>
    /// SuspendRefresh posts the literal 1025 to the control's own handle; it has the same value as
    /// this constant.
    /// </summary>
    protected const int ResumeRedrawMessage = 1025;
    /// <summary>
    /// tokens supplies the characters WordSeparators returns; rules holds the TokenStyle entries
    /// that HighlightRegexRules walks and that BuildColorTable scans for colors.
    /// </summary>
    private readonly ArrayListWrapper2 tokens;
    private readonly ArrayListWrapper rules;
    private bool autoHighlight;
    private bool autoCompleteEnabled;
    private bool highlighting;
    private bool smartTabs;
    private int undoLimit;
    /// <summary>
    /// Holds the hash of Text stored by the IsModified setter, or 0 after IsModified is set to
    /// false. Only the hash is kept, so two different texts whose hashes are equal look the same to
    /// the getter.
    /// </summary>
    private int savedTextHash;
    /// <summary>
    /// HidePopup sets this to false, but only when it actually hides a visible item picker.
    /// </summary>
    public bool CompletionActive;
    /// <summary>
    /// RehighlightText sets this for the whole rebuild; SelectionChangedHandler and VScrollHandler
    /// return early while it is true, so the clear-and-refill produces no tooltip and no forwarded
    /// scroll event.
    /// </summary>
    private bool updating;
    /// <summary>
    /// LostFocusHandler reads this; while it is true, losing focus leaves the item picker as it is.
    /// </summary>
    private bool ignoreLostFocus;
    /// <summary>
    /// Filled from tokens the first time WordSeparators is read and reused afterwards, so later
    /// changes to tokens do not show up in WordSeparators.
    /// </summary>
    private char[] wordSeparators;
    /// <summary>
    /// Built once in the constructor; GetCompletionPrefix keeps only capture group 1 of its match.
    /// </summary>
    private Regex wordPattern;
    private readonly ItemPickerForm itemPicker;
    private ToolTip toolTip;
    /// <summary>
    /// Newest entry sits at index 0: Undo reads and removes index 0 and Redo inserts there, so
    /// TrimUndoList drops entries from the old end. redoStack receives the current state on each
    /// Undo and gives it back on Redo.
    /// </summary>
    private readonly ArrayList undoList;
    private readonly Stack redoStack;
    /// <summary>
    /// Set during Undo and Redo; VScrollHandler does not raise the base scroll event while it is
    /// true, so restoring a scroll position produces no scroll notification.
    /// </summary>
    private bool undoRedoInProgress;
    /// <summary>
    /// Starts as an empty entry, is set to the entry that Undo restored, and SetText sets it to
    /// null when it replaces the text.
    /// </summary>
    private CodeTextBox.UndoEntry lastUndoEntry;
    /// <summary>
    /// CommentSelection and UncommentSelection set this to false just before they raise TextChanged
    /// themselves.
    /// </summary>
    private bool ignoreTextChange;
    /// <summary>
    /// Created unsignaled and reset again before every wait, so each wait that StartRefreshWait
    /// registers ends either when the event is signaled or after 500 ms.
    /// </summary>
    private readonly AutoResetEvent refreshEvent;
    /// <summary>
    /// Starts true. RefreshTimerCallback calls SuspendRefresh only while this is true, and
    /// SuspendRefresh clears it, so one message is posted each time the flag is set.
    /// </summary>
    private bool refreshPending;
    /// <summary>
    /// MouseDownHandler sets this to false before it hides the popup.
    /// </summary>
    private bool navigatingCompletion;
    private bool completionRequested;
    /// <summary>
    /// AddFontTableEntry appends font entries to this builder, which is kept apart from the RTF
    /// body that AppendFont writes into.
    /// </summary>
    private readonly StringBuilder fontTableBuilder;
    private readonly FontTable fontTable;
    /// <summary>
    /// Keyed by a rule's Token pattern, so HighlightRegexRules compiles each distinct pattern only
    /// once and reuses the Regex object on later passes.
    /// </summary>
    private readonly Dictionary<string, Regex> regexCache;
    /// <summary>
    /// KeyDownHandler sets this after it has handled Tab itself; KeyPressHandler then swallows the
    /// tab character that follows and clears the flag.
    /// </summary>
    private bool tabHandled;
    /// <summary>
    /// Holds the value returned by message 1083 in SaveViewState and is sent back with message 1093
    /// in RestoreViewState.
    /// </summary>
    private IntPtr eventMask;
    [DefaultValue(false), Category("Behavior")]
    public bool AutoHighlight
    {
      get
      {
        return autoHighlight;
      }
      set
      {
        autoHighlight = value;
      }
    }
    [DefaultValue(true), Category("Behavior")]
    public bool AutoCompleteEnabled
    {
      get
      {
        return autoCompleteEnabled;
      }
      set
      {
        autoCompleteEnabled = value;
      }
    }
    [DefaultValue(50), Category("Behavior")]
    public int UndoLimit
    {
      get
      {
        return undoLimit;
      }
      // The setter does not trim anything; the limit takes effect when TrimUndoList runs, as it
      // does inside Redo.
      set
      {
        undoLimit = value;
      }
    }
    [Category("Behavior")]
    public ArrayListWrapper2 Tokens
    {
      get
      {
        return tokens;
      }
    }
    /// <summary>
    /// Converts tokens with ToCharArray on the first read and returns the cached array on every
    /// read after that.
    /// </summary>
    protected char[] WordSeparators
    {
      get
      {
        if (wordSeparators == null)
          wordSeparators = tokens.ToCharArray();
        return wordSeparators;
      }
    }
    public ArrayListWrapper Rules
    {
      get
      {
        return rules;
      }
    }
    [DefaultValue(true)]
    public bool Highlighting
    {
      get
      {
        return highlighting;
      }
      // Setting true calls ApplyHighlighting. Setting false calls RehighlightText, which reloads
      // the plain text in the control's own color and font and so drops all coloring.
      set
      {
        highlighting = value;
        if (value)
          ApplyHighlighting();
        else
          RehighlightText();
      }
    }
    [DefaultValue(true)]
    public bool SmartTabs
    {
      get
      {
        return smartTabs;
      }
      set
      {
        smartTabs = value;
      }
    }
    /// <summary>
    /// The getter compares savedTextHash with the hash of the current Text. Setting true stores the
    /// hash of the current Text and setting false stores 0. For example, right after IsModified =
    /// true the getter returns true, and it keeps doing so until Text changes to a string with a
    /// different hash.
    /// </summary>
    public bool IsModified
    {
      get
      {
        return savedTextHash == Helper.HashOfObject(Helper.GetControlText(this));
      }
      set
      {
        if (value)
          savedTextHash = Helper.HashOfTextSnapshot(Helper.GetTextSnapshot(this));
        else
          savedTextHash = 0;
      }
    }
    /// <summary>
    /// Helper.SizeChangedHandler hides completion first and then raises the base SizeChanged event.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      Helper.SizeChangedHandler(this, e);
    }
    /// <summary>
    /// Goes through Helper.TextChangedHandler; BaseOnTextChanged is how a handler reaches the base
    /// event.
    /// </summary>
    protected override void OnTextChanged(EventArgs e)
    {
      Helper.TextChangedHandler(this, e);
    }
    /// <summary>
    /// Rebuilds the content as plain text. It reads caret, scroll position and text before calling
    /// Clear, because clearing and reassigning Text reset them. The selection color and font are
    /// set to the control's ForeColor and Font on the empty control so that the refilled text takes
    /// them on. The work runs between SaveViewState and RestoreViewState and is followed by
    /// Invalidate, and the updating flag keeps the selection and scroll handlers quiet throughout.
    /// </summary>
    public void RehighlightText()
    {
      updating = true;
      SaveViewState();
      NativeMethods.NativePoint scrollPosition = GetScrollPosition();
      int selectionStart = Helper.GetSelectionStart2(this);
      string text = Helper.GetControlText2(this);
      Helper.ClearTextBox(this);
      Helper.SetSelectionColor(this, Helper.GetForeColor(this));
      Helper.SetSelectionFont(this, Helper.GetFont(this));
      Helper.SetControlText(this, text);
      Helper.SetSelectionStart(this, selectionStart);
      this.SetScrollPosition(scrollPosition);
      RestoreViewState();
      Helper.InvalidateControl(this);
      updating = false;
    }
    /// <summary>
    /// Colors text in place through the selection. Only rules whose Role is RegEx are used. For
    /// every match, each capture group from 1 upward is selected and styled, while group 0, the
    /// whole match, never is, so a pattern without groups changes nothing. For example, a pattern
    /// (\w+)=(\d+) on "a=1" styles "a" and "1" but leaves "=" alone. The selection is left on the
    /// last styled group.
    /// </summary>
    private void HighlightRegexRules(string text)
    {
      TokenStyle style;
      Regex regex;
      MatchCollection matches;
      Match match;
      int group;
      System.Collections.IEnumerator ruleEnumerator = rules.GetEnumerator2();
      try
      {
        while (Helper.MoveNextEnumerator3(ruleEnumerator))
        {
          style = (TokenStyle) Helper.GetEnumeratorCurrent2(ruleEnumerator);
          if (style.Role == Talvotra.Ape.Editor.RichEditor.DescriptorRecognition.RegEx)
          {
            // Looks the pattern up first, so each distinct Token string is compiled only once
            // across all calls.
            if (!regexCache.TryGetValue(style.Token, out regex))
            {
              // Matching ignores case using the invariant culture, and Multiline lets ^ and $
              // match at every line break, not only at the ends of the whole text.
              regex = new Regex(style.Token, RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
              regexCache.Add(style.Token, regex);
            }
            matches = Helper.GetMatches(regex, text);
            System.Collections.IEnumerator matchEnumerator = Helper.GetMatchEnumerator(matches);
            try
            {
              while (Helper.MoveNextEnumerator2(matchEnumerator))
              {
                match = (Match) Helper.GetEnumeratorCurrent3(matchEnumerator);
                // A Groups count above 1 means the pattern has at least one capturing group,
                // because index 0 is always the whole match.
                if (Helper.GetGroupCount(Helper.GetMatchGroups(match)) > 1)
                {
                  for (group = 1; group < Helper.GetGroupCount2(Helper.GetMatchGroups4(match)); ++group)
                  {
                    // An optional group that did not take part in the match reports Index 0 and
                    // Length 0, which selects an empty range at the very start of the text.
                    Helper.SetSelectionStart3(this, Helper.GetCaptureIndex(Helper.GetGroup(Helper.GetMatchGroups2(match), group)));
                    Helper.SetSelectionLength2(this, Helper.GetCaptureLength(Helper.GetGroup2(Helper.GetMatchGroups3(match), group)));
                    // The color is applied only when the rule's color is not Transparent and the
                    // selected text is not already Gray, so gray text keeps its color no matter
                    // which rule matches it. The font below is applied regardless of the current
                    // color.
                    if (Helper.ColorsDiffer(style.Color, Helper.TransparentColor()) && Helper.ColorsDiffer2(Helper.GetSelectionColor(this), Helper.GrayColor()))
                      Helper.SetSelectionColor2(this, style.Color);
                    if (style.Font != null)
                      Helper.SetSelectionFont2(this, style.Font);
                  }
                }
              }
            }
            finally
            {
              // The finally block disposes the match enumerator only if it implements IDisposable,
              // and it runs even when a selection setter throws partway through.
              IDisposable matchDisposable = matchEnumerator as IDisposable;
              if (matchDisposable != null)
                Helper.DisposeObject2(matchDisposable);
            }
          }
        }
      }
      finally
      {
        IDisposable ruleDisposable = ruleEnumerator as IDisposable;
        if (ruleDisposable != null)
          Helper.DisposeObject3(ruleDisposable);
      }
    }
    /// <summary>
    /// Writes the color-table part of an RTF header and returns a map from Color to its table
    /// index. It appends a fixed prefix, then passes ForeColor and BackColor to AddColor, followed
    /// by each rule color not yet in the map, and then appends a fixed suffix. colorIndex starts at
    /// 1 and goes by reference into every AddColor call. ForeColor and BackColor are added without
    /// checking the map, and a rule color that repeats is skipped.
    /// </summary>
    private Hashtable BuildColorTable(StringBuilder rtf)
    {
      Helper.AppendString7(rtf, (string) StringTable.DecodeAt9462Len24());
      Hashtable colors = new Hashtable();
      int colorIndex = 1;
      this.AddColor(rtf, Helper.GetForeColor2(this), ref colorIndex, colors);
      this.AddColor(rtf, Helper.GetBackColor(this), ref colorIndex, colors);
      TokenStyle style;
      System.Collections.IEnumerator enumerator = rules.GetEnumerator2();
      try
      {
        while (Helper.MoveNextEnumerator4(enumerator))
        {
          style = (TokenStyle) Helper.GetEnumeratorCurrent4(enumerator);
          if (!Helper.HashtableContainsKey(colors, style.Color))
            this.AddColor(rtf, style.Color, ref colorIndex, colors);
        }
      }
      finally
      {
        IDisposable disposable = enumerator as IDisposable;
        if (disposable != null)
          Helper.DisposeObject4(disposable);
      }
      Helper.AppendString8(rtf, (string) StringTable.DecodeAt6896Len4());
      return colors;
    }
    /// <summary>
    /// Assigning Rtf replaces the whole content with the parsed header followed by the body, so
    /// both parts have to form a single RTF document.
    /// </summary>
    private void ApplyRtf(StringBuilder header, StringBuilder body)
    {
      string rtf = Helper.ConcatStrings(Helper.ToStringOf2(header), Helper.ToStringOf3(body));
      Helper.SetRtf(this, rtf);
    }
    /// <summary>
    /// A null font writes nothing. Fonts are matched by Name alone: an unknown name gets index
    /// fonts.Count and a new entry in fontTableBuilder, and a known name reuses its index. For
    /// example, fonts named X, Y and X again get indexes 0, 1 and 0. Two sizes or styles of the
    /// same family share one index, because size and codes are written separately. The reference is
    /// written as a fixed string, the index, another fixed string, and then the font's codes from
    /// fontTable.
    /// </summary>
    private void AppendFont(StringBuilder rtf, Font font, FontIndex fonts)
    {
      if (font == null)
        return;
      int fontIndex = fonts.Count;
      if (!fonts.TryGetValue(Helper.GetFontName(font), out fontIndex))
      {
        fontIndex = fonts.Count;
        CodeTextBox.AddFontTableEntry(this.fontTableBuilder, font, fonts);
      }
      Helper.AppendString10(Helper.AppendInt(Helper.AppendString9(rtf, (string) StringTable.DecodeAt8256Len4()), fontIndex), (string) StringTable.DecodeAt72Len2());
      Helper.AppendString11(rtf, this.fontTable.GetFontCodes(font));
    }
    /// <summary>
    /// Reads fonts.Count before adding, so the index written into the table and the one stored
    /// under the font's name are the same. AppendFont calls this only when the name is not yet in
    /// fonts.
    /// </summary>
    private static void AddFontTableEntry(StringBuilder table, Font font, FontIndex fonts)
    {
      int fontIndex = fonts.Count;
      Helper.AppendString12(table, (string) StringTable.ReadStringAt9090Length8());
      Helper.AppendString14(Helper.AppendInt2(Helper.AppendString13(table, (string) StringTable.ReadStringAt10778Length6()), fontIndex), (string) StringTable.DecodeAt8936Len10());
      Helper.AppendString17(Helper.AppendString16(Helper.AppendString15(table, (string) StringTable.DecodeAt8836Len22()), Helper.GetFontName2(font)), (string) StringTable.DecodeAt8480Len4());
      fonts.Add(Helper.GetFontName3(font), fontIndex);
    }
    /// <summary>
    /// Writes the control's own font, fore color and size, then a space. The size is cast to int
    /// before doubling, so an 11.5 pt font is written as 22, the same as 11 pt.
    /// </summary>
    private void AppendDefaultStyle(StringBuilder rtf, Hashtable colors, FontIndex fonts)
    {
      this.AppendFont(rtf, Helper.GetFont4(this), fonts);
      CodeTextBox.AppendForeColor(rtf, Helper.GetForeColor3(this), colors);
      CodeTextBox.AppendFontSize(rtf, (int) Helper.GetFontSize(Helper.GetFont5(this)));
      CodeTextBox.AppendSpace(rtf);
    }
    /// <summary>
    /// A Transparent rule color writes no color, so the text keeps whatever color came before. A
    /// null rule font writes no font or size. The closing space is always written.
    /// </summary>
    private void AppendTokenStyle(StringBuilder rtf, TokenStyle style, Hashtable colors, FontIndex fonts)
    {
      if (Helper.ColorsDiffer3(style.Color, Helper.TransparentColor2()))
        CodeTextBox.AppendForeColor(rtf, style.Color, colors);
      Font font = style.Font;
      if (font != null)
      {
        this.AppendFont(rtf, font, fonts);
        CodeTextBox.AppendFontSize(rtf, (int) Helper.GetFontSize2(font));
        Helper.AppendString18(rtf, this.fontTable.GetFontCodes(font));
      }
      CodeTextBox.AppendSpace(rtf);
    }
    /// <summary>
    /// Looks up the color's index in the map from BuildColorTable. A color missing from the map
    /// gives null from the Hashtable, and appending a null object adds nothing, so the color has to
    /// have been added to the table first.
    /// </summary>
    private static void AppendForeColor(StringBuilder rtf, Color color, Hashtable colors)
    {
      Helper.AppendObject(Helper.AppendString19(rtf, (string) StringTable.ReadStringAt8428Length6()), Helper.GetHashtableItem(colors, color));
    }
    /// <summary>
    /// Works like AppendForeColor, with a different fixed prefix.
    /// </summary>
    private void AppendBackColor(StringBuilder rtf, Color color, Hashtable colors)
    {
      Helper.AppendObject2(Helper.AppendString20(rtf, (string) StringTable.ReadStringAt8304Length6()), Helper.GetHashtableItem2(colors, color));
    }
    /// <summary>
    /// RTF font sizes are given in half-points, so the point size is doubled: 11 becomes 22.
    /// </summary>
    private static void AppendFontSize(StringBuilder rtf, int size)
    {
      Helper.AppendInt3(Helper.AppendString21(rtf, (string) StringTable.ReadStringAt8256Length6()), size * 2);
    }
    private static void AppendParagraphEnd(StringBuilder rtf)
    {
      Helper.AppendString22(rtf, (string) StringTable.ReadStringAt23950Length10());
    }
    /// <summary>
    /// Characters below 128, backslashes and braces among them, are copied unchanged. Every other
    /// character is written as a fixed prefix, its decimal UTF-16 code and a fixed suffix. For
    /// example, é (233) becomes prefix, 233, suffix.
    /// </summary>
    private static void AppendEscaped(StringBuilder rtf, string text)
    {
      string value = text;
      for (int index = 0; index < Helper.GetStringLength13(value); ++index)
      {
        char ch = Helper.GetCharAt2(value, index);
        if (ch < 128)
          Helper.AppendChar5(rtf, ch);
        else
          Helper.AppendString23(rtf, Helper.ConcatObjects(StringTable.ReadStringAt10614Length4(), (int) ch, StringTable.ReadSegment3336Len2()));
      }
    }
    /// <summary>
    /// In RTF a space ends the control word before it, so text that follows is not read as part of
    /// that word.
    /// </summary>
    private static void AppendSpace(StringBuilder rtf)
    {
      Helper.AppendChar6(rtf, ' ');
    }
    /// <summary>
    /// True while undoList has at least one entry.
    /// </summary>
    public bool CanUndo
    {
      get
      {
        return Helper.HasUndo(this);
      }
    }
    /// <summary>
    /// True while redoStack has at least one entry.
    /// </summary>
    public bool CanRedo
    {
      get
      {
        return Helper.HasRedo(this);
      }
    }
    /// <summary>
    /// Removes index undoLimit again and again, which drops the oldest entries, because the newest
    /// sit at index 0. For example, with a limit of 400 and 402 entries, index 400 is removed
    /// twice. A limit of 0 empties the list, and a negative limit makes RemoveAt throw.
    /// </summary>
    private void TrimUndoList()
    {
      while (Helper.GetArrayListCount3(undoList) > undoLimit)
        Helper.RemoveArrayListAt(undoList, undoLimit);
    }
    /// <summary>
    /// Pushes the current RTF, scroll position and caret onto the redo stack, then takes and
    /// removes the newest undo entry and loads it between SaveViewState and RestoreViewState. The
    /// caret is set before the scroll position, so the saved scroll position wins over any
    /// scrolling that setting the caret causes. The restored entry becomes lastUndoEntry.
    /// </summary>
    public void Undo()
    {
      if (!CanUndo)
        return;
      undoRedoInProgress = true;
      Helper.PushStack(redoStack, new CodeTextBox.UndoEntry(Helper.GetRtf3(this), GetScrollPosition(), Helper.GetSelectionStart4(this)));
      CodeTextBox.UndoEntry entry = (CodeTextBox.UndoEntry) Helper.GetArrayListItem(undoList, 0);
      Helper.RemoveArrayListAt2(undoList, 0);
      SaveViewState();
      Helper.SetRtf2(this, entry.Text);
      Helper.SetSelectionStart5(this, entry.CursorPosition);
      this.SetScrollPosition(entry.ScrollPosition);
      RestoreViewState();
      Helper.InvalidateControl3(this);
      lastUndoEntry = entry;
      undoRedoInProgress = false;
    }
    /// <summary>
    /// The reverse of Undo: the current state goes to index 0 of the undo list and is trimmed to
    /// undoLimit before the top redo entry is popped and loaded. At the limit, that trim drops the
    /// oldest undo entry. Unlike Undo, this leaves lastUndoEntry unchanged.
    /// </summary>
    public void Redo()
    {
      if (!CanRedo)
        return;
      undoRedoInProgress = true;
      Helper.InsertArrayList2(undoList, 0, new CodeTextBox.UndoEntry(Helper.GetRtf4(this), GetScrollPosition(), Helper.GetSelectionStart6(this)));
      this.TrimUndoList();
      CodeTextBox.UndoEntry entry = (CodeTextBox.UndoEntry) Helper.PopStack(redoStack);
      SaveViewState();
      Helper.SetRtf3(this, entry.Text);
      Helper.SetSelectionStart7(this, entry.CursorPosition);
      this.SetScrollPosition(entry.ScrollPosition);
      RestoreViewState();
      Helper.InvalidateControl4(this);
      undoRedoInProgress = false;
    }
    /// <summary>
    /// Finds the word ending just before the caret. The position is caret minus one, clamped to 0
    /// when the caret is at the start. The word from GetWordAt is upper-cased with the invariant
    /// culture. If wordPattern matches, only group 1 is kept and start is moved so that start..end
    /// covers just that part. For example, with end 10 and group 1 "AB", start becomes 8. Without a
    /// match, start and end stay as GetWordAt set them.
    /// </summary>
    private string GetCompletionPrefix(string text, out int start, out int end)
    {
      int position = Helper.GetSelectionStart8(this) - 1;
      if (position < 0)
        position = 0;
      string word = Helper.ToUpperString5(this.GetWordAt(text, position, out start, out end));
      if (!Helper.IsNullOrEmptyString2(word) && Helper.IsRegexMatch(wordPattern, word))
      {
        word = Helper.GetCaptureValue(Helper.GetGroup3(Helper.GetMatchGroups5(Helper.RegexMatch(wordPattern, word)), 1));
        start = end - Helper.GetStringLength14(word);
      }
      return word;
    }
    /// <summary>
    /// Requires end &gt;= start, because a negative SelectionLength throws. After the replacement,
    /// the caret moves to the end of whatever is selected and the selection is collapsed, so typing
    /// continues after the inserted text.
    /// </summary>
    private void ReplaceRange(int start, int end, string replacement)
    {
      Helper.SetSelectionStart8(this, start);
      Helper.SetSelectionLength22(this, end - start);
      Helper.SetSelectedText(this, replacement);
      Helper.SetSelectionStart10(this, Helper.GetSelectionStart9(this) + Helper.GetSelectionLength2(this));
      Helper.SetSelectionLength3(this, 0);
    }
    /// <summary>
    /// By default returns the item unchanged through Helper.CorrectItem; subclasses may override it
    /// to adjust an item.
    /// </summary>
    protected virtual string CorrectAutoCompleteItem(string item)
    {
      return Helper.CorrectItem(this, item);
    }
    /// <summary>
    /// By default does nothing; it is a virtual hook for subclasses.
    /// </summary>
    protected virtual void CorrectCursorPosition()
    {
      Helper.NoOp(this);
    }
    /// <summary>
    /// Does nothing while the picker is hidden, so CompletionActive is cleared only when a visible
    /// picker is actually hidden.
    /// </summary>
    private void HidePopup()
    {
      if (!Helper.GetVisible(itemPicker))
        return;
      Helper.SetVisible(itemPicker, false);
      CompletionActive = false;
    }
    /// <summary>
    /// Sends message 1245 with a point passed by reference, which the control fills in. Reading
    /// Handle creates the window handle if it does not exist yet.
    /// </summary>
    internal NativeMethods.NativePoint GetScrollPosition()
    {
      NativeMethods.NativePoint position;
      position = new NativeMethods.NativePoint();
      NativeMethods.SendMessage(Helper.GetHandle2(this), 1245, 0, ref position);
      return position;
    }
    /// <summary>
    /// Sends message 1246 with the point. RehighlightText, Undo and Redo each pair it with an
    /// earlier GetScrollPosition.
    /// </summary>
    internal void SetScrollPosition(NativeMethods.NativePoint position)
    {
      NativeMethods.SendMessage(Helper.GetHandle3(this), 1246, 0, ref position);
    }
    /// <summary>
    /// Helper.VScrollHandler drops the event during Undo, Redo and RehighlightText.
    /// </summary>
    protected override void OnVScroll(EventArgs e)
    {
      Helper.VScrollHandler(this, e);
    }
    /// <summary>
    /// Helper.MouseDownHandler hides the popup before raising the base event.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      Helper.MouseDownHandler(this, e);
    }
    /// <summary>
    /// Every window message goes through Helper.WndProcHandler; BaseWndProc gives it a way back to
    /// the default processing.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      Helper.WndProcHandler(this, ref m);
    }
    /// <summary>
    /// Helper.LostFocusHandler may hide the popup and always raises the base event afterwards.
    /// </summary>
    protected override void OnLostFocus(EventArgs e)
    {
      Helper.LostFocusHandler(this, e);
    }
    /// <summary>
    /// This method and the Base* methods after it let the static Helper handlers reach the
    /// RichTextBox implementations, which only instance code can call through base.
    /// </summary>
    private void BaseOnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
    }
    private void BaseOnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
    }
    private void BaseOnVScroll(EventArgs e)
    {
      base.OnVScroll(e);
    }
    private void BaseOnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
    }
    private void BaseWndProc(ref Message m)
    {
      base.WndProc(ref m);
    }
    private void BaseOnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);
    }
    /// <summary>
    /// Fields are set before InitializeEditor, which sets the font and hooks the handlers, and the
    /// item picker is created last with this control as its argument. lastUndoEntry starts as an
    /// empty entry rather than null, and refreshPending starts true so the first timer tick posts a
    /// message. CheckForIllegalCrossThreadCalls is a static property and affects every control in
    /// the process.
    /// </summary>
    public CodeTextBox()
    {
      this.tokens = new ArrayListWrapper2();
      this.rules = new ArrayListWrapper();
      this.autoCompleteEnabled = true;
      this.smartTabs = true;
      this.undoLimit = 400;
      this.wordPattern = new Regex((string) StringTable.ReadStringAt7420Length26(), RegexOptions.Singleline | RegexOptions.Compiled);
      this.undoList = new ArrayList();
      this.redoStack = new Stack();
      this.lastUndoEntry = new CodeTextBox.UndoEntry("", new NativeMethods.NativePoint(), 0);
      this.refreshEvent = new AutoResetEvent(false);
      this.refreshPending = true;
      this.fontTableBuilder = new StringBuilder();
      this.fontTable = new FontTable();
      this.regexCache = new Dictionary<string, Regex>();
      this.eventMask = IntPtr.Zero;
      this.InitializeEditor();
      Control.CheckForIllegalCrossThreadCalls = false;
      this.itemPicker = new ItemPickerForm(this);
    }
    /// <summary>
    /// Resets the event and registers a one-shot wait of 500 ms. RefreshTimerCallback calls this
    /// method again, so the waits form a repeating tick. Each outside call starts one more chain,
    /// so calling it twice gives two ticks per interval. The RegisteredWaitHandle it gets back is
    /// not kept.
    /// </summary>
    public void StartRefreshWait()
    {
      Helper.ResetEvent(refreshEvent);
      Helper.RegisterWait((WaitHandle) refreshEvent, new WaitOrTimerCallback(this.RefreshTimerCallback), this, 500, true);
    }
    /// <summary>
    /// Runs on a thread-pool thread, not on the UI thread.
    /// </summary>
    private void RefreshTimerCallback(object state, bool timedOut)
    {
      // A disposed control ends the tick: under Mono each armed wait holds a thread-pool thread.
      if (this.IsDisposed || this.Disposing)
        return;
      if (this.refreshPending)
        this.SuspendRefresh();
      this.StartRefreshWait();
    }
    /// <summary>
    /// PostMessage queues message 1025 for the control's window and returns without waiting for it
    /// to be handled. refreshPending is cleared only after the post.
    /// </summary>
    public void SuspendRefresh()
    {
      NativeMethods.PostMessage(Helper.GetHandle4(this), 1025, 0, (string) null);
      this.refreshPending = false;
    }
    /// <summary>
    /// Null, or text equal to the current Text under ordinal comparison, changes nothing and raises
    /// no TextChanged. Any other text clears lastUndoEntry and assigns Text, which raises
    /// TextChanged through the OnTextChanged override.
    /// </summary>
    public void SetText(string text)
    {
      if (text == null || Helper.StringEquals(text, Helper.GetControlText9(this)))
        return;
      this.lastUndoEntry = (CodeTextBox.UndoEntry) null;
      Helper.SetControlText2(this, text);
    }
    /// <summary>
    /// Turns off word wrap and URL detection, shows both scroll bars and sets an 11 pt font taken
    /// from the string table. The loop below replaces it with the first installed family whose name
    /// equals a second string-table name exactly, case included. The tooltip is set up to show even
    /// when the form is inactive, and the selection and key handlers are attached. Layout is
    /// suspended around all of this and resumed without an immediate layout pass.
    /// </summary>
    private void InitializeEditor()
    {
      Helper.SuspendControlLayout(this);
      Helper.SetWordWrap(this, false);
      Helper.SetScrollBars(this, RichTextBoxScrollBars.Both);
      Helper.SetDetectUrls(this, false);
      Helper.SetFont(this, new Font((string) StringTable.ReadSegment7094Len22(), 11f));
      InstalledFontCollection installedFonts = new InstalledFontCollection();
      foreach (FontFamily family in Helper.GetFontFamilies(installedFonts))
      {
        if (Helper.StringEquals2(Helper.GetFamilyName(family), (string) StringTable.ReadSegment21696Len16()))
        {
          Helper.SetFont2(this, new Font(family, 11f));
          break;
        }
      }
      Helper.SetHideSelection(this, false);
      this.toolTip = new ToolTip();
      Helper.SetUseAnimation(this.toolTip, true);
      Helper.SetUseFading(this.toolTip, true);
      Helper.SetShowAlways(this.toolTip, true);
      Helper.SetToolTipBackColor(this.toolTip, Helper.ColorFromArgb(240, 240, 240));
      Helper.AddSelectionChanged(this, new EventHandler(this.SelectionChangedHandler));
      Helper.AddKeyDown(this, new KeyEventHandler(this.KeyDownHandler));
      Helper.AddKeyPress(this, new KeyPressEventHandler(this.KeyPressHandler));
      Helper.ResumeLayout4(this, false);
    }
    /// <summary>
    /// Swallows only the tab character that follows a Tab that KeyDownHandler handled, then clears
    /// the flag so the next tab is typed normally.
    /// </summary>
    private void KeyPressHandler(object sender, KeyPressEventArgs e)
    {
      if (Helper.GetKeyChar(e) != '\t' || !this.tabHandled)
        return;
      Helper.SetHandled(e, true);
      this.tabHandled = false;
    }
    /// <summary>
    /// Acts only on a non-empty selection and on KeyData exactly equal to Tab or Shift+Tab. Because
    /// KeyData includes modifiers, Ctrl+Tab is not handled. The original start is saved first. When
    /// possible the selection start is moved back one character, then one string-table string is
    /// replaced by another throughout the selected text (the other way round for Shift+Tab). The
    /// new text is written back, and the selection is restored from the saved start with the new
    /// length.
    /// </summary>
    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      if (Helper.GetSelectionLength4(this) <= 0)
        return;
      bool indent = Helper.GetKeyData(e) == Keys.Tab;
      bool outdent = Helper.GetKeyData2(e) == (Keys.Shift | Keys.Tab);
      if (!outdent && !indent)
        return;
      int selectionStart = Helper.GetSelectionStart15(this);
      if (Helper.GetSelectionStart16(this) > 0)
        Helper.SetSelectionStart13(this, Helper.GetSelectionStart17(this) - 1);
      string selected = Helper.GetSelectedText(this);
      selected = indent ? Helper.ReplaceString4(selected, (string) StringTable.ReadStringAt758Length2(), (string) StringTable.ReadStringAt6898Length4()) : Helper.ReplaceString5(selected, (string) StringTable.ReadStringAt6898Length4(), (string) StringTable.ReadStringAt758Length2());
      Helper.SetSelectedText2(this, selected);
      Helper.SetHandled2(e, true);
      this.tabHandled = true;
      Helper.SetSelectionStart14(this, selectionStart);
      Helper.SetSelectionLength5(this, Helper.GetStringLength26(selected));
    }
    private void SelectionChangedHandler(object sender, EventArgs e)
    {
      if (this.updating)
        return;
      this.ShowTooltip(Helper.FormatString((string) StringTable.ReadStringAt6830Length18(), (Helper.GetLineFromChar(this, Helper.GetSelectionStart18(this)) + 1), (Helper.GetSelectionStart19(this) - Helper.GetFirstCharIndexOfLine(this) + 1)));
    }
    /// <summary>
    /// Uses a light gray background of 240, 240, 240 and a display time of 3000 ms.
    /// </summary>
    public void ShowTooltip(string text)
    {
      this.ShowTooltip(text, Helper.ColorFromArgb2(240, 240, 240), 3000);
    }
    /// <summary>
    /// Uses the caret position itself, without the one-character step back that GetCompletionPrefix
    /// takes, and discards the word bounds.
    /// </summary>
    public string GetCurrentWord()
    {
      int start;
      int end;
      return this.GetWordAt(Helper.GetControlText10(this), Helper.GetSelectionStart20(this), out start, out end);
    }
    /// <summary>
    /// An empty control returns an empty string. Otherwise the caret's line index is used as an
    /// index into Lines.
    /// </summary>
    public string GetCurrentLineText()
    {
      if (Helper.GetTextLength(this) == 0)
        return "";
      return Helper.GetLines(this)[Helper.GetLineFromChar2(this, Helper.GetSelectionStart21(this))];
    }
    public void ResetCompletion()
    {
      this.HideCompletion(true);
    }
    /// <summary>
    /// Sends message 11 with 0, then message 1083, and keeps its result in eventMask. Calls must be
    /// paired with RestoreViewState; a second Save before the Restore overwrites the stored value.
    /// </summary>
    public void SaveViewState()
    {
      this.eventMask = Helper.ZeroPtr2();
      NativeMethods.SendMessage(Helper.GetHandle7(this), 11, 0, Helper.ZeroPtr3());
      this.eventMask = NativeMethods.SendMessage(Helper.GetHandle8(this), 1083, 0, Helper.ZeroPtr4());
    }
    /// <summary>
    /// Sends the stored value back with message 1093, then sends message 11 with 1. Callers
    /// invalidate the control afterwards so that it repaints.
    /// </summary>
    public void RestoreViewState()
    {
      NativeMethods.SendMessage(Helper.GetHandle9(this), 1093, 0, this.eventMask);
      NativeMethods.SendMessage(Helper.GetHandle10(this), 11, 1, Helper.ZeroPtr5());
    }
    /// <summary>
    /// Raises TextChanged only when doCommentSelection reports a change. It goes through the
    /// OnTextChanged override with null event arguments, so handlers receive null for e.
    /// </summary>
    public void CommentSelection()
    {
      if (!this.doCommentSelection())
        return;
      this.ignoreTextChange = false;
      Helper.RaiseTextChanged2(this, (EventArgs) null);
    }
    /// <summary>
    /// Works like CommentSelection but for doUncommentSelection.
    /// </summary>
    public void UncommentSelection()
    {
      if (!this.doUncommentSelection())
        return;
      this.ignoreTextChange = false;
      Helper.RaiseTextChanged3(this, (EventArgs) null);
    }
    /// <summary>
    /// The default returns false, so CommentSelection does nothing unless a subclass overrides this
    /// and returns true after changing the text.
    /// </summary>
    protected virtual bool doCommentSelection()
    {
      return Helper.CommentNotSupported(this);
    }
    protected virtual bool doUncommentSelection()
    {
      return Helper.UncommentNotSupported(this);
    }
    /// <summary>
    /// An immutable snapshot of one editor state: the RTF, the scroll position and the caret index,
    /// all set once by the constructor.
    /// </summary>
    private class UndoEntry
    {
      public readonly NativeMethods.NativePoint ScrollPosition;
      public readonly int CursorPosition;
      public readonly string Text;

      public UndoEntry(string text, NativeMethods.NativePoint scrollPos, int cursorLoc)
      {
        this.Text = text;
        this.ScrollPosition = scrollPos;
        this.CursorPosition = cursorLoc;
      }
    }
    internal partial class Helper
    {
      /// <summary>
      /// Like every Helper member below, this casts an untyped target to the type it needs and
      /// forwards a single member access, so passing the wrong type fails with an
      /// InvalidCastException at the cast.
      /// </summary>
      internal static string GetControlText(object target)
      {
        return ((Control) target).Text;
      }
      /// <summary>
      /// String hash codes are not guaranteed to stay the same between runs, so a stored
      /// savedTextHash is only meaningful within the current process.
      /// </summary>
      internal static int HashOfObject(object target)
      {
        return target.GetHashCode();
      }
      internal static string GetTextSnapshot(object target)
      {
        return ((Control) target).Text;
      }
      internal static int HashOfTextSnapshot(object target)
      {
        return target.GetHashCode();
      }
      /// <summary>
      /// Reaches base.OnSizeChanged through the private instance method, skipping the override.
      /// </summary>
      internal static void RaiseSizeChanged(object target, EventArgs e)
      {
        ((CodeTextBox) target).BaseOnSizeChanged(e);
      }
      internal static int GetStringCollectionCount(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static void ClearStack(object target)
      {
        ((Stack) target).Clear();
      }
      internal static int GetArrayListCount(object target)
      {
        return ((ArrayList) target).Count;
      }
      internal static void InsertArrayList(object target, int index, object value)
      {
        ((ArrayList) target).Insert(index, value);
      }
      internal static int GetStringLength(object target)
      {
        return ((string) target).Length;
      }
      internal static string GetRtf(object target)
      {
        return ((RichTextBox) target).Rtf;
      }
      internal static int GetStringLength2(object target)
      {
        return ((string) target).Length;
      }
      internal static string GetRtf2(object target)
      {
        return ((RichTextBox) target).Rtf;
      }
      internal static int GetSelectionStart(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetStringCollectionCount2(object target)
      {
        return ((StringCollection) target).Count;
      }
      /// <summary>
      /// Reaches the base implementation directly, unlike RaiseTextChanged2 and RaiseTextChanged3,
      /// which go through the override and so through TextChangedHandler.
      /// </summary>
      internal static void RaiseTextChanged(object target, EventArgs e)
      {
        ((CodeTextBox) target).BaseOnTextChanged(e);
      }
      internal static int GetSelectionStart2(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static string GetControlText2(object target)
      {
        return ((Control) target).Text;
      }
      internal static void ClearTextBox(object target)
      {
        ((TextBoxBase) target).Clear();
      }
      internal static Color GetForeColor(object target)
      {
        return ((Control) target).ForeColor;
      }
      internal static void SetSelectionColor(object target, Color value)
      {
        ((RichTextBox) target).SelectionColor = value;
      }
      internal static Font GetFont(object target)
      {
        return ((Control) target).Font;
      }
      internal static void SetSelectionFont(object target, Font value)
      {
        ((RichTextBox) target).SelectionFont = value;
      }
      internal static void SetControlText(object target, string value)
      {
        ((Control) target).Text = value;
      }
      internal static void SetSelectionStart(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static void InvalidateControl(object target)
      {
        ((Control) target).Invalidate();
      }
      internal static void SetStringBuilderLength(object target, int value)
      {
        ((StringBuilder) target).Length = value;
      }
      internal static int GetSelectionStart3(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetSelectionLength(object target)
      {
        return ((TextBoxBase) target).SelectionLength;
      }
      internal static StringBuilder AppendString(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString2(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static Font GetFont2(object target)
      {
        return ((Control) target).Font;
      }
      internal static Font GetFont3(object target)
      {
        return ((Control) target).Font;
      }
      internal static StringBuilder AppendString3(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendChar(object target, char value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static string GetControlText3(object target)
      {
        return ((Control) target).Text;
      }
      internal static string ReplaceString(object target, string oldValue, string newValue)
      {
        return ((string) target).Replace(oldValue, newValue);
      }
      internal static string ReplaceString2(object target, string oldValue, string newValue)
      {
        return ((string) target).Replace(oldValue, newValue);
      }
      internal static string ReplaceString3(object target, string oldValue, string newValue)
      {
        return ((string) target).Replace(oldValue, newValue);
      }
      internal static string[] SplitString(object target, char[] separators)
      {
        return ((string) target).Split(separators);
      }
      internal static string ToUpperString(object target)
      {
        // Upper-casing with the invariant culture gives the same result on every system locale.
        return ((string) target).ToUpperInvariant();
      }
      internal static string[] SplitString2(object target, char[] separators)
      {
        return ((string) target).Split(separators);
      }
      internal static string[] SplitString3(object target, char[] separators)
      {
        return ((string) target).Split(separators);
      }
      internal static char GetCharAt(object target, int index)
      {
        return ((string) target)[index];
      }
      internal static StringBuilder AppendChar2(object target, char value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static bool IsNullOrEmptyString(string value)
      {
        return string.IsNullOrEmpty(value);
      }
      internal static object GetEnumeratorCurrent(object target)
      {
        return ((IEnumerator) target).Current;
      }
      internal static string ToUpperString2(object target)
      {
        return ((string) target).ToUpperInvariant();
      }
      internal static bool AreEqualStrings(string first, string second)
      {
        return first == second;
      }
      internal static bool StartsWithString(object target, string value)
      {
        return ((string) target).StartsWith(value);
      }
      internal static int IndexOfString(object target, string value)
      {
        return ((string) target).IndexOf(value);
      }
      internal static StringBuilder AppendChar3(object target, char value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static int GetStringLength3(object target)
      {
        return ((string) target).Length;
      }
      internal static string SubstringOf(object target, int start, int length)
      {
        return ((string) target).Substring(start, length);
      }
      internal static int GetStringLength4(object target)
      {
        return ((string) target).Length;
      }
      internal static string ToUpperString3(object target)
      {
        return ((string) target).ToUpperInvariant();
      }
      internal static string RemoveFromString(object target, int start, int count)
      {
        return ((string) target).Remove(start, count);
      }
      internal static int GetStringLength5(object target)
      {
        return ((string) target).Length;
      }
      internal static void SetStringBuilderLength2(object target, int value)
      {
        ((StringBuilder) target).Length = value;
      }
      internal static int GetStringLength6(object target)
      {
        return ((string) target).Length;
      }
      internal static string RemoveFromString2(object target, int start, int count)
      {
        return ((string) target).Remove(start, count);
      }
      internal static StringBuilder AppendString4(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static int GetStringLength7(object target)
      {
        return ((string) target).Length;
      }
      internal static int IndexOfFrom(object target, string value, int start)
      {
        return ((string) target).IndexOf(value, start);
      }
      internal static int IndexOfFrom2(object target, string value, int start)
      {
        return ((string) target).IndexOf(value, start);
      }
      internal static int GetStringLength8(object target)
      {
        return ((string) target).Length;
      }
      internal static string SubstringOf2(object target, int start, int length)
      {
        return ((string) target).Substring(start, length);
      }
      internal static StringBuilder AppendString5(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static int GetStringLength9(object target)
      {
        return ((string) target).Length;
      }
      internal static string RemoveFromString3(object target, int start, int count)
      {
        return ((string) target).Remove(start, count);
      }
      internal static string ToUpperString4(object target)
      {
        return ((string) target).ToUpperInvariant();
      }
      internal static string[] SplitString4(object target, char[] separators)
      {
        return ((string) target).Split(separators);
      }
      internal static string[] SplitString5(object target, char[] separators)
      {
        return ((string) target).Split(separators);
      }
      internal static string ToStringOf(object target)
      {
        return target.ToString();
      }
      internal static StringBuilder AppendChar4(object target, char value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static bool MoveNextEnumerator(object target)
      {
        return ((IEnumerator) target).MoveNext();
      }
      internal static void DisposeObject(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static int GetStringLength10(object target)
      {
        return ((string) target).Length;
      }
      internal static string SubstringOf3(object target, int start, int length)
      {
        return ((string) target).Substring(start, length);
      }
      internal static int GetStringLength11(object target)
      {
        return ((string) target).Length;
      }
      internal static int GetStringLength12(object target)
      {
        return ((string) target).Length;
      }
      internal static StringBuilder AppendString6(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static void SetSelectionStart2(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static void SetSelectionLength(object target, int value)
      {
        ((TextBoxBase) target).SelectionLength = value;
      }
      internal static void InvalidateControl2(object target)
      {
        ((Control) target).Invalidate();
      }
      internal static object GetEnumeratorCurrent2(object target)
      {
        return ((IEnumerator) target).Current;
      }
      /// <summary>
      /// Matches are found lazily as the returned collection is enumerated.
      /// </summary>
      internal static MatchCollection GetMatches(object target, string input)
      {
        return ((Regex) target).Matches(input);
      }
      internal static IEnumerator GetMatchEnumerator(object target)
      {
        return ((MatchCollection) target).GetEnumerator();
      }
      internal static object GetEnumeratorCurrent3(object target)
      {
        return ((IEnumerator) target).Current;
      }
      internal static GroupCollection GetMatchGroups(object target)
      {
        return ((Match) target).Groups;
      }
      internal static int GetGroupCount(object target)
      {
        return ((GroupCollection) target).Count;
      }
      internal static GroupCollection GetMatchGroups2(object target)
      {
        return ((Match) target).Groups;
      }
      /// <summary>
      /// An index past the number of groups gives a group that did not succeed rather than
      /// throwing.
      /// </summary>
      internal static Group GetGroup(object target, int index)
      {
        return ((GroupCollection) target)[index];
      }
      internal static int GetCaptureIndex(object target)
      {
        return ((Capture) target).Index;
      }
      internal static void SetSelectionStart3(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static GroupCollection GetMatchGroups3(object target)
      {
        return ((Match) target).Groups;
      }
      internal static Group GetGroup2(object target, int index)
      {
        return ((GroupCollection) target)[index];
      }
      internal static int GetCaptureLength(object target)
      {
        return ((Capture) target).Length;
      }
      internal static void SetSelectionLength2(object target, int value)
      {
        ((TextBoxBase) target).SelectionLength = value;
      }
      internal static Color TransparentColor()
      {
        return Color.Transparent;
      }
      internal static bool ColorsDiffer(Color first, Color second)
      {
        return first != second;
      }
      internal static Color GetSelectionColor(object target)
      {
        return ((RichTextBox) target).SelectionColor;
      }
      internal static Color GrayColor()
      {
        return Color.Gray;
      }
      internal static bool ColorsDiffer2(Color first, Color second)
      {
        return first != second;
      }
      internal static void SetSelectionColor2(object target, Color value)
      {
        ((RichTextBox) target).SelectionColor = value;
      }
      internal static void SetSelectionFont2(object target, Font value)
      {
        ((RichTextBox) target).SelectionFont = value;
      }
      internal static GroupCollection GetMatchGroups4(object target)
      {
        return ((Match) target).Groups;
      }
      internal static int GetGroupCount2(object target)
      {
        return ((GroupCollection) target).Count;
      }
      internal static bool MoveNextEnumerator2(object target)
      {
        return ((IEnumerator) target).MoveNext();
      }
      internal static void DisposeObject2(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static bool MoveNextEnumerator3(object target)
      {
        return ((IEnumerator) target).MoveNext();
      }
      internal static void DisposeObject3(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static StringBuilder AppendString7(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static Color GetForeColor2(object target)
      {
        return ((Control) target).ForeColor;
      }
      internal static Color GetBackColor(object target)
      {
        return ((Control) target).BackColor;
      }
      internal static object GetEnumeratorCurrent4(object target)
      {
        return ((IEnumerator) target).Current;
      }
      internal static bool HashtableContainsKey(object target, object key)
      {
        return ((Hashtable) target).ContainsKey(key);
      }
      internal static bool MoveNextEnumerator4(object target)
      {
        return ((IEnumerator) target).MoveNext();
      }
      internal static void DisposeObject4(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static StringBuilder AppendString8(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static string ToStringOf2(object target)
      {
        return target.ToString();
      }
      internal static string ToStringOf3(object target)
      {
        return target.ToString();
      }
      internal static string ConcatStrings(string first, string second)
      {
        return first + second;
      }
      internal static void SetRtf(object target, string value)
      {
        ((RichTextBox) target).Rtf = value;
      }
      internal static string GetFontName(object target)
      {
        return ((Font) target).Name;
      }
      internal static StringBuilder AppendString9(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendInt(object target, int value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString10(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString11(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString12(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString13(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendInt2(object target, int value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString14(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString15(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static string GetFontName2(object target)
      {
        return ((Font) target).Name;
      }
      internal static StringBuilder AppendString16(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString17(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static string GetFontName3(object target)
      {
        return ((Font) target).Name;
      }
      internal static Font GetFont4(object target)
      {
        return ((Control) target).Font;
      }
      internal static Color GetForeColor3(object target)
      {
        return ((Control) target).ForeColor;
      }
      internal static Font GetFont5(object target)
      {
        return ((Control) target).Font;
      }
      internal static float GetFontSize(object target)
      {
        return ((Font) target).Size;
      }
      internal static Color TransparentColor2()
      {
        return Color.Transparent;
      }
      internal static bool ColorsDiffer3(Color first, Color second)
      {
        return first != second;
      }
      internal static float GetFontSize2(object target)
      {
        return ((Font) target).Size;
      }
      internal static StringBuilder AppendString18(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString19(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      /// <summary>
      /// A key that is not present returns null instead of throwing.
      /// </summary>
      internal static object GetHashtableItem(object target, object key)
      {
        return ((Hashtable) target)[key];
      }
      internal static StringBuilder AppendObject(object target, object value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString20(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static object GetHashtableItem2(object target, object key)
      {
        return ((Hashtable) target)[key];
      }
      internal static StringBuilder AppendObject2(object target, object value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString21(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendInt3(object target, int value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString22(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static char GetCharAt2(object target, int index)
      {
        return ((string) target)[index];
      }
      internal static StringBuilder AppendChar5(object target, char value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static string ConcatObjects(object first, object second, object third)
      {
        // Null arguments are treated as empty strings.
        return string.Concat(first, second, third);
      }
      internal static StringBuilder AppendString23(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static int GetStringLength13(object target)
      {
        return ((string) target).Length;
      }
      internal static StringBuilder AppendChar6(object target, char value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString24(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendByte(object target, byte value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString25(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendByte2(object target, byte value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString26(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendByte3(object target, byte value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static StringBuilder AppendString27(object target, string value)
      {
        return ((StringBuilder) target).Append(value);
      }
      internal static void AddToHashtable(object target, object key, object value)
      {
        ((Hashtable) target).Add(key, value);
      }
      internal static int GetArrayListCount2(object target)
      {
        return ((ArrayList) target).Count;
      }
      internal static int GetStackCount(object target)
      {
        return ((Stack) target).Count;
      }
      internal static void RemoveArrayListAt(object target, int index)
      {
        ((ArrayList) target).RemoveAt(index);
      }
      internal static int GetArrayListCount3(object target)
      {
        return ((ArrayList) target).Count;
      }
      internal static string GetRtf3(object target)
      {
        return ((RichTextBox) target).Rtf;
      }
      internal static int GetSelectionStart4(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static void PushStack(object target, object value)
      {
        ((Stack) target).Push(value);
      }
      internal static object GetArrayListItem(object target, int index)
      {
        // Throws when the index is out of range; Undo calls it only after CanUndo has confirmed at
        // least one entry.
        return ((ArrayList) target)[index];
      }
      internal static void RemoveArrayListAt2(object target, int index)
      {
        ((ArrayList) target).RemoveAt(index);
      }
      internal static void SetRtf2(object target, string value)
      {
        ((RichTextBox) target).Rtf = value;
      }
      internal static void SetSelectionStart5(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static void InvalidateControl3(object target)
      {
        ((Control) target).Invalidate();
      }
      internal static string GetRtf4(object target)
      {
        return ((RichTextBox) target).Rtf;
      }
      internal static int GetSelectionStart6(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static void InsertArrayList2(object target, int index, object value)
      {
        ((ArrayList) target).Insert(index, value);
      }
      internal static object PopStack(object target)
      {
        // Throws InvalidOperationException on an empty stack; Redo calls it only after CanRedo.
        return ((Stack) target).Pop();
      }
      internal static void SetRtf3(object target, string value)
      {
        ((RichTextBox) target).Rtf = value;
      }
      internal static void SetSelectionStart7(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static void InvalidateControl4(object target)
      {
        ((Control) target).Invalidate();
      }
      internal static string GetControlText4(object target)
      {
        return ((Control) target).Text;
      }
      internal static object GetEnumeratorCurrent5(object target)
      {
        return ((IEnumerator) target).Current;
      }
      /// <summary>
      /// Uses whatever StringComparison the caller passes.
      /// </summary>
      internal static bool StartsWithOrdinal(object target, string value, StringComparison comparison)
      {
        return ((string) target).StartsWith(value, comparison);
      }
      internal static bool MoveNextEnumerator5(object target)
      {
        return ((IEnumerator) target).MoveNext();
      }
      internal static void DisposeObject5(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static void ClearStringCollection(object target)
      {
        ((StringCollection) target).Clear();
      }
      internal static int GetStringCollectionCount3(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetSelectionStart8(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static string ToUpperString5(object target)
      {
        return ((string) target).ToUpperInvariant();
      }
      internal static bool IsNullOrEmptyString2(string value)
      {
        return string.IsNullOrEmpty(value);
      }
      internal static bool IsRegexMatch(object target, string input)
      {
        return ((Regex) target).IsMatch(input);
      }
      internal static Match RegexMatch(object target, string input)
      {
        return ((Regex) target).Match(input);
      }
      internal static GroupCollection GetMatchGroups5(object target)
      {
        return ((Match) target).Groups;
      }
      internal static Group GetGroup3(object target, int index)
      {
        return ((GroupCollection) target)[index];
      }
      internal static string GetCaptureValue(object target)
      {
        return ((Capture) target).Value;
      }
      internal static int GetStringLength14(object target)
      {
        return ((string) target).Length;
      }
      internal static int GetStringLength15(object target)
      {
        return ((string) target).Length;
      }
      internal static int MinInt(int first, int second)
      {
        return Math.Min(first, second);
      }
      /// <summary>
      /// Searches backwards from start, which must be a valid index into the string.
      /// </summary>
      internal static int LastIndexOfAny(object target, char[] chars, int start)
      {
        return ((string) target).LastIndexOfAny(chars, start);
      }
      internal static int IndexOfAny2(object target, char[] chars, int start)
      {
        return ((string) target).IndexOfAny(chars, start);
      }
      internal static int GetStringLength16(object target)
      {
        return ((string) target).Length;
      }
      internal static int MaxInt(int first, int second)
      {
        return Math.Max(first, second);
      }
      internal static string SubstringOf4(object target, int start, int length)
      {
        return ((string) target).Substring(start, length);
      }
      internal static void SetSelectionStart8(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static void SetSelectionLength22(object target, int value)
      {
        ((TextBoxBase) target).SelectionLength = value;
      }
      internal static void SetSelectedText(object target, string value)
      {
        ((TextBoxBase) target).SelectedText = value;
      }
      internal static int GetSelectionStart9(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetSelectionLength2(object target)
      {
        return ((TextBoxBase) target).SelectionLength;
      }
      internal static void SetSelectionStart10(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static void SetSelectionLength3(object target, int value)
      {
        ((TextBoxBase) target).SelectionLength = value;
      }
      internal static string GetControlText5(object target)
      {
        return ((Control) target).Text;
      }
      internal static string GetControlText6(object target)
      {
        return ((Control) target).Text;
      }
      internal static bool AreEqualStrings2(string first, string second)
      {
        return first == second;
      }
      internal static bool StartsWithOrdinal2(object target, string value, StringComparison comparison)
      {
        return ((string) target).StartsWith(value, comparison);
      }
      internal static StringEnumerator GetStringEnumerator(object target)
      {
        return ((StringCollection) target).GetEnumerator();
      }
      internal static string GetStringEnumeratorCurrent(object target)
      {
        return ((StringEnumerator) target).Current;
      }
      internal static char GetCharAt3(object target, int index)
      {
        return ((string) target)[index];
      }
      internal static char ToUpperChar(char value)
      {
        return char.ToUpperInvariant(value);
      }
      internal static char GetCharAt4(object target, int index)
      {
        return ((string) target)[index];
      }
      internal static char ToUpperChar2(char value)
      {
        return char.ToUpperInvariant(value);
      }
      internal static int GetStringLength17(object target)
      {
        return ((string) target).Length;
      }
      internal static int GetStringLength18(object target)
      {
        return ((string) target).Length;
      }
      internal static int MinInt2(int first, int second)
      {
        return Math.Min(first, second);
      }
      internal static int GetStringLength19(object target)
      {
        return ((string) target).Length;
      }
      internal static int GetStringLength20(object target)
      {
        return ((string) target).Length;
      }
      internal static int MinInt3(int first, int second)
      {
        return Math.Min(first, second);
      }
      internal static int GetStringLength21(object target)
      {
        return ((string) target).Length;
      }
      internal static int GetStringLength22(object target)
      {
        return ((string) target).Length;
      }
      internal static int MinInt4(int first, int second)
      {
        return Math.Min(first, second);
      }
      internal static bool MoveNextStringEnumerator(object target)
      {
        return ((StringEnumerator) target).MoveNext();
      }
      internal static void DisposeObject6(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static int IndexOfString2(object target, string value)
      {
        return ((StringCollection) target).IndexOf(value);
      }
      internal static void ClearStringCollection2(object target)
      {
        ((StringCollection) target).Clear();
      }
      internal static string GetControlText7(object target)
      {
        return ((Control) target).Text;
      }
      internal static object GetEnumeratorCurrent6(object target)
      {
        return ((IEnumerator) target).Current;
      }
      internal static bool StartsWithOrdinal3(object target, string value, StringComparison comparison)
      {
        return ((string) target).StartsWith(value, comparison);
      }
      internal static int AddToStringCollection(object target, string value)
      {
        return ((StringCollection) target).Add(value);
      }
      internal static bool MoveNextEnumerator6(object target)
      {
        return ((IEnumerator) target).MoveNext();
      }
      internal static void DisposeObject7(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static int GetStringCollectionCount4(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static string GetStringCollectionItem(object target, int index)
      {
        return ((StringCollection) target)[index];
      }
      internal static StringEnumerator GetStringEnumerator2(object target)
      {
        return ((StringCollection) target).GetEnumerator();
      }
      internal static string GetStringEnumeratorCurrent2(object target)
      {
        return ((StringEnumerator) target).Current;
      }
      internal static int GetStringLength23(object target)
      {
        return ((string) target).Length;
      }
      internal static int GetStringLength24(object target)
      {
        return ((string) target).Length;
      }
      internal static bool MoveNextStringEnumerator2(object target)
      {
        return ((StringEnumerator) target).MoveNext();
      }
      internal static void DisposeObject8(object target)
      {
        ((IDisposable) target).Dispose();
      }
      internal static IntPtr GetHandle(object target)
      {
        return ((Control) target).Handle;
      }
      /// <summary>
      /// The returned Graphics holds native resources and has to be disposed by the caller.
      /// </summary>
      internal static Graphics GetGraphicsFromHandle(IntPtr handle)
      {
        return Graphics.FromHwnd(handle);
      }
      internal static Font GetFont6(object target)
      {
        return ((Control) target).Font;
      }
      internal static SizeF MeasureString(object target, string text, Font font)
      {
        return ((Graphics) target).MeasureString(text, font);
      }
      /// <summary>
      /// Rounds to the nearest integer, with halves going to the even neighbor: 2.5 becomes 2 and
      /// 3.5 becomes 4.
      /// </summary>
      internal static int ToInt32(float value)
      {
        return Convert.ToInt32(value);
      }
      internal static void SetWidth(object target, int value)
      {
        ((Control) target).Width = value;
      }
      internal static int GetStringCollectionCount5(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static void SetHeight(object target, int value)
      {
        ((Control) target).Height = value;
      }
      internal static int GetStringCollectionCount6(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount7(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount8(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static void SetHeight2(object target, int value)
      {
        ((Control) target).Height = value;
      }
      internal static bool GetVisible(object target)
      {
        return ((Control) target).Visible;
      }
      internal static void SetVisible(object target, bool value)
      {
        ((Control) target).Visible = value;
      }
      internal static int GetSelectionStart10(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static Point GetPositionFromChar(object target, int index)
      {
        return ((TextBoxBase) target).GetPositionFromCharIndex(index);
      }
      internal static Point PointToScreen(object target, Point point)
      {
        return ((Control) target).PointToScreen(point);
      }
      internal static Point PointToScreen2(object target, Point point)
      {
        return ((Control) target).PointToScreen(point);
      }
      internal static Font GetFont7(object target)
      {
        return ((Control) target).Font;
      }
      internal static float GetFontSize3(object target)
      {
        return ((Font) target).Size;
      }
      internal static Size GetFormSize(object target)
      {
        return ((Form) target).Size;
      }
      internal static Point PointToScreen3(object target, Point point)
      {
        return ((Control) target).PointToScreen(point);
      }
      /// <summary>
      /// Returns the screen that contains the point, or the nearest screen when no screen contains
      /// it.
      /// </summary>
      internal static Screen ScreenFromPoint(Point point)
      {
        return Screen.FromPoint(point);
      }
      internal static Rectangle GetScreenBounds(object target)
      {
        return ((Screen) target).Bounds;
      }
      internal static Rectangle GetScreenBounds2(object target)
      {
        return ((Screen) target).Bounds;
      }
      internal static Rectangle GetScreenBounds3(object target)
      {
        return ((Screen) target).Bounds;
      }
      internal static int GetWidth(object target)
      {
        return ((Control) target).Width;
      }
      internal static Rectangle GetScreenBounds4(object target)
      {
        return ((Screen) target).Bounds;
      }
      internal static int GetHeight(object target)
      {
        return ((Control) target).Height;
      }
      internal static Rectangle GetScreenBounds5(object target)
      {
        return ((Screen) target).Bounds;
      }
      internal static int GetHeight2(object target)
      {
        return ((Control) target).Height;
      }
      internal static int GetLeft(object target)
      {
        return ((Control) target).Left;
      }
      internal static void SetBounds(object target, Rectangle value)
      {
        ((Control) target).Bounds = value;
      }
      internal static int GetStringCollectionCount9(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static bool GetVisible2(object target)
      {
        return ((Control) target).Visible;
      }
      internal static void SetVisible2(object target, bool value)
      {
        ((Control) target).Visible = value;
      }
      internal static int GetStringCollectionCount10(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount11(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetWidth2(object target)
      {
        return ((Control) target).Width;
      }
      internal static void SetWidth2(object target, int value)
      {
        ((Control) target).Width = value;
      }
      internal static int GetWidth3(object target)
      {
        return ((Control) target).Width;
      }
      internal static void SetWidth3(object target, int value)
      {
        ((Control) target).Width = value;
      }
      internal static int GetHeight3(object target)
      {
        return ((Control) target).Height;
      }
      internal static void SetHeight3(object target, int value)
      {
        ((Control) target).Height = value;
      }
      /// <summary>
      /// Returns false when the control cannot take focus.
      /// </summary>
      internal static bool FocusControl(object target)
      {
        return ((Control) target).Focus();
      }
      internal static int GetStringCollectionCount12(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static IntPtr GetHandle2(object target)
      {
        return ((Control) target).Handle;
      }
      internal static IntPtr GetHandle3(object target)
      {
        return ((Control) target).Handle;
      }
      internal static void RaiseVScroll(object target, EventArgs e)
      {
        ((CodeTextBox) target).BaseOnVScroll(e);
      }
      internal static void RaiseMouseDown(object target, MouseEventArgs e)
      {
        ((CodeTextBox) target).BaseOnMouseDown(e);
      }
      /// <summary>
      /// In a 64-bit process, the explicit IntPtr to int conversion throws OverflowException when
      /// the value does not fit in 32 bits.
      /// </summary>
      internal static int ToIntFromPtr(IntPtr value)
      {
        return (int) value;
      }
      internal static int GetStringCollectionCount13(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount14(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount15(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount16(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount17(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount18(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount19(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount20(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetStringCollectionCount21(object target)
      {
        return ((StringCollection) target).Count;
      }
      internal static int GetSelectionStart11(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetSelectionStart12(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static void SetSelectionStart11(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static int GetSelectionStart13(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static string GetControlText8(object target)
      {
        return ((Control) target).Text;
      }
      internal static int GetStringLength25(object target)
      {
        return ((string) target).Length;
      }
      internal static int GetSelectionStart14(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static void SetSelectionStart12(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static IntPtr GetZeroPtr()
      {
        return IntPtr.Zero;
      }
      internal static int ToIntFromPtr2(IntPtr value)
      {
        return (int) value;
      }
      internal static int GetSelectionLength3(object target)
      {
        return ((TextBoxBase) target).SelectionLength;
      }
      internal static void SetSelectionLength4(object target, int value)
      {
        ((TextBoxBase) target).SelectionLength = value;
      }
      internal static int ToIntFromPtr3(IntPtr value)
      {
        return (int) value;
      }
      internal static int ToIntFromPtr4(IntPtr value)
      {
        return (int) value;
      }
      internal static int ToIntFromPtr5(IntPtr value)
      {
        return (int) value;
      }
      internal static int ToIntFromPtr6(IntPtr value)
      {
        return (int) value;
      }
      internal static int ToIntFromPtr7(IntPtr value)
      {
        return (int) value;
      }
      internal static int ToIntFromPtr8(IntPtr value)
      {
        return (int) value;
      }
      internal static int ToIntFromPtr9(IntPtr value)
      {
        return (int) value;
      }
      internal static int ToIntFromPtr10(IntPtr value)
      {
        return (int) value;
      }
      internal static void CallWndProc(object target, ref Message message)
      {
        ((CodeTextBox) target).BaseWndProc(ref message);
      }
      internal static bool GetFocused(object target)
      {
        return ((Control) target).Focused;
      }
      internal static bool GetFocused2(object target)
      {
        return ((Control) target).Focused;
      }
      internal static void RaiseLostFocus(object target, EventArgs e)
      {
        ((CodeTextBox) target).BaseOnLostFocus(e);
      }
      internal static bool ResetEvent(object target)
      {
        return ((EventWaitHandle) target).Reset();
      }
      /// <summary>
      /// With executeOnlyOnce true, the callback runs once per registration, on a thread-pool
      /// thread.
      /// </summary>
      internal static RegisteredWaitHandle RegisterWait(WaitHandle waitObject, WaitOrTimerCallback callback, object state, int timeout, bool executeOnlyOnce)
      {
        return ThreadPool.RegisterWaitForSingleObject(waitObject, callback, state, timeout, executeOnlyOnce);
      }
      internal static IntPtr GetHandle4(object target)
      {
        return ((Control) target).Handle;
      }
      internal static string GetControlText9(object target)
      {
        return ((Control) target).Text;
      }
      /// <summary>
      /// The static string.Equals compares ordinally and treats two nulls as equal.
      /// </summary>
      internal static bool StringEquals(string first, string second)
      {
        return string.Equals(first, second);
      }
      internal static void SetControlText2(object target, string value)
      {
        ((Control) target).Text = value;
      }
      internal static void SuspendControlLayout(object target)
      {
        ((Control) target).SuspendLayout();
      }
      internal static void SetWordWrap(object target, bool value)
      {
        ((TextBoxBase) target).WordWrap = value;
      }
      internal static void SetScrollBars(object target, RichTextBoxScrollBars value)
      {
        ((RichTextBox) target).ScrollBars = value;
      }
      internal static void SetDetectUrls(object target, bool value)
      {
        ((RichTextBox) target).DetectUrls = value;
      }
      internal static void SetFont(object target, Font value)
      {
        ((Control) target).Font = value;
      }
      internal static FontFamily[] GetFontFamilies(object target)
      {
        return ((FontCollection) target).Families;
      }
      internal static string GetFamilyName(object target)
      {
        return ((FontFamily) target).Name;
      }
      /// <summary>
      /// The comparison is ordinal and case-sensitive, so a family name that differs only in case
      /// does not match.
      /// </summary>
      internal static bool StringEquals2(object target, string value)
      {
        return ((string) target).Equals(value);
      }
      internal static void SetFont2(object target, Font value)
      {
        ((Control) target).Font = value;
      }
      internal static void SetHideSelection(object target, bool value)
      {
        ((TextBoxBase) target).HideSelection = value;
      }
      internal static void SetUseAnimation(object target, bool value)
      {
        ((ToolTip) target).UseAnimation = value;
      }
      internal static void SetUseFading(object target, bool value)
      {
        ((ToolTip) target).UseFading = value;
      }
      internal static void SetShowAlways(object target, bool value)
      {
        ((ToolTip) target).ShowAlways = value;
      }
      /// <summary>
      /// Colors built this way are fully opaque, with alpha 255.
      /// </summary>
      internal static Color ColorFromArgb(int red, int green, int blue)
      {
        return Color.FromArgb(red, green, blue);
      }
      internal static void SetToolTipBackColor(object target, Color value)
      {
        ((ToolTip) target).BackColor = value;
      }
      internal static void AddSelectionChanged(object target, EventHandler handler)
      {
        ((RichTextBox) target).SelectionChanged += handler;
      }
      internal static void AddKeyDown(object target, KeyEventHandler handler)
      {
        ((Control) target).KeyDown += handler;
      }
      internal static void AddKeyPress(object target, KeyPressEventHandler handler)
      {
        ((Control) target).KeyPress += handler;
      }
      internal static void ResumeLayout4(object target, bool performLayout)
      {
        ((Control) target).ResumeLayout(performLayout);
      }
      internal static char GetKeyChar(object target)
      {
        return ((KeyPressEventArgs) target).KeyChar;
      }
      internal static void SetHandled(object target, bool value)
      {
        ((KeyPressEventArgs) target).Handled = value;
      }
      internal static int GetSelectionLength4(object target)
      {
        return ((TextBoxBase) target).SelectionLength;
      }
      internal static Keys GetKeyData(object target)
      {
        return ((KeyEventArgs) target).KeyData;
      }
      internal static Keys GetKeyData2(object target)
      {
        return ((KeyEventArgs) target).KeyData;
      }
      internal static int GetSelectionStart15(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetSelectionStart16(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetSelectionStart17(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static void SetSelectionStart13(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static string GetSelectedText(object target)
      {
        return ((TextBoxBase) target).SelectedText;
      }
      internal static string ReplaceString4(object target, string oldValue, string newValue)
      {
        return ((string) target).Replace(oldValue, newValue);
      }
      internal static string ReplaceString5(object target, string oldValue, string newValue)
      {
        return ((string) target).Replace(oldValue, newValue);
      }
      internal static void SetSelectedText2(object target, string value)
      {
        ((TextBoxBase) target).SelectedText = value;
      }
      internal static void SetHandled2(object target, bool value)
      {
        ((KeyEventArgs) target).Handled = value;
      }
      internal static void SetSelectionStart14(object target, int value)
      {
        ((TextBoxBase) target).SelectionStart = value;
      }
      internal static int GetStringLength26(object target)
      {
        return ((string) target).Length;
      }
      internal static void SetSelectionLength5(object target, int value)
      {
        ((TextBoxBase) target).SelectionLength = value;
      }
      internal static int GetSelectionStart18(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetLineFromChar(object target, int index)
      {
        return ((TextBoxBase) target).GetLineFromCharIndex(index);
      }
      internal static int GetSelectionStart19(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetFirstCharIndexOfLine(object target)
      {
        // Returns the first index of the line that holds the caret, whatever index was used to
        // find the line number.
        return ((TextBoxBase) target).GetFirstCharIndexOfCurrentLine();
      }
      internal static string FormatString(string format, object first, object second)
      {
        return string.Format(format, first, second);
      }
      internal static IntPtr GetHandle5(object target)
      {
        return ((Control) target).Handle;
      }
      internal static void SetToolTipBackColor2(object target, Color value)
      {
        ((ToolTip) target).BackColor = value;
      }
      internal static IntPtr GetHandle6(object target)
      {
        return ((Control) target).Handle;
      }
      internal static Graphics GetGraphicsFromHandle2(IntPtr handle)
      {
        return Graphics.FromHwnd(handle);
      }
      internal static Font GetStatusFont()
      {
        return SystemFonts.StatusFont;
      }
      internal static SizeF MeasureString2(object target, string text, Font font)
      {
        return ((Graphics) target).MeasureString(text, font);
      }
      internal static int GetWidth4(object target)
      {
        return ((Control) target).Width;
      }
      internal static int GetVerticalScrollBarWidth()
      {
        return SystemInformation.VerticalScrollBarWidth;
      }
      internal static int GetHeight4(object target)
      {
        return ((Control) target).Height;
      }
      internal static int GetHorizontalScrollBarHeight()
      {
        return SystemInformation.HorizontalScrollBarHeight;
      }
      /// <summary>
      /// The coordinates are relative to the given window, and the duration is in milliseconds.
      /// </summary>
      internal static void ShowToolTipText(object target, string text, IWin32Window window, int x, int y, int duration)
      {
        ((ToolTip) target).Show(text, window, x, y, duration);
      }
      internal static Color ColorFromArgb2(int red, int green, int blue)
      {
        return Color.FromArgb(red, green, blue);
      }
      internal static string GetControlText10(object target)
      {
        return ((Control) target).Text;
      }
      internal static int GetSelectionStart20(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetTextLength(object target)
      {
        return ((TextBoxBase) target).TextLength;
      }
      internal static string[] GetLines(object target)
      {
        return ((TextBoxBase) target).Lines;
      }
      internal static int GetSelectionStart21(object target)
      {
        return ((TextBoxBase) target).SelectionStart;
      }
      internal static int GetLineFromChar2(object target, int index)
      {
        return ((TextBoxBase) target).GetLineFromCharIndex(index);
      }
      internal static IntPtr ZeroPtr2()
      {
        return IntPtr.Zero;
      }
      internal static IntPtr GetHandle7(object target)
      {
        return ((Control) target).Handle;
      }
      internal static IntPtr ZeroPtr3()
      {
        return IntPtr.Zero;
      }
      internal static IntPtr GetHandle8(object target)
      {
        return ((Control) target).Handle;
      }
      internal static IntPtr ZeroPtr4()
      {
        return IntPtr.Zero;
      }
      internal static IntPtr GetHandle9(object target)
      {
        return ((Control) target).Handle;
      }
      internal static IntPtr GetHandle10(object target)
      {
        return ((Control) target).Handle;
      }
      internal static IntPtr ZeroPtr5()
      {
        return IntPtr.Zero;
      }
      /// <summary>
      /// Goes through the CodeTextBox override rather than straight to the base, so
      /// Helper.TextChangedHandler runs for the raised event.
      /// </summary>
      internal static void RaiseTextChanged2(object target, EventArgs e)
      {
        ((CodeTextBox) target).OnTextChanged(e);
      }
      internal static void RaiseTextChanged3(object target, EventArgs e)
      {
        ((CodeTextBox) target).OnTextChanged(e);
      }
      /// <summary>
      /// Hides completion before the base event, so handlers of SizeChanged never see an open
      /// completion list.
      /// </summary>
      internal static void SizeChangedHandler(object target, EventArgs e)
      {
        ((CodeTextBox) target).HideCompletion(true);
        Helper.RaiseSizeChanged(target, e);
      }
      internal static string CorrectItem(object target, string item)
      {
        return item;
      }
      internal static void NoOp(object target)
      {
      }
      /// <summary>
      /// Drops the scroll event while Undo, Redo or RehighlightText is restoring a position, so
      /// listeners see only scrolling done by the user.
      /// </summary>
      internal static void VScrollHandler(object target, EventArgs e)
      {
        if (((CodeTextBox) target).undoRedoInProgress)
          return;
        if (((CodeTextBox) target).updating)
          return;
        Helper.RaiseVScroll(target, e);
      }
      /// <summary>
      /// Resets completion navigation and hides the popup before the base MouseDown runs, so a
      /// click anywhere in the editor closes the picker.
      /// </summary>
      internal static void MouseDownHandler(object target, MouseEventArgs e)
      {
        ((CodeTextBox) target).navigatingCompletion = false;
        ((CodeTextBox) target).HidePopup();
        Helper.RaiseMouseDown(target, e);
      }
      /// <summary>
      /// The popup is hidden only when lost-focus is not being ignored and neither the picker nor
      /// this control reports focus.
      /// </summary>
      internal static void LostFocusHandler(object target, EventArgs e)
      {
        if (!((CodeTextBox) target).ignoreLostFocus && !Helper.GetFocused(((CodeTextBox) target).itemPicker) && !Helper.GetFocused2(target))
          ((CodeTextBox) target).HidePopup();
        // The base LostFocus event is raised whether or not the popup was hidden.
        Helper.RaiseLostFocus(target, e);
      }
      internal static bool CommentNotSupported(object target)
      {
        return false;
      }
      internal static bool UncommentNotSupported(object target)
      {
        return false;
      }
      /// <summary>
      /// Reads the private undo list directly, which is possible because Helper is nested inside
      /// CodeTextBox.
      /// </summary>
      internal static bool HasUndo(object target)
      {
        return Helper.GetArrayListCount2(((CodeTextBox) target).undoList) > 0;
      }
      /// <summary>
      /// Reads the private redo stack in the same way as HasUndo reads the undo list.
      /// </summary>
      internal static bool HasRedo(object target)
      {
        return Helper.GetStackCount(((CodeTextBox) target).redoStack) > 0;
      }
    }
  }
}
