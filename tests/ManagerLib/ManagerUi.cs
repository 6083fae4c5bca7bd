using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ManagerExample;

namespace Talvotra.Tests.ManagerLib
{
    /// <summary>The example manager on a fresh copy of the samples, driven as a user would.</summary>
    static class ManagerUi
    {
        static MainForm Start(out string samples)
        {
            samples = Samples.Copy();
            // The web.config tab reads ScintillaNET.xml from the working directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            MainForm form = new MainForm();
            form.Show();
            Pump();
            return form;
        }

        /// <summary>Runs steps on the example manager started on a fresh copy of the samples, then closes it.</summary>
        public static void Run(Action<MainForm, string> steps)
        {
            string samples;
            MainForm form = Start(out samples);
            try { steps(form, samples); }
            finally { Close(form); }
        }

        /// <summary>Selects the tree node at a path such as "Default Web Site/app".</summary>
        public static TreeNode Select(MainForm form, string path)
        {
            TreeNode node = form.Tree.Nodes[0];
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                node = node.Nodes.Cast<TreeNode>().First(n => n.Text == part);
            form.Tree.SelectedNode = node;
            Pump();
            return node;
        }

        public static TabPage Tab(MainForm form, string textStart)
        {
            TabControl tabs = form.GetTabPlaceholder().GetControl();
            TabPage page = tabs.TabPages.Cast<TabPage>().First(p => p.Text.StartsWith(textStart));
            tabs.SelectedTab = page;
            Pump();
            return page;
        }

        public static T Find<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null) return found;
            }
            return null;
        }

        public static ToolStripMenuItem MenuItem(MainForm form, string text)
        {
            return All(form.MainMenuStrip.Items).First(i => i.Text == text);
        }

        static ToolStripMenuItem[] All(ToolStripItemCollection items)
        {
            return items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(All(i.DropDownItems))).ToArray();
        }

        public static bool Pump(Func<bool> until = null, int timeoutMs = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                if (until != null && until()) return true;
                Thread.Sleep(20);
            } while (sw.ElapsedMilliseconds < (until == null ? 200 : timeoutMs));
            return false;
        }

        public static void Close(Form form)
        {
            form.Dispose();
            Pump();
        }
    }

    /// <summary>Answers the next message box with the given button and keeps its text.</summary>
    sealed class MessageBoxAnswer : IDisposable
    {
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        public string Text { get; private set; }

        public MessageBoxAnswer(DialogResult answer)
        {
            timer.Tick += delegate
            {
                foreach (Form f in new ArrayList(Application.OpenForms))
                {
                    if (f.GetType().Name != "MessageBoxForm" || Text != null) continue;
                    Text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    timer.Stop();
                    Button button = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text == answer.ToString());
                    // A box without that button is closed, so the test goes on and fails on its text.
                    if (button != null) button.PerformClick(); else f.Close();
                }
            };
            timer.Start();
        }

        public bool Seen(int timeoutMs = 10000)
        {
            return ManagerUi.Pump(() => Text != null, timeoutMs);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
