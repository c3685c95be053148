/*
 * Drives the real window against a device process or a socat pty, and reads back what happened.
 * StandIn starts the device program on a port and later stops it. The test then reads the
 * program's key=value state file. Window shows a Form1 and a 50 ms timer. On each tick, the timer
 * records and closes message boxes and answers file dialogs with File. Tests set File before
 * clicking, and then check Messages and the device state.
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

namespace VFD_Setup.Tests
{
    // The device stand-in of stubs/device on COM<port> in the test's working folder.
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        public readonly string StatePath;

        public StandIn(int family, int port, string service = "")
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VfdDevice.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + family + " " + port + " " + service)
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Environment.CurrentDirectory
            });
            // The first line the device program writes is only waited for, not read, so the port
            // exists before the window lists ports.
            process.StandardOutput.ReadLine();
            // A relative path, so it resolves against the working folder passed to the device
            // program above.
            StatePath = "COM" + port + ".state";
        }

        // A pty linked as COM<port> whose other end is the given shell command, in place of a display.
        public static Process Fake(int port, string command)
        {
            // Waits until socat has created the COM<port> link, so the caller can open the port
            // straight away.
            Process socat = Process.Start(new ProcessStartInfo("socat", "PTY,link=COM" + port + ",raw,echo=0 SYSTEM:'" + command + "'") { UseShellExecute = false });
            while (!File.Exists("COM" + port)) Thread.Sleep(20);
            return socat;
        }

        public string State(string key)
        {
            // Returns the text after the first "key=", or null when no line has that key.
            string line = File.ReadAllLines(StatePath).FirstOrDefault(l => l.StartsWith(key + "="));
            return line == null ? null : line.Substring(key.Length + 1);
        }

        public void Dispose()
        {
            // Sends SIGTERM and then waits at most five seconds for the process to end.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }

    // A Form1 shown as the program shows it; message boxes are read and closed, file dialogs answered with File.
    internal sealed class Window : IDisposable
    {
        public readonly Form1 Form;
        public readonly List<string> Messages = new List<string>();
        public string File;
        /// <summary>
        /// Counts ticks while a file dialog is visible. It answers at the tenth tick, about 500 ms,
        /// and is then reset.
        /// </summary>
        private int dialogTicks;
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 50 };

        public Window(string argument = "", int port = 0)
        {
            Form = new Form1(argument);
            // A modal box runs its own message loop, and this timer still ticks there, so a click
            // that opens a box returns once Answer closes it.
            answerer.Tick += Answer;
            answerer.Start();
            Form.Show();
            if (port == 0) return;
            ComboBox ports = Get<ComboBox>("ProfileCombo");
            // The port list fills asynchronously, so this waits for the entry that begins with
            // "COM<port> " before selecting it.
            Until(() => ports.Items.Cast<string>().Any(entry => entry.StartsWith("COM" + port + " ")));
            ports.SelectedIndex = ports.Items.Cast<string>().ToList().FindIndex(entry => entry.StartsWith("COM" + port + " "));
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true)[0];
        }

        public string Text(string name)
        {
            return Get<Control>(name).Text;
        }

        public void Click(string name)
        {
            Get<Button>(name).PerformClick();
        }

        public string Line(string boxes)
        {
            // Reads a private TextBox array of Form1 by its field name and joins the boxes' texts
            // in array order.
            TextBox[] line = (TextBox[])typeof(Form1).GetField(boxes, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            return string.Concat(line.Select(box => box.Text));
        }

        public void Until(Func<bool> done, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Pumps window messages every 20 ms until the condition holds. The test fails once the
            // deadline passes.
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private void Answer(object sender, EventArgs e)
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
            {
                // Only the message box form has a msgbox_text field, so that field is how a box is
                // recognised and its text read.
                FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(open));
                    open.Close();
                }
                if (open.GetType().Name != "DialogForm" || !open.Visible || ++dialogTicks < 10) continue;
                dialogTicks = 0;
                FileDialog dialog = (FileDialog)open.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
                // With File set, the name is typed and the dialog is confirmed. Without it, the
                // dialog is cancelled. Either way, File is cleared so it answers one dialog only.
                if (File != null) Field<ComboBox>(dialog, "fileNameComboBox").Text = File;
                Field<Button>(dialog, File == null ? "cancelButton" : "openSaveButton").PerformClick();
                File = null;
            }
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public void Dispose()
        {
            answerer.Dispose();
            if (!Form.IsDisposed) Form.Close();
        }
    }
}
