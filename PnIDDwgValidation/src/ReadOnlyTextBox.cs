/*
 * A TextBox that drops every left-button-down window message, so left clicks never reach the
 * standard text box handling.
 */
using System.Windows.Forms;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public class ReadOnlyTextBox : TextBox
    {
        private const int WM_LBUTTONDOWN = 0x201;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDOWN)
                return;

            // All other messages, including right clicks and keys, go through the normal
            // processing.
            base.WndProc(ref m);
        }
    }
}
