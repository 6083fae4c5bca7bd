/*
 * Tests drive the bare editor window end to end through a ManagerSession. Each test writes its
 * files into the "default" site folder, starts the session with them and drives the selected
 * EditorTab. Most commands go through EditorControl.Editor_KeyDown, completion keys are posted to
 * the box's window, and ServicePanel fields and buttons are reached through reflection. Results
 * are read from the box text, the caret, tab captions, file bytes on disk and the count of dialogs
 * the session answered. Colours are read back by selecting a word, and because colouring can land
 * after the file opens, the colour tests pump until the expected colour shows.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Talvotra.Ape.Editor.RichEditor;
using Talvotra.Tests.Manager;
using Xunit;

namespace Talvotra.Tests.Editor
{
    /// <summary>
    /// The editor's jobs, through the EditorControl MainForm creates when it is started with files
    /// (the bare editor window). Commands go through the editor's own key dispatcher, as its menus do.
    /// </summary>
    public class EditorTests
    {
        /// <summary>
        /// The directive keyword colour (RGB 0, 0, 170). Tests compare it exactly, so it has to
        /// match the colour the highlighter gives keywords.
        /// </summary>
        static readonly Color Keyword = Color.FromArgb(0, 0, 170);

        /// <summary>
        /// Starts the session with the files, pumps for 300 ms and returns the selected tab. With
        /// several files this is the tab of the last one, as CommandsActOnTheTabShown asserts.
        /// </summary>
        static EditorTab Open(ManagerSession s, params string[] files)
        {
            s.Start(files);
            ManagerSession.Pump(() => false, 300);
            return Active(s);
        }

        /// <summary>
        /// A cast, not an "as": a selected page that is not an EditorTab throws here, while no
        /// selected page gives null.
        /// </summary>
        static EditorTab Active(ManagerSession s)
        {
            return (EditorTab)s.Editor.Tabs.SelectedTab;
        }

        /// <summary>
        /// Calls the editor's key handler directly, with the active tab's box as the sender. The
        /// stroke never passes through the box's own window procedure, so completion keys need Key
        /// instead. The pump after it gives dialogs and tab switches time to run.
        /// </summary>
        static void Press(ManagerSession s, Keys keys)
        {
            s.Editor.Editor_KeyDown(Active(s).TextBox, new KeyEventArgs(keys));
            ManagerSession.Pump(() => false, 200);
        }

        /// <summary>
        /// Reads a private instance field through reflection. Only fields declared on the object's
        /// own runtime type are found with these flags. A wrong name makes GetField return null,
        /// and the GetValue call then throws NullReferenceException.
        /// </summary>
        static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Selects the first ordinal match and returns its SelectionColor, so it moves the caret as
        /// a side effect. A word that is not in the text gives IndexOf -1, and Select throws on the
        /// negative start.
        /// </summary>
        static Color ColorAt(EditorTextBox box, string word)
        {
            box.Select(box.Text.IndexOf(word, StringComparison.Ordinal), word.Length);
            return box.SelectionColor;
        }

        /// <summary>
        /// Writes with WriteAllText's default UTF-8 without a byte order mark. A name with a
        /// subfolder, as in "sub/users2.txt", needs that folder to exist first.
        /// </summary>
        static string File(ManagerSession s, string name, string text)
        {
            string path = Path.Combine(s.Site("default"), name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void EditAndSaveWritesFileWithVersionLineInItsEncoding()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string path = Path.Combine(s.Site("default"), ".htaccess");
                // Encoding.Unicode writes UTF-16 LE with the FF FE mark, which the save must keep.
                System.IO.File.WriteAllText(path, "RewriteEngine On\n", Encoding.Unicode);
                EditorTab tab = Open(s, path);
                // Moves the caret to the end, so the SelectedText assignment below appends a line
                // instead of replacing anything.
                tab.TextBox.Select(tab.TextBox.TextLength, 0);
                tab.TextBox.SelectedText = "RewriteRule ^a$ b [L]\n";
                // An unsaved change shows as " *" after the file name in the caption, and the save
                // must clear it again.
                Assert.EndsWith(" *", tab.Text);

                Press(s, Keys.Control | Keys.S);

                byte[] bytes = System.IO.File.ReadAllBytes(path);
                Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
                string version = typeof(EditorControl).Assembly.GetName().Version.ToString();
                // The save puts VERSION_LINE plus the assembly version and a blank line in front
                // of the text. Traced: "RewriteEngine On\n" plus the typed line gives both lines,
                // followed by one more line end at the end of the file.
                Assert.Equal(EditorControl.VERSION_LINE + version + "\n\nRewriteEngine On\nRewriteRule ^a$ b [L]\n\n", System.IO.File.ReadAllText(path));
                Assert.Equal(".htaccess", tab.Text);
            }
        }

        [Fact]
        public void SavingAgainKeepsOneVersionLine()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string path = File(s, ".htaccess", "RewriteEngine On\n");
                EditorTab tab = Open(s, path);
                tab.TextBox.SelectedText = "# a\n";
                Press(s, Keys.Control | Keys.S);
                tab.TextBox.SelectedText = "# b\n";
                Press(s, Keys.Control | Keys.S);

                string text = System.IO.File.ReadAllText(path);
                // The first and last index of the version line agree only when the second save
                // replaced the first save's line instead of adding another.
                Assert.Equal(text.IndexOf(EditorControl.VERSION_LINE), text.LastIndexOf(EditorControl.VERSION_LINE));
                Assert.Equal(0, text.IndexOf(EditorControl.VERSION_LINE));
            }
        }

        [Fact]
        public void ClosingChangedTabAsksAndCancelKeepsIt()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string path = File(s, ".htaccess", "RewriteEngine On\n");
                EditorTab tab = Open(s, path);
                tab.TextBox.SelectedText = "x";

                // The session answers the save prompt with Cancel, so the changed tab must stay
                // selected and open.
                s.Answer = "Cancel";
                Press(s, Keys.Control | Keys.W);
                Assert.Equal(1, s.DialogsAnswered);
                Assert.Same(tab, Active(s));

                // Answering No discards the change: the last tab closes, a fresh tab with no file
                // name remains, and the file on disk still holds its original text.
                s.Answer = "No";
                Press(s, Keys.Control | Keys.W);
                Assert.Equal(1, s.Editor.Tabs.TabCount);
                Assert.Null(Active(s).Filename);
                Assert.Equal("RewriteEngine On\n", System.IO.File.ReadAllText(path));
            }
        }

        [Fact]
        public void OpenSelectedPathOpensTheNamedFileBesideAndReloadRereads()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string other = File(s, "other.conf", "Listen 80\n");
                EditorTab tab = Open(s, File(s, ".htaccess", "AuthUserFile other.conf\n"));
                // The caret sits at the start of "other.conf". Ctrl+Shift+O resolves that bare
                // name against the folder of the open .htaccess.
                tab.TextBox.Select(tab.TextBox.Text.IndexOf("other"), 0);

                Press(s, Keys.Control | Keys.Shift | Keys.O);
                Assert.Equal(other, Active(s).Filename);

                System.IO.File.WriteAllText(other, "Listen 8080\n");
                // Ctrl+R rereads the active tab from disk, picking up the text written behind the
                // editor's back.
                Press(s, Keys.Control | Keys.R);
                Assert.Equal("Listen 8080\n", Active(s).TextBox.Text);
            }
        }

        [Fact]
        public void OpenSelectedPathOpensASubFolderPathAndAnAbsolutePath()
        {
            using (ManagerSession s = new ManagerSession())
            {
                Directory.CreateDirectory(Path.Combine(s.Site("default"), "sub"));
                string sub = File(s, "sub/users2.txt", "a:b\n"), absolute = File(s, "users3.txt", "c:d\n");
                // The second line names the absolute path of users3.txt, so both forms of path are
                // checked from one file.
                EditorTab tab = Open(s, File(s, ".htaccess", "AuthDBMUserFile sub/users2.txt\nAuthUserFile " + absolute + "\n"));

                foreach (string path in new[] { sub, absolute })
                {
                    // Each open switches to the new tab, so the .htaccess tab is reselected before
                    // every pass; otherwise the second pass would look for the name in users2.txt.
                    s.Editor.Tabs.SelectedTab = tab;
                    // IndexOf of the bare file name puts the caret inside the path: after "sub/"
                    // in the first case and after the directory part of the absolute path in the
                    // second.
                    tab.TextBox.Select(tab.TextBox.Text.IndexOf(Path.GetFileName(path)), 0);
                    Press(s, Keys.Control | Keys.Shift | Keys.O);
                    Assert.Equal(path, Active(s).Filename);
                }
            }
        }

        [Fact]
        public void OpenSelectedPathOfMissingFileSaysSo()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTab tab = Open(s, File(s, ".htaccess", "AuthUserFile missing.conf\n"));
                tab.TextBox.Select(tab.TextBox.Text.IndexOf("missing"), 0);

                Press(s, Keys.Control | Keys.Shift | Keys.O);

                // One dialog answered and still one tab: a missing file gets a message and no new
                // tab.
                Assert.Equal(1, s.DialogsAnswered);
                Assert.Equal(1, s.Editor.Tabs.TabCount);
            }
        }

        [Fact]
        public void HtaccessIsHighlightedAndHighlightingSwitchesOff()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Open(s, File(s, ".htaccess", "RewriteEngine On\n# note\nErrorLog x\n")).TextBox;
                // Waits until the keyword colour appears, since colouring can arrive after the
                // file is shown.
                ManagerSession.Pump(() => ColorAt(box, "RewriteEngine") == Keyword);

                Assert.Equal(Keyword, ColorAt(box, "RewriteEngine"));
                Assert.Equal(Color.Gray, ColorAt(box, "note"));
                // ErrorLog is red in .htaccess, while HttpdConfAllowsServerDirectives shows the
                // same word in the keyword colour in httpd.conf. The file name therefore decides
                // which directives count as allowed.
                Assert.Equal(Color.Red, ColorAt(box, "ErrorLog"));

                // Calls the menu handler directly with a null sender; the handler turns
                // highlighting off and every word goes back to the box's ForeColor.
                s.Editor.highlightMenuItem_Click(null, EventArgs.Empty);
                Assert.False(box.EnableHighlighting);
                Assert.Equal(box.ForeColor, ColorAt(box, "RewriteEngine"));
            }
        }

        [Fact]
        public void HttpdConfAllowsServerDirectives()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Open(s, File(s, "httpd.conf", "ErrorLog x\n")).TextBox;
                ManagerSession.Pump(() => ColorAt(box, "ErrorLog") == Keyword);

                Assert.Equal(Keyword, ColorAt(box, "ErrorLog"));
            }
        }

        [Theory]
        [InlineData(".htaccess")]
        [InlineData("httpd.conf")]
        public void QuotedArgumentsArePurpleButNotInComments(string name)
        {
            using (ManagerSession s = new ManagerSession())
            {
                // One double-quoted and one single-quoted argument, plus a quoted string inside a
                // comment line. Each search word occurs once, so ColorAt picks the intended span.
                EditorTextBox box = Open(s, File(s, name, "AuthName \"Private Area\"\nHeader set X-Mode 'test value'\n# x \"in comment\"\n")).TextBox;
                ManagerSession.Pump(() => ColorAt(box, "AuthName") == Keyword);

                Assert.Equal(Color.Purple, ColorAt(box, "\"Private Area\""));
                Assert.Equal(Color.Purple, ColorAt(box, "'test value'"));
                // Inside a comment the quoted text stays gray, so the comment colour wins over the
                // string colour.
                Assert.Equal(Color.Gray, ColorAt(box, "\"in comment\""));
            }
        }

        [Fact]
        public void XmlTagsAndValuesAreHighlighted()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Open(s, File(s, "a.xml", "<a b=\"c\" />\n<!-- d -->\n")).TextBox;
                // ColorAt with "<" picks index 0, the opening bracket of the first tag.
                ManagerSession.Pump(() => ColorAt(box, "<") == Color.Navy);

                Assert.Equal(Color.Navy, ColorAt(box, "<"));
                Assert.Equal(Color.Blue, ColorAt(box, "\"c\""));
                Assert.Equal(Color.Gray, ColorAt(box, "d -->"));
            }
        }

        [Fact]
        public void LongFileOpensWithoutHighlighting()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Open(s, File(s, ".htaccess", "RewriteEngine On\n" + new StringBuilder().Insert(0, "# a comment line\n", 600))).TextBox;
                // A full second of pumping gives delayed colouring time to arrive, so the plain
                // colour below is not just colouring that has not happened yet.
                ManagerSession.Pump(() => false, 1000);

                Assert.False(box.EnableHighlighting);
                Assert.Equal(box.ForeColor, ColorAt(box, "RewriteEngine"));
            }
        }

        /// <summary>Types at the end of the text, as the keyboard would into the focused box.</summary>
        static EditorTextBox Type(EditorTab tab, string text)
        {
            // Focuses the box first, as real typing would, then puts the caret at the end so the
            // text is appended.
            tab.TextBox.Focus();
            tab.TextBox.Select(tab.TextBox.TextLength, 0);
            tab.TextBox.SelectedText = text;
            ManagerSession.Pump(() => false, 300);
            return tab.TextBox;
        }

        /// <summary>A key as the window receives it (posted WM_KEYDOWN).</summary>
        static void Key(EditorTextBox box, Keys key)
        {
            // Posts WM_KEYDOWN to the box's handle, with the key code as the message argument and
            // a null second argument. The key is then handled by the box itself, the way the
            // completion list receives keys, unlike Press. A posted message waits in the queue, so
            // the pump after it is what gets it handled.
            KeyRegistration.NativeMethods.PostMessage(box.Handle, KeyRegistration.NativeMethods.WmKeyDown, (int)key, null);
            ManagerSession.Pump(() => false, 300);
        }

        [Fact]
        public void TypedDirectiveIsCompletedFromTheList()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Type(Open(s, File(s, ".htaccess", "Allow from a\n")), "Rewr");
                // Typing the four letters "Rewr" is enough to open the completion list.
                Assert.True(box.CompletionActive);

                Key(box, Keys.Down);
                // Down moves the choice one entry before Enter accepts it. The typed prefix is
                // replaced by the whole word, with nothing added after it.
                Key(box, Keys.Enter);

                Assert.Equal("Allow from a\nRewriteCond", box.Text);
                Assert.False(box.CompletionActive);
            }
        }

        [Fact]
        public void CompletedContainerGetsItsBracketBehindTheCaret()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Type(Open(s, File(s, ".htaccess", "")), "<Fil");

                Key(box, Keys.Enter);

                Assert.Equal("<Files >", box.Text);
                // "<Files >" is 8 characters, and caret 7 sits just before the closing ">", ready
                // for the container's argument.
                Assert.Equal(7, box.SelectionStart);
            }
        }

        [Fact]
        public void EscapeClosesTheCompletionList()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Type(Open(s, File(s, ".htaccess", "")), "Rewr");

                Key(box, Keys.Escape);

                Assert.False(box.CompletionActive);
                // Escape closes the list and leaves the typed prefix as it was.
                Assert.Equal("Rewr", box.Text);
            }
        }

        [Fact]
        public void FindReplaceAllAndGoToLine()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTab tab = Open(s, File(s, ".htaccess", "# xx\nAllow from a\nAllow from b\nDeny from c\n"));
                ServicePanel panel = Get<ServicePanel>(tab, "_servicePanel");

                Press(s, Keys.Control | Keys.F);
                Get<TextBox>(panel, "_text").Text = "from";
                Press(s, Keys.F3);
                Assert.Equal(tab.TextBox.Text.IndexOf("from"), tab.TextBox.SelectionStart);
                Assert.Equal("from", tab.TextBox.SelectedText);

                Press(s, Keys.Control | Keys.H);
                Get<TextBox>(panel, "_text").Text = "Allow";
                Get<TextBox>(panel, "_rtext").Text = "Deny";
                tab.TextBox.Select(0, 0);
                // The caret is put back at 0 before Replace all, so every match in the text is in
                // reach.
                Get<Button>(panel, "_bReplaceAll").PerformClick();
                Assert.Equal("# xx\nDeny from a\nDeny from b\nDeny from c\n", tab.TextBox.Text);
                Get<TextBox>(panel, "_text").Text = "x";
                Get<TextBox>(panel, "_rtext").Text = "y";
                tab.TextBox.Select(0, 0);
                Get<Button>(panel, "_bReplaceAll").PerformClick();
                // "# xx" becoming "# yy" shows that Replace all changes each match on a line, not
                // only the first.
                Assert.StartsWith("# yy\n", tab.TextBox.Text);

                Press(s, Keys.Control | Keys.G);
                Get<TextBox>(panel, "_text").Text = "3";
                Get<Button>(panel, "_bNext").PerformClick();
                // The number typed is 1-based: "3" lands on the start of line index 2, "Allow from
                // b".
                Assert.Equal(tab.TextBox.GetFirstCharIndexFromLine(2), tab.TextBox.SelectionStart);
            }
        }

        [Fact]
        public void GoToLinePastTheEndLeavesTheCaretAndThePanel()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTab tab = Open(s, File(s, ".htaccess", "Allow from a\n"));
                ServicePanel panel = Get<ServicePanel>(tab, "_servicePanel");
                tab.TextBox.Select(3, 0);

                Press(s, Keys.Control | Keys.G);
                Get<TextBox>(panel, "_text").Text = "40";
                Get<Button>(panel, "_bNext").PerformClick();

                Assert.Equal(3, tab.TextBox.SelectionStart);
                Assert.Equal(EServicePanelState.Goto, panel.State);
            }
        }

        [Fact]
        public void CommentAndUncommentTheCurrentLine()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTab tab = Open(s, File(s, ".htaccess", "Allow from a\nDeny from b\n"));
                tab.TextBox.Select(2, 0);

                // Ctrl+Shift with the "/" key comments with "#" and no space. The same with the
                // "\" key removes the prefix again.
                Press(s, Keys.Control | Keys.Shift | Keys.OemQuestion);
                Assert.Equal("#Allow from a\nDeny from b\n", tab.TextBox.Text);
                Press(s, Keys.Control | Keys.Shift | Keys.OemPipe);
                Assert.Equal("Allow from a\nDeny from b\n", tab.TextBox.Text);
                Press(s, Keys.Control | Keys.Shift | Keys.OemQuestion);
                tab.TextBox.Select(0, 0);
                Press(s, Keys.Control | Keys.Shift | Keys.OemPipe);
                Assert.Equal("Allow from a\nDeny from b\n", tab.TextBox.Text);
                // Uncommenting with the caret at 0, in front of the "#", must leave the caret at
                // 0.
                Assert.Equal(0, tab.TextBox.SelectionStart);
            }
        }

        [Theory]
        [InlineData(".htaccess", "l1\nl2\nl3\nl4\nl5\nl6\nl7\n#l8\nl9\n", 5, "l6\nl7", "l1\nl2\nl3\nl4\nl5\n#l6\n#l7\n#l8\nl9\n")]
        [InlineData("sample.xml", "<?xml version=\"1.0\"?>\n<configuration>\n  <add key=\"mode\" />\n</configuration>\n", 1,
            "<configuration>\n  <add key=\"mode\" />", "<?xml version=\"1.0\"?>\n<!-- <configuration>\n  <add key=\"mode\" /> -->\n</configuration>\n")]
        public void CommentAndUncommentExactlyTheSelectedLines(string name, string text, int line, string selected, string commented)
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTextBox box = Open(s, File(s, name, text)).TextBox;
                box.Select(box.GetFirstCharIndexFromLine(line), selected.Length);

                Press(s, Keys.Control | Keys.Shift | Keys.OemQuestion);
                // In the XML case the two selected lines get one "<!-- ... -->" pair around both
                // of them, not one pair per line.
                Assert.Equal(commented, box.Text);
                Press(s, Keys.Control | Keys.Shift | Keys.OemPipe);
                Assert.Equal(text, box.Text);
            }
        }

        [Fact]
        public void CommentInXmlWrapsTheLine()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTab tab = Open(s, File(s, "a.config", "<a />\n"));
                tab.TextBox.Select(1, 0);

                Press(s, Keys.Control | Keys.Shift | Keys.OemQuestion);

                // XML has no line comment, so the line is wrapped, with a space inside each
                // delimiter.
                Assert.Equal("<!-- <a /> -->\n", tab.TextBox.Text);
                tab.TextBox.Select(0, 0);
                Press(s, Keys.Control | Keys.Shift | Keys.OemPipe);
                Assert.Equal("<a />\n", tab.TextBox.Text);
                Assert.Equal(0, tab.TextBox.SelectionStart);
            }
        }

        [Fact]
        public void UndoAndRedoATypedText()
        {
            using (ManagerSession s = new ManagerSession())
            {
                EditorTab tab = Open(s, File(s, ".htaccess", "Allow from a\n"));
                tab.TextBox.Select(0, 0);
                // Inserts "# " at the start of the text, giving a single change that undo (Ctrl+Z)
                // and redo (Ctrl+Y) can act on.
                tab.TextBox.SelectedText = "# ";

                // Undo entries are RTF; Mono's RichTextBox reads back one more line end than it wrote.
                Press(s, Keys.Control | Keys.Z);
                Assert.Equal("Allow from a\n\n", tab.TextBox.Text);
                Press(s, Keys.Control | Keys.Y);
                Assert.Equal("# Allow from a\n\n", tab.TextBox.Text);
            }
        }

        [Fact]
        public void ClearSelectedLogFileDeletesIt()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string log = File(s, "rewrite.log", "old entries\n");
                EditorTab tab = Open(s, File(s, ".htaccess", "RewriteLog rewrite.log\n"));
                // The +2 puts the caret inside "rewrite.log". Ctrl+Shift+L acts on the file named
                // there and deletes it.
                tab.TextBox.Select(tab.TextBox.Text.IndexOf("rewrite.log") + 2, 0);

                Press(s, Keys.Control | Keys.Shift | Keys.L);

                Assert.False(System.IO.File.Exists(log));
            }
        }

        [Fact]
        public void FileChangedOutsideIsShownInTheInfoBar()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string path = File(s, ".htaccess", "Allow from a\n");
                EditorTab tab = Open(s, path);
                Control info = Get<Control>(tab, "_infoPanel");

                System.IO.File.AppendAllText(path, "Deny from b\n");
                // The outside change is not noticed at once, so the wait allows up to 15 seconds
                // for the info bar to show.
                ManagerSession.Pump(() => info.Visible, 15000);

                Assert.True(info.Visible);
                Assert.Contains("modified outside the editor", Get<TextBox>(info, "_textBox").Text);
            }
        }

        [Fact]
        public void CommandsActOnTheTabShown()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string htaccess = File(s, ".htaccess", "Allow from a\n");
                string xml = File(s, "sample.xml", "<a />\n");
                EditorTab tab = Open(s, htaccess, File(s, "httpd.conf", "Listen 80\n"), xml);
                // With three files open, the last one, the XML file, is the tab that is shown.
                Assert.Equal(xml, tab.Filename);

                Press(s, Keys.Control | Keys.Shift | Keys.OemQuestion);
                Press(s, Keys.Control | Keys.S);

                Assert.Equal("<!-- <a /> -->\n", tab.TextBox.Text);
                Assert.Contains("<!-- <a /> -->", System.IO.File.ReadAllText(xml));
                // The comment and the save went to the shown XML tab only; the first tab's text is
                // untouched.
                Assert.Equal("Allow from a\n", ((EditorTab)s.Editor.Tabs.TabPages[0]).TextBox.Text);
            }
        }

        [Fact]
        public void ClosingATabShowsItsNeighbourAndCommandsActOnIt()
        {
            using (ManagerSession s = new ManagerSession())
            {
                // Four tabs are open and d.conf, the last one, is shown.
                EditorTab tab = Open(s, File(s, "a.conf", "Listen 80\n"), File(s, "b.conf", "Listen 81\n"), File(s, "c.conf", "Listen 82\n"), File(s, "d.conf", "Listen 83\n"));
                tab.TextBox.Focus();

                Press(s, Keys.Control | Keys.W);
                // Closing the last tab shows its left neighbour, c.conf.
                Assert.Equal("c.conf", Active(s).Text);

                s.Editor.Tabs.SelectedIndex = 1;
                Active(s).TextBox.Focus();
                // Closing b.conf, at index 1, shows c.conf, the tab that was to its right.
                Press(s, Keys.Control | Keys.W);
                Assert.Equal("c.conf", Active(s).Text);
                // The box must really be visible, not just belong to the selected page, for the
                // next commands to reach it.
                Assert.True(Active(s).TextBox.Visible);
                Active(s).TextBox.Select(0, 0);
                Press(s, Keys.Control | Keys.Shift | Keys.OemQuestion);
                Assert.Equal("#Listen 82\n", Active(s).TextBox.Text);
                // The save leaves no changed tab, so the close-all below has no changes to prompt
                // about.
                Press(s, Keys.Control | Keys.S);

                Active(s).TextBox.Focus();
                Press(s, Keys.Control | Keys.Shift | Keys.Delete);
                Assert.Equal(1, s.Editor.Tabs.TabCount);
                // Ctrl+Shift+Delete closes every tab and leaves one fresh tab with no file name.
                Assert.Null(Active(s).Filename);
            }
        }

        [Fact]
        public void CloseAllKeepsTheStickedTab()
        {
            using (ManagerSession s = new ManagerSession())
            {
                string sticked = File(s, ".htaccess", "Allow from a\n");
                EditorTab tab = Open(s, sticked, File(s, "b.conf", "Listen 80\n"));
                s.Editor.Tabs.SelectedIndex = 0;
                // The stick button pins the first tab, so closing all keeps it as the only tab.
                Get<Button>(Active(s), "_stickButton").PerformClick();

                Press(s, Keys.Control | Keys.Shift | Keys.Delete);

                Assert.Equal(1, s.Editor.Tabs.TabCount);
                Assert.Equal(sticked, Active(s).Filename);
            }
        }
    }
}
