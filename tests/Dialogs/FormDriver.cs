using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VelriTia.Tests.Dialogs
{
    /// <summary>
    /// Drives modal forms as a user would: a timer on the UI thread waits for the form each step
    /// names to be the topmost open form, then posts the step's action to it. Past the time limit
    /// every open form is closed and the run fails.
    /// </summary>
    internal sealed class FormDriver
    {
        private readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> _steps = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private int _next;
        private bool _waiting;
        private Exception _error;

        /// <summary>The texts of the message boxes answered, in order.</summary>
        public List<string> Messages { get; } = new List<string>();

        public FormDriver On<T>(Action<T> action) where T : Form
        {
            _steps.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T, f => action((T)f)));
            return this;
        }

        /// <summary>Answers the next message box with the button of that text.</summary>
        public FormDriver Answer(string button)
        {
            _steps.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                _answered.Add(f);
                Messages.Add(Text(f));
                f.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == button).PerformClick();
            }));
            return this;
        }

        /// <summary>Runs the modal call on its own UI thread while the steps play; fails unless all ran.</summary>
        public T Run<T>(Func<T> modal, int seconds = 30)
        {
            var result = default(T);
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            var thread = new Thread(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    timer.Tick += (s, e) => Tick(deadline);
                    timer.Start();
                    try { result = modal(); }
                    catch (Exception ex) { _error = _error ?? ex; }
                    timer.Stop();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(seconds + 15)), "the modal call did not return");
            if (_error != null) throw new Exception("form driver: " + _error.Message, _error);
            Assert.True(_next == _steps.Count, $"ran {_next} of {_steps.Count} steps; messages: {string.Join(" | ", Messages)}");
            return result;
        }

        private void Tick(DateTime deadline)
        {
            var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !f.IsDisposed && !_answered.Contains(f));
            if (DateTime.UtcNow > deadline || _error != null)
            {
                _error = _error ?? new TimeoutException($"timed out at step {_next + 1}, top form {top?.GetType().Name}: {(top == null ? null : Text(top))}");
                top?.Close();
                return;
            }

            if (_waiting || top == null || _next >= _steps.Count || !_steps[_next].Key(top)) return;
            var action = _steps[_next++].Value;
            _waiting = true;
            top.BeginInvoke((Action)(() =>
            {
                _waiting = false;
                try { action(top); }
                catch (Exception ex) { _error = _error ?? ex; }
            }));
        }

        private static string Text(Form f)
        {
            return f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string ?? f.Text;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Set(Form form, string name, string text)
        {
            Find<Control>(form, name).Text = text;
        }

        /// <summary>Clicks an enabled button or link label, or double-clicks another control.</summary>
        public static void Click(Form form, string name)
        {
            var control = Find<Control>(form, name);
            Assert.True(control.Enabled && control.Visible, name + " cannot be clicked");
            if (control is Button button) button.PerformClick();
            else if (control is LinkLabel link) Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
            else Raise(control, "OnDoubleClick", EventArgs.Empty);
        }

        private static void Raise(Control control, string method, EventArgs args)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null).Invoke(control, new object[] { args });
        }
    }
}
