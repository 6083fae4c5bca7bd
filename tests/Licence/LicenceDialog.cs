using System;
using System.Reflection;
using System.Windows.Forms;

namespace Talvotra.Tests.Licence
{
    /// <summary>Runs steps on a modal dialog from inside its own message loop, then closes it (the licence and editor tools tests).</summary>
    static class LicenceDialog
    {
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Calls open (which shows TForm modally), runs steps on the shown form, closes it.</summary>
        public static void Drive<TForm>(Action open, Action<TForm> steps) where TForm : Form
        {
            Drive(open, f => true, steps);
        }

        /// <summary>Calls open (which shows TForm modally); once ready holds, runs steps and closes the form.</summary>
        public static void Drive<TForm>(Action open, Func<TForm, bool> ready, Action<TForm> steps) where TForm : Form
        {
            Exception failure = null;
            DateTime end = DateTime.Now.AddSeconds(30);
            bool ran = false;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                if (DateTime.Now > end.AddSeconds(5))
                {
                    timer.Stop();
                    foreach (Form f in Application.OpenForms)
                    {
                        failure = new Exception("Open: " + f.GetType().Name + " " + f.Text + " " + string.Join(" ", System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<Control>(f.Controls), c => c.Text)));
                        if (!(f is App.SiteTree.MainForm)) { f.Close(); break; }
                    }
                    return;
                }
                foreach (Form f in Application.OpenForms)
                {
                    TForm form = f as TForm;
                    if (form == null || !form.Visible || !ready(form) && DateTime.Now < end) continue;
                    timer.Stop();
                    ran = true;
                    try { steps(form); }
                    catch (Exception ex) { failure = ex; }
                    if (form.Visible) form.Close();
                    return;
                }
            };
            timer.Start();
            open();
            timer.Dispose();
            if (failure != null) throw new Exception("Dialog steps failed", failure);
            if (!ran) throw new Exception(typeof(TForm).Name + " was not shown");
        }

        /// <summary>
        /// Presses, in any message box or dialog that shows up, the buttons named (Name or Text) in
        /// order; Seen lists what was pressed. Disposing stops it.
        /// </summary>
        public sealed class Answers : IDisposable
        {
            readonly string[] answers;
            readonly Timer timer = new Timer { Interval = 100 };
            public readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();

            public Answers(params string[] answers)
            {
                this.answers = answers;
                timer.Tick += Answer;
                timer.Start();
            }

            void Answer(object sender, EventArgs e)
            {
                if (Seen.Count == answers.Length) return;
                foreach (Form f in Application.OpenForms)
                {
                    if (!f.Visible) continue;
                    Button b = Find(f, answers[Seen.Count]);
                    if (b == null) continue;
                    Seen.Add(answers[Seen.Count]);
                    b.PerformClick();
                    return;
                }
            }

            static Button Find(Control c, string answer)
            {
                foreach (Control child in c.Controls)
                {
                    Button b = child as Button;
                    if (b != null && (b.Name == answer || b.Text.Replace("&", "") == answer)) return b;
                    Button inner = Find(child, answer);
                    if (inner != null) return inner;
                }
                return null;
            }

            public void Dispose()
            {
                timer.Dispose();
            }
        }

        /// <summary>Lets the dialog handle pending events (checks, text changes) before the next step.</summary>
        public static void Pump()
        {
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }
}
