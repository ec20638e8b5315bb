using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPodCopy.Tests
{
    /// <summary>
    /// Answers the message boxes and dialogs that the code under test opens, as a user would: each
    /// one is handed to answer on its own thread, and closed (not "Yes") when there is no answer.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly Func<Form, bool> answer;
        private readonly Thread poller;
        private volatile bool stop;

        public Dialogs(Func<Form, bool> answer = null)
        {
            this.answer = answer;
            poller = new Thread(Poll);
            poller.IsBackground = true;
            poller.Start();
        }

        private void Poll()
        {
            HashSet<Form> seen = new HashSet<Form>();
            while (!stop)
            {
                Form[] open = new Form[0];
                try
                {
                    open = new Form[Application.OpenForms.Count];
                    ((ICollection)Application.OpenForms).CopyTo(open, 0);
                }
                catch (Exception)
                {
                    // The list changed while it was copied; look again.
                }
                foreach (Form f in open)
                {
                    if (f == null || f is MainForm || seen.Contains(f) || !f.IsHandleCreated || !f.Visible)
                    {
                        continue;
                    }
                    seen.Add(f);
                    Form dialog = f;
                    dialog.BeginInvoke((MethodInvoker)delegate
                    {
                        // Mono's message box keeps its text in msgbox_text.
                        FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        lock (Texts)
                        {
                            Texts.Add(text != null ? (string)text.GetValue(dialog) : dialog.Text);
                        }
                        if (answer == null || !answer(dialog))
                        {
                            dialog.Close();
                        }
                    });
                }
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            stop = true;
            poller.Join();
        }
    }

    internal static class Ui
    {
        public static readonly string Root = FindRoot();
        public static readonly string IPod = Path.Combine(Root, "stubs", "ipod");
        public static readonly string Music = Path.Combine(IPod, "iPod_Control", "Music");

        private static string FindRoot()
        {
            string dir = Path.GetDirectoryName(new Uri(typeof(Ui).Assembly.CodeBase).LocalPath);
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ipod")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        /// <summary>Runs the test thread's message loop until done() holds.</summary>
        public static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Application.DoEvents();
            Assert.True(done(), "timed out");
        }

        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object o, string name)
        {
            return (T)typeof(MainForm).GetField(name, Any).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            typeof(MainForm).GetField(name, Any).SetValue(o, value);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }

        /// <summary>A MainForm as the program builds it, with its window handle made.</summary>
        public static MainForm NewForm()
        {
            MainForm form = new MainForm();
            Assert.NotEqual(IntPtr.Zero, form.Handle);
            return form;
        }

        /// <summary>The song listed for the file whose name ends in file.</summary>
        public static ListViewItem Song(MainForm form, string file)
        {
            return Get<ListView>(form, "musicFilesList").Items.Cast<ListViewItem>().Single(i => ((string)i.Tag).EndsWith(file));
        }

        /// <summary>Scans folder as the iPod button does, once the timer has counted its files.</summary>
        public static void Scan(MainForm form, string folder)
        {
            Set(null, "ipodDiskName", folder);
            Call(form, "ProcessCountFiles");
            Call(form, "ipodBtn_Click", null, EventArgs.Empty);
            Thread scan = Get<Thread>(form, "threadToStart");
            PumpUntil(() => !scan.IsAlive);
        }
    }
}
