using System;
using System.Timers;
using System.Management;
using System.Windows.Forms;

namespace VFD_Setup {
    public partial class Form1 : Form {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnNextClicked(object sender, EventArgs e)
        {
            RunScript();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCancelClicked(object sender, EventArgs e)
        {
            ClearDynamicButtons();
        }
    }
}
