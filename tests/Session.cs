/*
 * Runs a MelroNo form on a background thread with its own message loop and, unless told not to,
 * starts device.py as a separate process on a fixed link path and a fresh temp folder seeded with
 * the sample files. Control reads and clicks are marshalled to the form's thread, while waits poll
 * from the test thread. Dispose closes the form, joins its thread, stops the device and deletes
 * the folder, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelroNo.Tests
{
    /// <summary>
    /// A shown MelroNo form, driven through its controls, and the device stand-in on its own port link and folder.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const string Port = "/dev/ttyACM9";
        /// <summary>
        /// Four directories above the test binaries, where the stubs folder is looked up.
        /// </summary>
        private static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public MelroNo Form;
        /// <summary>
        /// Null without a device or once StopDevice has run.
        /// </summary>
        private Process device;
        private readonly Thread ui;

        public Session(bool withDevice = true, string password = "0123456789")
        {
            // The folder and the device link exist before the form is created, so the form's first
            // port list can include the link.
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Path.Combine(root, "stubs", "samples")))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            if (withDevice)
            {
                device = Process.Start("python3", string.Join(" ", Path.Combine(root, "stubs", "device.py"), "--port", Port, "--folder", Folder, "--password", password));
                WaitFor(() => File.Exists(Port), "device link");
            }
            ManualResetEvent shown = new ManualResetEvent(false);
            // The form is built on this thread so the thread owns its handle and message loop; as
            // a background thread it cannot keep the test process alive.
            ui = new Thread(() =>
            {
                Form = new MelroNo();
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            });
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(30000), "form shown");
        }

        /// <summary>
        /// Polls every 100 ms for up to 60 seconds; an exception from the condition counts as not
        /// yet, so conditions may read controls or files that do not exist yet.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (true)
            {
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("Waited in vain for " + what);
                }
                Thread.Sleep(100);
            }
        }

        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        public T On<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        public T Find<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true)[0];
        }

        public bool Enabled(string name)
        {
            return On(() => Find<Control>(name).Enabled);
        }

        public string Log
        {
            get { return On(() => Find<RichTextBox>("richTextBox1").Text); }
        }

        public string[] PortItems()
        {
            return On(() => Find<ComboBox>("cbb_comm_port").Items.Cast<string>().ToArray());
        }

        /// <summary>
        /// BeginInvoke returns at once, so a click that opens a modal dialog or message box does
        /// not block the test thread.
        /// </summary>
        public void Click(string name)
        {
            Form.BeginInvoke(new MethodInvoker(() => Find<Button>(name).PerformClick()));
        }

        public void Open()
        {
            Click("btn_comm_open");
            // An enabled btn_export_rfid is taken as file mode.
            WaitFor(() => Enabled("btn_export_rfid"), "file mode");
        }

        /// <summary>
        /// Fills the open file dialog's file name and presses its Open or Save button.
        /// </summary>
        public void AnswerDialog(string path)
        {
            Form dialog = null;
            // Any open form other than the main one with an Open or Save button is taken as the
            // dialog; its file name box is the first editable drop-down.
            WaitFor(() => (dialog = Forms().FirstOrDefault(f => f != Form && All(f).OfType<Button>().Any(b => b.Text == "Open" || b.Text == "Save"))) != null, "file dialog");
            dialog.Invoke(new MethodInvoker(() =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                All(dialog).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            }));
        }

        /// <summary>
        /// Waits for the message box with the text, and until it has closed itself.
        /// </summary>
        public void WaitForMessage(string text)
        {
            Form box = null;
            WaitFor(() => (box = Forms().FirstOrDefault(f => All(f).OfType<Label>().Any(l => l.Text == text))) != null, "message " + text);
            // Nothing here presses the box's button, so a box that waits for the user ends in a
            // timeout.
            WaitFor(() => box.IsDisposed, "message closed");
        }

        public void Drop(string path)
        {
            // OnDragDrop is protected, so it is reached by reflection with a file-drop data object
            // holding the one path; BeginInvoke keeps a refusal message box from blocking.
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All);
            MethodInfo onDragDrop = typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
            Form.BeginInvoke(new MethodInvoker(() => onDragDrop.Invoke(Form, new object[] { e })));
        }

        /// <summary>
        /// What Windows sends when a device comes or goes: WM_DEVICECHANGE with DBT_DEVNODES_CHANGED.
        /// </summary>
        public void DeviceChanged()
        {
            MethodInfo wndProc = typeof(MelroNo).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            // Invoke waits until the form has handled the message.
            Form.Invoke(new MethodInvoker(() => wndProc.Invoke(Form, new object[] { Message.Create(Form.Handle, 0x219, (IntPtr)7, IntPtr.Zero) })));
        }

        public void SignalDevice(string signal)
        {
            // Waits for kill to exit so the signal has been sent before returning.
            Process.Start("kill", "-" + signal + " " + device.Id).WaitForExit();
        }

        public void StopDevice()
        {
            if (device != null)
            {
                // CONT first so a process frozen by STOP can act on TERM.
                SignalDevice("CONT");
                SignalDevice("TERM");
                device.WaitForExit();
                device = null;
            }
        }

        public void Dispose()
        {
            // Closing ends Application.Run on the UI thread; the folder is deleted last, after the
            // device process has exited.
            Form.Invoke(new MethodInvoker(Form.Close));
            ui.Join(30000);
            StopDevice();
            Directory.Delete(Folder, true);
        }

        private static Form[] Forms()
        {
            return Application.OpenForms.Cast<Form>().ToArray();
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Depth-first, each control before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
