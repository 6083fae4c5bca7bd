/*
 * Wraps one run of the manager window for a test. The constructor copies the samples, creates an
 * install folder with a minimal httpd.conf, and saves and replaces the registry InstallDir value.
 * It also starts a 100 ms timer that presses the button named by Answer in any other visible form.
 * Start or StartTree then builds MainForm and pumps messages until the tree has loaded, and the
 * helpers reach MainForm's private fields and handlers by reflection, pumping after each action.
 * Dispose closes the form while answering No, stops the timer, and restores or deletes the
 * registry value.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.SiteTree;
using Microsoft.Win32;
using Talvotra.Ape.Editor.RichEditor;

namespace Talvotra.Tests.Manager
{
    /// <summary>
    /// The manager window started as Program.Main starts it, on a fresh copy of the samples, with the
    /// install dir set in the registry where the code reads it. Dialogs are answered by Answer.
    /// </summary>
    sealed class ManagerSession : IDisposable
    {
        /// <summary>
        /// Full path for Registry.GetValue and SetValue; Dispose opens the same key through
        /// Registry.LocalMachine to delete the value.
        /// </summary>
        const string InstallKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Talvotra\Ape";

        public readonly string Root;
        public readonly string InstallDir;
        public MainForm Form;
        /// <summary>
        /// Null when no value existed before, which tells Dispose to delete the value rather than
        /// restore it.
        /// </summary>
        readonly object previousInstallDir;
        /// <summary>
        /// A WinForms timer ticks on the UI thread only while messages are pumped, which is why
        /// every wait goes through Pump.
        /// </summary>
        readonly System.Windows.Forms.Timer dialogTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Compared with each button's text with &amp; removed, or with its control name; the
        /// default OK answers ordinary message boxes.
        /// </summary>
        public string Answer = "OK";
        /// <summary>
        /// Counts presses so tests can check how many dialogs appeared.
        /// </summary>
        public int DialogsAnswered;

        public ManagerSession()
        {
            Root = Samples.Copy();
            InstallDir = Path.Combine(Root, "install");
            Directory.CreateDirectory(InstallDir);
            File.WriteAllText(Path.Combine(InstallDir, "httpd.conf"), "# server config\n");
            previousInstallDir = Registry.GetValue(InstallKey, "InstallDir", null);
            Registry.SetValue(InstallKey, "InstallDir", InstallDir);
            dialogTimer.Interval = 100;
            dialogTimer.Tick += AnswerDialogs;
            dialogTimer.Start();
        }

        /// <summary>The window with the site tree. The version flag is the code's own string-table entry.</summary>
        public MainForm StartTree()
        {
            return Start(new[] { (string)StringTable.ReadText4384Len28() });
        }

        public MainForm Start(string[] args)
        {
            Form = new MainForm(args);
            // The form can already be disposed after construction, for example when started
            // without arguments, so it is shown and waited on only if it still exists.
            if (!Form.IsDisposed)
            {
                Form.Show();
                // Waits up to 5 s until there is no tree (file-argument mode) or the first node
                // has its Tag set; && binds tighter than ||.
                Pump(() => Tree == null || Tree.Nodes.Count > 0 && Tree.Nodes[0].Tag != null);
            }
            return Form;
        }

        public string Site(string name) { return Path.Combine(Root, "sites", name); }

        public TreeView Tree { get { return (TreeView)Field("tree"); } }

        public EditorControl Editor { get { return (EditorControl)Field("editor"); } }

        public object Field(string name)
        {
            return typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Call(string handler, object eventArgs)
        {
            // The handler gets the tree as sender, as a tree event would pass it, then 200 ms of
            // pumping lets it finish.
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new[] { Tree, eventArgs });
            Pump(() => false, 200);
        }

        public TreeNode Node(params string[] path)
        {
            // Starts at the server node and steps into the child named by each argument, expanding
            // first so children are present. A missing name gives null, and a further name then
            // throws on Expand; with duplicate names the last match wins.
            TreeNode node = Tree.Nodes[0];
            foreach (string name in path)
            {
                node.Expand();
                Pump(() => false, 100);
                TreeNode next = null;
                foreach (TreeNode child in node.Nodes)
                    if (child.Text == name) next = child;
                node = next;
            }
            return node;
        }

        public void Select(TreeNode node)
        {
            Tree.SelectedNode = node;
            Pump(() => false, 200);
        }

        public void Click(string menuItem)
        {
            ((ToolStripMenuItem)Field(menuItem)).PerformClick();
            Pump(() => false, 200);
        }

        public static void Pump(Func<bool> until, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Presses the button named by Answer in any open message box or EULA dialog.</summary>
        void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms)
            {
                // The main window and hidden forms are skipped, so only dialogs on screen are
                // answered.
                if (f is MainForm || !f.Visible) continue;
                Button button = FindButton(f);
                if (button != null)
                {
                    DialogsAnswered++;
                    button.PerformClick();
                    // Only one button is pressed per tick, so a chain of dialogs is answered one
                    // every 100 ms.
                    return;
                }
            }
        }

        Button FindButton(Control c)
        {
            foreach (Control child in c.Controls)
            {
                Button b = child as Button;
                // Depth-first: a control's children are searched right after it, and the first
                // match in control order wins.
                if (b != null && (b.Text.Replace("&", "") == Answer || b.Name == Answer)) return b;
                Button inner = FindButton(child);
                if (inner != null) return inner;
            }
            return null;
        }

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed)
            {
                // No declines any save prompt, and two seconds of pumping give the timer time to
                // press it before the registry is restored.
                Answer = "No";
                Form.Close();
                Pump(() => Form.IsDisposed, 2000);
            }
            dialogTimer.Stop();
            dialogTimer.Dispose();
            if (previousInstallDir != null)
                Registry.SetValue(InstallKey, "InstallDir", previousInstallDir);
            else
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Talvotra\Ape", true))
                    key.DeleteValue("InstallDir", false);
        }
    }
}
