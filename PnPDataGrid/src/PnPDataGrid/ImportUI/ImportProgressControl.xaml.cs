/*
 * Shows import progress as a bound drawing message, operation message and bar value, acting as its
 * own data context. ImportDialog calls UpdateProgress between long synchronous steps. The Cancel
 * button forwards to the dialog, which only sets a flag that the import loops poll.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Threading;

namespace PnPDataGrid.ImportUI
{
  public partial class ImportProgressControl : System.Windows.Controls.UserControl, INotifyPropertyChanged 
  {
    private ImportDialog ParentDialog { get; set; } = null;
    public string DwgMsg { get; set; } = string.Empty;
    public string OperMsg { get; set; } = string.Empty;
    /// <summary>
    /// Set once in the constructor and never announced through PropertyChanged, so bindings see
    /// only the value present when DataContext is assigned.
    /// </summary>
    public int ProgressMax { get; set; } = 0;
    public int ProgressValue { get; set; } = 0;
    
    
    public ImportProgressControl(ImportDialog parent, int maxRange)
    {
      ParentDialog = parent; 
      this.ProgressMax = maxRange;

      InitializeComponent(); 

      this.DataContext = this;
    }
    /// <summary>
    /// A null message keeps the previous text, while the bar value is always replaced. Invoking an
    /// empty delegate at ContextIdle blocks until higher-priority dispatcher work has run, so
    /// bindings repaint and a Cancel click can be handled while the import holds the UI thread.
    /// </summary>
    public void UpdateProgress(string dwgMsg, string operMsg, int progressValue)
    {
      if (dwgMsg != null) {
        DwgMsg = dwgMsg;
        OnPropertyChanged("DwgMsg");
      }
      if (operMsg != null) {
        OperMsg = operMsg;
        OnPropertyChanged("OperMsg");
      }
      ProgressValue = progressValue;
      OnPropertyChanged("ProgressValue");
      Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(delegate {}));
    }
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName)); 
    }
    private void OnCancel(object sender, RoutedEventArgs e)
    {
      ParentDialog.OnCancel();
    }
  }
}
