/*
 * Acts as the final page after a completed import. It shows a success message formatted with the
 * project name, and offers Close and a link that opens the log file.
 */
using System.Diagnostics;
using System.Windows;

namespace PnPDataGrid.ImportUI
{
  public partial class ImportSuccessControl : System.Windows.Controls.UserControl 
  {
    private ImportDialog ParentDialog { get; set; } = null;
    public string SuccessText { get; set; } = string.Empty;
    
    public ImportSuccessControl(ImportDialog parent, string projectName)
    {
      ParentDialog = parent;
      
      SuccessText = string.Format(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_SUCCESS_MSG, projectName);

      InitializeComponent(); 
      
      this.DataContext = this;
    }
    private void OnClose(object sender, RoutedEventArgs e)
    {
      ParentDialog.OnClose();
    }
    /// <summary>
    /// Opens the log only when the dialog recorded a file name; if Notepad cannot start, the error
    /// is swallowed and the click does nothing.
    /// </summary>
    private void OnLogFileClick(object sender, RoutedEventArgs e)
    {
      try {
        if (!string.IsNullOrEmpty(ParentDialog.LogFileName)) {
          Process.Start("notepad.exe", ParentDialog.LogFileName);
        }
      } catch {
      }
    }
  }
}
