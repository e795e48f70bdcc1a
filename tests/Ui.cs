using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using SelsaRa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviTor.Tests
{
    /// <summary>
    /// Runs test bodies on one UI thread with a message loop, as the program runs, and answers
    /// the message boxes the program shows (they block under Mono until closed).
    /// </summary>
    public static class Ui
    {
        private static readonly Control Marshal;
        private static readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        private static readonly List<KeyValuePair<Type, Action<Form>>> FormHandlers = new List<KeyValuePair<Type, Action<Form>>>();
        private static readonly FieldInfo MessageText =
            typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm")
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Text of every message box shown, in order.</summary>
        public static readonly List<string> Messages = new List<string>();

        static Ui()
        {
            Control marshal = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();
                answerer.Interval = 100;
                answerer.Tick += AnswerMessageBoxes;
                answerer.Start();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            Marshal = marshal;
        }

        /// <summary>
        /// Runs body on the UI thread, then closes every window it left open and leaves test mode.
        /// </summary>
        public static void Run(Action body)
        {
            Exception failure = null;
            Marshal.Invoke((MethodInvoker)delegate
            {
                Messages.Clear();
                Answers.Clear();
                FormHandlers.Clear();
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    form.Close();
                Pump(300);
                // The next test starts outside test mode, as the program does without test.test.
                GlobalFunctions.DebugModeEn = false;
            });
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>Answers for the next message boxes, in order; unplanned ones get OK.</summary>
        public static void Answer(params DialogResult[] results)
        {
            foreach (DialogResult result in results)
                Answers.Enqueue(result);
        }

        /// <summary>Runs act once on the next shown form of type T, such as a modal dialog.</summary>
        public static void When<T>(Action<T> act) where T : Form
        {
            FormHandlers.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), form => act((T)form)));
        }

        /// <summary>Runs the message loop until condition holds; false after timeoutMs.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        public static void Pump(int ms)
        {
            WaitFor(() => false, ms);
        }

        public static bool WaitForMessage(string part, int timeoutMs = 15000)
        {
            return WaitFor(() => Messages.Any(m => m.Contains(part)), timeoutMs);
        }

        public static T Find<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }

        /// <summary>A private member of a form, such as a control or a handler.</summary>
        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public static void Click(object owner, string buttonName)
        {
            object item = owner.GetType().GetField(buttonName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
            if (item is ToolStripMenuItem)
                ((ToolStripMenuItem)item).PerformClick();
            else
                ((Button)item).PerformClick();
        }

        private static void AnswerMessageBoxes(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                int handler = FormHandlers.FindIndex(h => h.Key == form.GetType());
                if (handler >= 0 && form.Visible)
                {
                    Action<Form> act = FormHandlers[handler].Value;
                    FormHandlers.RemoveAt(handler);
                    // Posted, since Mono runs no timer tick while the same tick is running and
                    // act may show a message box.
                    Form shown = form;
                    Marshal.BeginInvoke((MethodInvoker)delegate { act(shown); });
                    continue;
                }
                if (form.GetType().Name != "MessageBoxForm" || !form.Visible || form.DialogResult != DialogResult.None)
                    continue;
                Messages.Add((string)MessageText.GetValue(form));
                form.DialogResult = Answers.Count > 0 ? Answers.Dequeue() : DialogResult.OK;
            }
        }
    }
}
