using System;
using System.Windows.Forms;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    // creates a custom combo-box for error stuffs
    public class ErrorAction : ComboBox
    {
        // declaring Windows Messages constants
        private const Int32 WM_KEYUP = 0x0101;
        private const Int32 WM_MOUSEMOVE = 0x0200;
        System.Windows.Forms.DataGridViewCell m_associatedCell;

        // We need to keep track of previously selected row and cell when user navigates both ways
        public System.Windows.Forms.DataGridViewCell AssociatedCell
        {
            get { return m_associatedCell; }
            set { m_associatedCell = value; }
        }

        public bool bInDropList = false;


        protected override void WndProc(ref System.Windows.Forms.Message theMessage)
        {
            // Every message goes straight to the standard combo box handling; nothing is filtered
            // here.
            base.WndProc(ref theMessage);
        }


        // this method sets the custom combo-box to the item whos text equals the specified text
        public void SelectText(String itemText)
        {
            Int32 foundIndex;
            for (foundIndex = 0; foundIndex < this.Items.Count; foundIndex++)
            {
                if (GetItemText(Items[foundIndex]) == itemText)
                {
                    this.SelectedIndex = foundIndex;
                    return;
                }
            }
        }
        protected override bool ProcessCmdKey(ref Message msg, System.Windows.Forms.Keys keyData)
        {
            // The arrow and Enter handling below applies only while the list is open.
            if (!DroppedDown)
            {
                // If combo is not being dropped then we don't do any pre-processing. 
                return base.ProcessCmdKey(ref msg, keyData);
            }

            // Set for the duration of the key handling so other code can tell the key came from
            // the open list.
            bInDropList = true;

            // in here we know two things.
            // 1) ctrl.DroppedDown = true - it just is
            // 2) We may get messages that we *don't* want to get sent to our code.
            // So we check to make sure the messages are actually key-down or system key-down messages.
            if ((msg.Msg == 0x0100) || (msg.Msg == 0x0104))
            {
                Int32 maxItemIndex = this.Items.Count - 1;
                switch (keyData)
                {
                    case Keys.Down:
                            // Stops at the last item, so Down on the final entry does nothing.
                            if (this.SelectedIndex < maxItemIndex)
                            {
                                this.SelectedIndex = SelectedIndex + 1;
                            }
                            bInDropList = false;
                            return true;
                    case Keys.Up:
                            // Stops at the first item; with no selection (-1) Up does nothing.
                            if (this.SelectedIndex > 0)
                            {
                                this.SelectedIndex = SelectedIndex - 1;
                            }
                            bInDropList = false;
                            return true;
                    case Keys.Right:
                        break;
                    case Keys.Return:
                        // The grid is the parent's parent because the combo box sits inside the
                        // grid's DataGridView.
                        if (this.Parent.Parent is ErrorDetailsGrid)
                            (this.Parent.Parent as ErrorDetailsGrid).m_actionItemComboBox_EnterInDropDownList();
                            break;
                    default:
                        break;
                }
            }
            bInDropList = false;
            // Other keys are still passed on after the custom handling, so the base control also
            // sees them; Down and Up were handled above and go no further.
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }    
}
