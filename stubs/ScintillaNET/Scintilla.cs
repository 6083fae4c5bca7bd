// Stand-in for the ScintillaNET 2.x editor control (not to be had here), built on WinForms: a
// RichTextBox with a line-number margin, the modified flag, undo, indentation, key bindings and
// colouring from a ScintillaNET.xml language file. Only the members this repository calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ScintillaNET
{
    public enum SmartIndent { None, Simple }

    public enum BindableCommand { LineComment }

    public class Scintilla : Control, ISupportInitialize
    {
        private readonly RichTextBox _box;
        private readonly Panel _margin;
        private bool _modified;
        private bool _colouring;

        public Scintilla()
        {
            _box = new RichTextBox();
            _box.Dock = DockStyle.Fill;
            _box.AcceptsTab = true;
            _box.WordWrap = false;
            _box.DetectUrls = false;
            _box.Font = new Font(FontFamily.GenericMonospace, 10);
            _box.TextChanged += BoxTextChanged;
            _box.KeyDown += BoxKeyDown;
            _box.VScroll += delegate { _margin.Invalidate(); };
            // Colours given before the box is shown are lost when it is created.
            _box.VisibleChanged += delegate { if (_box.Visible) Colourise(); };

            _margin = new Panel();
            _margin.Dock = DockStyle.Left;
            _margin.Width = 0;
            _margin.BackColor = SystemColors.Control;
            _margin.Paint += PaintLineNumbers;

            Controls.Add(_box);
            Controls.Add(_margin);

            UndoRedo = new UndoRedo(_box);
            Indentation = new Indentation();
            ConfigurationManager = new ConfigurationManager(this);
            Margins = new MarginCollection(_margin);
            Commands = new CommandManager(this);
        }

        public UndoRedo UndoRedo { get; private set; }
        public Indentation Indentation { get; private set; }
        public ConfigurationManager ConfigurationManager { get; private set; }
        public MarginCollection Margins { get; private set; }
        public CommandManager Commands { get; private set; }

        public event EventHandler ModifiedChanged;

        /// <summary>
        /// True after any change of the text until it is set false (the save point).
        /// </summary>
        public bool Modified
        {
            get { return _modified; }
            set
            {
                if (_modified == value) return;
                _modified = value;
                if (ModifiedChanged != null) ModifiedChanged(this, EventArgs.Empty);
            }
        }

        public override string Text
        {
            get { return _box.Text; }
            set { _box.Text = value ?? ""; }
        }

        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout(true);
            Colourise();
        }

        internal RichTextBox Box { get { return _box; } }

        private void BoxTextChanged(object sender, EventArgs e)
        {
            if (_colouring) return;
            Colourise();
            _margin.Invalidate();
            OnTextChanged(EventArgs.Empty);
            Modified = true;
        }

        private void BoxKeyDown(object sender, KeyEventArgs e)
        {
            BindableCommand command;
            if (Commands.TryGetBinding(e.KeyData, out command))
            {
                Commands.Execute(command);
                e.Handled = e.SuppressKeyPress = true;
            }
            else if (e.KeyData == Keys.Tab && !Indentation.UseTabs)
            {
                // Always inserts TabWidth spaces wherever the caret is, unlike Scintilla, which
                // adds only enough spaces to reach the next tab stop.
                _box.SelectedText = new string(' ', Indentation.TabWidth);
                e.Handled = e.SuppressKeyPress = true;
            }
            else if (e.KeyData == Keys.Enter && Indentation.SmartIndentType == SmartIndent.Simple)
            {
                string line = CurrentLine();
                _box.SelectedText = "\n" + line.Substring(0, line.Length - line.TrimStart(' ', '\t').Length);
                e.Handled = e.SuppressKeyPress = true;
            }
        }

        private string CurrentLine()
        {
            int line = _box.GetLineFromCharIndex(_box.SelectionStart);
            string[] lines = _box.Lines;
            return line < lines.Length ? lines[line] : "";
        }

        /// <summary>
        /// Comments each line of the selection: with the language's line comment prefix, or else
        /// wraps the line in its stream comment.
        /// </summary>
        internal void LineComment()
        {
            Lexing lexing = ConfigurationManager.Lexing;
            if (lexing == null) return;
            int first = _box.GetLineFromCharIndex(_box.SelectionStart);
            int last = _box.GetLineFromCharIndex(_box.SelectionStart + Math.Max(_box.SelectionLength - 1, 0));
            int start = _box.GetFirstCharIndexFromLine(first);
            int end = last + 1 < _box.Lines.Length ? _box.GetFirstCharIndexFromLine(last + 1) - 1 : _box.TextLength;
            StringBuilder sb = new StringBuilder();
            string[] lines = _box.Text.Substring(start, end - start).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) sb.Append('\n');
                if (!string.IsNullOrEmpty(lexing.LineCommentPrefix))
                    sb.Append(lexing.LineCommentPrefix).Append(lines[i]);
                else
                    sb.Append(lexing.StreamCommentPrefix).Append(lines[i]).Append(lexing.StreamCommentSuffix);
            }
            _box.Select(start, end - start);
            _box.SelectedText = sb.ToString();
        }

        internal void Colourise()
        {
            Lexing lexing = ConfigurationManager.Lexing;
            if (lexing == null || lexing.Styles.Count == 0) return;
            _colouring = true;
            int selStart = _box.SelectionStart, selLength = _box.SelectionLength;
            try
            {
                _box.SelectAll();
                _box.SelectionColor = ForeColor;
                foreach (Match m in lexing.Pattern.Matches(_box.Text))
                {
                    foreach (KeyValuePair<string, Color> style in lexing.Styles)
                    {
                        Group g = m.Groups[style.Key];
                        if (g.Success)
                        {
                            _box.Select(g.Index, g.Length);
                            _box.SelectionColor = style.Value;
                        }
                    }
                }
            }
            finally
            {
                _box.Select(selStart, selLength);
                _colouring = false;
            }
        }

        private void PaintLineNumbers(object sender, PaintEventArgs e)
        {
            if (_box.TextLength == 0 && _box.Lines.Length == 0)
            {
                e.Graphics.DrawString("1", _box.Font, SystemBrushes.GrayText, 2, 1);
                return;
            }
            int firstLine = _box.GetLineFromCharIndex(_box.GetCharIndexFromPosition(new Point(1, 1)));
            int count = _box.Lines.Length;
            for (int line = firstLine; line < count; line++)
            {
                int y = _box.GetPositionFromCharIndex(_box.GetFirstCharIndexFromLine(line)).Y;
                if (y > _margin.Height) break;
                e.Graphics.DrawString((line + 1).ToString(), _box.Font, SystemBrushes.GrayText, 2, y);
            }
        }
    }

    public class UndoRedo
    {
        private readonly RichTextBox _box;
        internal UndoRedo(RichTextBox box) { _box = box; }

        public void EmptyUndoBuffer()
        {
            _box.ClearUndo();
        }
    }

    public class Indentation
    {
        public Indentation()
        {
            TabWidth = 8;
            UseTabs = true;
        }

        public int TabWidth { get; set; }
        public bool UseTabs { get; set; }
        public SmartIndent SmartIndentType { get; set; }
    }

    public class MarginCollection
    {
        internal MarginCollection(Panel margin0) { Margin0 = new Margin(margin0); }

        /// <summary>
        /// The line-number margin.
        /// </summary>
        public Margin Margin0 { get; private set; }
    }

    public class Margin
    {
        private readonly Panel _panel;
        internal Margin(Panel panel) { _panel = panel; }

        public int Width
        {
            get { return _panel.Width; }
            set { _panel.Width = value; }
        }
    }

    public class CommandManager
    {
        private readonly Scintilla _owner;
        private readonly Dictionary<Keys, BindableCommand> _bindings = new Dictionary<Keys, BindableCommand>();

        internal CommandManager(Scintilla owner) { _owner = owner; }

        public void AddBinding(Keys shortcut, Keys modifiers, BindableCommand command)
        {
            _bindings[shortcut | modifiers] = command;
        }

        public void Execute(BindableCommand command)
        {
            switch (command)
            {
                case BindableCommand.LineComment:
                    _owner.LineComment();
                    break;
            }
        }

        internal bool TryGetBinding(Keys keyData, out BindableCommand command)
        {
            return _bindings.TryGetValue(keyData, out command);
        }
    }
}
