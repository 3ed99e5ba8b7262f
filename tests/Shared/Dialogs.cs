using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace TestSupport
{
    /// <summary>
    /// Under Mono a message box is a form in Application.OpenForms. Tests read each one that opens
    /// while an action runs (caption and text) and answer it, as a user would.
    /// </summary>
    public static class Dialogs
    {
        public static List<string> Run(Action action, DialogResult answer = DialogResult.OK)
        {
            List<string> shown = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null && form.Visible && form.DialogResult == DialogResult.None)
                    {
                        shown.Add(form.Text + ": " + text.GetValue(form));
                        form.DialogResult = answer;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return shown;
        }

        /// <summary>Pumps the message loop until the condition holds or the time runs out.</summary>
        public static bool PumpUntil(Func<bool> condition, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Calls a form's private handler (sender and event arguments) or method (none).</summary>
        public static void Call(object target, string method)
        {
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            info.Invoke(target, info.GetParameters().Length == 0 ? new object[0] : new object[] { target, EventArgs.Empty });
        }
    }
}
