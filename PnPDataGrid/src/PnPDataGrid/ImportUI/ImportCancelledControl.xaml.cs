/*
 * Shows an import-cancelled view whose buttons defer to the owning ImportDialog: Close calls the
 * dialog's OnClose, and the log link opens the dialog's log file in Notepad.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace PnPDataGrid.ImportUI
{
    /// <summary>
    /// Interaction logic for ImportCancelledControl.xaml
    /// </summary>
    public partial class ImportCancelledControl : UserControl
    {
        private ImportDialog ParentDialog { get; set; }
        public ImportCancelledControl(ImportDialog parent)
        {
            ParentDialog = parent;
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            ParentDialog.OnClose();
        }

        private void OnLogFileClick(object sender, RoutedEventArgs e)
        {
            // Any error while starting Notepad is swallowed, so the click then does nothing
            // instead of throwing.
            try
            {
                // A null or empty log name skips the launch.
                if (!string.IsNullOrEmpty(ParentDialog.LogFileName))
                {
                    Process.Start("notepad.exe", ParentDialog.LogFileName);
                }
            }
            catch { }
        }
    }
}
