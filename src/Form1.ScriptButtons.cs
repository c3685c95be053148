/*
 * Wires the setup form's Next button to run the script and its Cancel button to clear the
 * dynamically added buttons.
 */
using System;
using System.Timers;
using System.Management;
using System.Windows.Forms;

namespace VFD_Setup {
    public partial class Form1 : Form {
        private void OnNextClicked(object sender, EventArgs e)
        {
            RunScript();
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            ClearDynamicButtons();
        }
    }
}
