/*
 * Acts as the first page of the import dialog, listing drawings that can and cannot be updated and
 * offering Update or Cancel. Its properties start empty with both buttons disabled until
 * ImportDialog calls SetupDwgs after classifying drawings. Update then runs the whole import
 * through the dialog, and Cancel closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Windows;

namespace PnPDataGrid.ImportUI
{
  public partial class ImportStartControl : System.Windows.Controls.UserControl, INotifyPropertyChanged 
  {
    private ImportDialog ParentDialog { get; set; } = null;
    public string PartType { get; set; } = "";
    /// <summary>
    /// These strings are bound as heights: "Auto" shows a list section and "0" collapses it.
    /// </summary>
    public string AccessibleHeight { get; set; } = "0";
    public string InaccessibleHeight { get; set; } = "0";
    public bool UpdateEnabled { get; set; } = false;
    public bool CancelEnabled { get; set; } = false;
    public IEnumerable<string> AccessibleDwgs { get; set; } = null;
    public IEnumerable<string> InaccessibleDwgs { get; set; } = null;
    
    public ImportStartControl(ImportDialog parent, string partType)
    {
      ParentDialog = parent;
      PartType = partType;
      InitializeComponent(); 
      this.DataContext = this;
    }
    /// <summary>
    /// With 3 accessible and 0 inaccessible drawings, this sets AccessibleHeight "Auto",
    /// InaccessibleHeight "0" and enables Update. With no accessible drawings, only Cancel is
    /// available.
    /// </summary>
    public void SetupDwgs(IEnumerable<string> accessibleDwgs, IEnumerable<string> inaccessibleDwgs)
    {
      AccessibleDwgs = accessibleDwgs;
      InaccessibleDwgs = inaccessibleDwgs;
      AccessibleHeight = (accessibleDwgs.Count() > 0) ? "Auto" : "0";
      InaccessibleHeight = (inaccessibleDwgs.Count() > 0) ? "Auto" : "0";
      UpdateEnabled = (accessibleDwgs.Count() > 0) ? true : false;
      CancelEnabled = true;
      //Notify bindings
      OnPropertyChanged("AccessibleDwgs"); 
      OnPropertyChanged("InaccessibleDwgs");
      OnPropertyChanged("AccessibleHeight"); 
      OnPropertyChanged("InaccessibleHeight");
      OnPropertyChanged("UpdateEnabled"); 
      OnPropertyChanged("CancelEnabled");
    }
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName)); 
    }
    private void OnCancel(object sender, RoutedEventArgs e)
    {
      ParentDialog.OnClose();
    }
    /// <summary>
    /// Returns only after the import finishes, by which time the dialog has replaced this page.
    /// </summary>
    private void OnUpdate(object sender, RoutedEventArgs e)
    {
      ParentDialog.OnUpdate();
    }
  }
}
