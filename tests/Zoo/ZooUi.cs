using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ManagerExample;
using Talvotra.Tests.ManagerLib;

namespace Talvotra.Tests.Zoo
{
    /// <summary>The Zoo tab of the example manager, its controls by name, and the files it writes.</summary>
    static class ZooUi
    {
        public static TabPage Tab(MainForm form)
        {
            return ManagerUi.Tab(form, "Zoo");
        }

        public static T Named<T>(Control root, string name) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c.Name == name && c is T) return (T)c;
                T found = Named<T>(c, name);
                if (found != null) return found;
            }
            return null;
        }

        public static void Click(Control root, string name)
        {
            Named<Button>(root, name).PerformClick();
            ManagerUi.Pump();
        }

        public static void ClickText(Control root, string text)
        {
            root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>True when the button with that text shows whole inside its window, where a user can press it.</summary>
        public static bool Shown(Form form, string text)
        {
            Button b = All(form).OfType<Button>().First(x => x.Text == text);
            return b.Visible && form.ClientRectangle.Contains(form.RectangleToClient(b.RectangleToScreen(b.ClientRectangle)));
        }

        static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        public static ListView List(Control root, string name)
        {
            return Named<ListView>(root, name);
        }

        public static XElement Zoo(string file)
        {
            return XDocument.Load(file).Root.Element("system.webServer").Element("zoo");
        }

        public static string AppHost(string samples)
        {
            return Path.Combine(samples, "iis", "applicationHost.config");
        }
    }

    /// <summary>
    /// Works through the modal windows a click opens, one step per window, each taken when a
    /// window with that title is the last one open.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 100 };
        readonly Queue<KeyValuePair<string, Action<Form>>> steps = new Queue<KeyValuePair<string, Action<Form>>>();
        DateTime waiting = DateTime.Now;
        Exception error;

        public Dialogs()
        {
            timer.Tick += delegate
            {
                Form last = new ArrayList(Application.OpenForms).Cast<Form>().LastOrDefault(f => f.Visible);
                if (last == null || !last.Modal)
                    waiting = DateTime.Now;
                else if (steps.Count > 0 && last.Text.StartsWith(steps.Peek().Key))
                {
                    waiting = DateTime.Now;
                    Action<Form> action = steps.Dequeue().Value;
                    last.BeginInvoke(new MethodInvoker(() =>
                    {
                        try { action(last); }
                        catch (Exception e) { error = error ?? e; last.Close(); }
                    }));
                }
                else if ((DateTime.Now - waiting).TotalSeconds > 5)
                {
                    // A window no step expects would block the test: it is closed and reported.
                    error = error ?? new InvalidOperationException("Unexpected window: " + last.Text);
                    waiting = DateTime.Now;
                    last.Close();
                }
            };
            timer.Start();
        }

        public Dialogs Then(string title, Action<Form> action)
        {
            steps.Enqueue(new KeyValuePair<string, Action<Form>>(title, action));
            return this;
        }

        public Dialogs Answer(string title, string button)
        {
            return Then(title, f => ZooUi.ClickText(f, button));
        }

        /// <summary>True when every step ran; a step's failure is thrown here.</summary>
        public bool Done
        {
            get
            {
                if (error != null) throw new InvalidOperationException("A dialog step failed", error);
                return steps.Count == 0;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
