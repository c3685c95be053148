/*
 * Starts the setup form with the first command-line argument, or an empty string when none is
 * given; extra arguments are ignored.
 */
using System;
using System.Windows.Forms;
using Metrics;

static class SetupProgram {
    [STAThread]
    static void Main(string[] args) {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Probe.Ping();
        if (args.Length == 0) {
            Application.Run(new VFD_Setup.Form1(""));
        } else {
            Application.Run(new VFD_Setup.Form1(args[0]));
        }
    }
}
