/*
 * Keeps all window work on one background STA thread that runs queued actions one after another
 * for the life of the process. Run queues an action, blocks the caller until it ends, and rethrows
 * any failure wrapped in InvalidOperationException. Press, Fill and Find build the answers by
 * locating buttons by their text and controls by their name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace GarraLix.Tests
{
    /// <summary>
    /// Runs code on one UI thread and answers, in order, each modal window that comes to the top
    /// while it runs, as a user would. A window with no answer left is closed; every window's text
    /// is returned so that a test can see what the user was shown.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

        /// <summary>
        /// Windows Forms needs an STA thread. Making it a background thread keeps it from holding
        /// the test process open.
        /// </summary>
        static Ui()
        {
            Thread thread = new Thread(delegate() { foreach (Action action in _work.GetConsumingEnumerable()) action(); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public static List<string> Run(Action action, params Action<Form>[] answers)
        {
            List<string> seen = new List<string>();
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                _work.Add(delegate
                {
                    Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
                    Form last = null;
                    // The timer is created on the UI thread, so its Tick runs in the message loop
                    // that the modal dialog itself pumps. That is how answers run while action()
                    // is blocked inside ShowDialog.
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                    timer.Interval = 50;
                    timer.Tick += delegate
                    {
                        Form top = topModal();
                        // A form seen on the previous tick was already answered. The same form
                        // returning after another window counts as new, which is how a dialog that
                        // reappears after a refusal gets the next answer.
                        if (top == null || top == last)
                            return;
                        last = top;
                        seen.Add(describe(top));
                        Action<Form> answer = queue.Count > 0 ? queue.Dequeue() : delegate(Form form) { form.Close(); };
                        // BeginInvoke posts the answer instead of running it inside the tick, so
                        // the tick returns before the answer opens another modal loop.
                        top.BeginInvoke((MethodInvoker)delegate
                        {
                            // A failing answer is recorded as "unanswered" and the form is closed,
                            // so the action can still finish.
                            try { answer(top); }
                            catch (Exception exception) { seen.Add("unanswered: " + exception.Message); top.Close(); }
                        });
                    };
                    timer.Start();
                    try { action(); }
                    catch (Exception exception) { error = exception; }
                    finally { timer.Dispose(); done.Set(); }
                });
                // The caller waits here. done is set in the finally block, so a thrown action
                // still releases it.
                done.WaitOne();
            }
            if (error != null)
                throw new InvalidOperationException("Failed on the UI thread: " + error.Message, error);
            return seen;
        }

        public static T Run<T>(Func<T> function, params Action<Form>[] answers)
        {
            // The result stays default(T) if the function throws; in that case Run rethrows
            // anyway.
            T result = default(T);
            Run(delegate { result = function(); }, answers);
            return result;
        }

        public static Action<Form> Press(string text)
        {
            return delegate(Form form) { button(form, text).PerformClick(); };
        }

        /// <summary>Types into the named boxes (name, text, name, text...), then presses the button.</summary>
        public static Action<Form> Fill(string buttonText, params string[] namesAndTexts)
        {
            return delegate(Form form)
            {
                // Names and texts come in pairs: index i is the control name and i+1 its text.
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                    Find<Control>(form, namesAndTexts[i]).Text = namesAndTexts[i + 1];
                button(form, buttonText).PerformClick();
            };
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // The search covers all nested controls, and the first match is cast to T.
            Control[] found = parent.Controls.Find(name, true);
            if (found.Length == 0)
                throw new ArgumentException(parent.Text + " has no control " + name);
            return (T)found[0];
        }

        private static Button button(Form form, string text)
        {
            List<Button> buttons = new List<Button>();
            collect(form, buttons);
            // Some message box forms keep their buttons in a private "buttons" array rather than
            // in Controls, so these are added when the field exists.
            FieldInfo messageBoxButtons = form.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance);
            if (messageBoxButtons != null)
                buttons.AddRange((Button[])messageBoxButtons.GetValue(form));
            // Ampersands are removed so that "&OK" matches "OK", and null entries from that array
            // are skipped.
            Button match = buttons.Find(delegate(Button b) { return b != null && b.Text.Replace("&", "") == text; });
            if (match == null)
                throw new ArgumentException(describe(form) + " has no button " + text);
            return match;
        }

        private static void collect(Control parent, List<Button> buttons)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button)
                    buttons.Add((Button)control);
                collect(control, buttons);
            }
        }

        private static Form topModal()
        {
            Form top = null;
            // The last visible modal form in OpenForms order is taken as the top one.
            foreach (Form form in Application.OpenForms)
            {
                if (form.Visible && form.Modal)
                    top = form;
            }
            return top;
        }

        private static string describe(Form form)
        {
            // A private msgbox_text field, when the form type has one, holds the message text, so
            // it is added to the description.
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string description = form.GetType().Name + ": " + form.Text;
            if (text != null)
                description += ": " + text.GetValue(form);
            foreach (Control control in form.Controls)
            {
                if (control is Label || control is RichTextBox)
                    description += " | " + control.Text;
            }
            return description;
        }
    }
}
