/*
 * Covers dropping files on the window and running a script. Drop calls the form's OnDragDrop
 * through reflection with a file list. The form decides by the file whether to load settings, take
 * an import path, or load a script. Scripts add buttons named btnScript, found by their text
 * "Start Script" or "X". Each run shows message boxes, and the harness collects them.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VFD_Setup.Tests
{
    // Drop files on the window, run a script.
    public class ScriptTests
    {
        private static void Drop(Window window, string path)
        {
            DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { Path.GetFullPath(path) }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            // OnDragDrop is protected on Control, so it is reached by reflection instead of a real
            // mouse drop.
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.Form, new object[] { drop });
        }

        private static Button[] ScriptButtons(Window window)
        {
            return window.Form.Controls.Find("btnScript", true).Cast<Button>().ToArray();
        }

        [Fact]
        public void DroppedSettingsAndImportFilesAreTakenUp()
        {
            using (Window window = new Window())
            {
                // The settings file has a number line, two message lines, and an OBD2 line. Its
                // last two sections hold the channel choices and timeout choices that the asserts
                // below pick.
                File.WriteAllText("dropped.cfg", "0,MAX HP,0,0,0,1,1,3,1,0\n0041\n0042\nOBD2:A|B:2x20:C:D|Decimal Page:E|F:Off|1 min|5 min|10 min");
                Drop(window, "dropped.cfg");
                Assert.Empty(window.Messages);
                Assert.Equal("Decimal Page", window.Text("ChannelCombo"));
                Assert.Equal("10 min", window.Text("TimeoutCombo"));
                Assert.Equal("0041", window.Text("FirstDigitBox0"));
                File.WriteAllText("logo.bmp", "BM");
                Drop(window, "logo.bmp");
                Assert.Equal(Path.GetFullPath("logo.bmp"), window.Text("filePathTextBox"));
                File.Delete("gone.cfg");
                // A dropped file that no longer exists is still handed to the form.
                Drop(window, "gone.cfg");
                File.WriteAllText("short.txt", "B L\r\nB\r\n");
                Drop(window, "short.txt");
                ScriptButtons(window).First(button => button.Text == "Start Script").PerformClick();
                // The three messages are gathered in this order across the missing file and the
                // short script. The last is the .NET text of an IndexOutOfRangeException.
                Assert.Equal(new[] { "Load Error!", "Settings Error!", "Index was outside the bounds of the array." }, window.Messages);
                Assert.True(window.Get<Button>("loadButton").Enabled);
            }
        }

        [Fact]
        public void ScriptRunsEachStepAndEndsWithItsMessage()
        {
            using (StandIn device = new StandIn(1, 70))
            using (Window window = new Window("", 70))
            {
                File.WriteAllText("logo.bmp", "BM-logo");
                window.Get<TextBox>("filePathTextBox").Text = Path.GetFullPath("logo.bmp");
                File.WriteAllText("steps.txt", "B G\r\nP 100\r\nB S\r\nB F\r\nB C\r\nB I\r\n");
                Drop(window, "steps.txt");
                // A dropped script adds exactly two buttons, Start Script and X.
                Assert.Equal(2, ScriptButtons(window).Length);
                ScriptButtons(window).First(button => button.Text == "Start Script").PerformClick();
                Assert.Equal(new[] { "The device holds the settings shown.", "Finished!" }, window.Messages);
                Assert.Equal("424D2D6C6F676F", device.State("import"));
                Assert.Equal("Device ID: 100201", window.Text("statusLabel"));
                ScriptButtons(window).First(button => button.Text == "X").PerformClick();
                // X removes both script buttons.
                Assert.Empty(ScriptButtons(window));
            }
        }

        [Fact]
        public void FailingStepStopsTheScript()
        {
            using (new StandIn(1, 71))
            using (Window window = new Window("", 71))
            {
                File.Delete("missing.bmp");
                window.Get<TextBox>("filePathTextBox").Text = "missing.bmp";
                File.WriteAllText("failing.txt", "B I\r\nB G\r\n");
                Drop(window, "failing.txt");
                ScriptButtons(window).First(button => button.Text == "Start Script").PerformClick();
                // After the failed import, the run goes straight to "Finished!" without a message
                // from B G.
                Assert.Equal(new[] { "Import failed", "Finished!" }, window.Messages);
                // The status stays empty because B G never ran.
                Assert.Equal("", window.Text("statusLabel"));
                File.WriteAllText("missing.bmp", "BM");
                // The script stays loaded, so once the file exists the same run gets through B G.
                ScriptButtons(window).First(button => button.Text == "Start Script").PerformClick();
                Assert.Equal("Device ID: 100201", window.Text("statusLabel"));
            }
        }
    }
}
