/*
 * Carries one value from an export to the ExportValueFormatting handlers of a PnPDataManager and
 * back again. The constructor fixes the context a handler can read: the data manager, project
 * part, row id and column. Value and FormattingApplied are the only members a handler can change.
 * FireFormattedExportValueNeeded passes this same object to every subscribed handler, so a later
 * handler sees the Value an earlier one wrote. The remaining classes carry no data.
 */
using System;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.PnPDataManager
{
  /// <summary>
  /// One value on its way to an export: a handler may replace Value and set FormattingApplied.
  /// </summary>
  public class ExportValueFormattingEventArgs : EventArgs
  {
    public ExportValueFormattingEventArgs(PnPDataManager dm, Project project, int rowId, PnPColumn column, object value)
    {
      DataManager = dm;
      Project = project;
      RowId = rowId;
      Column = column;
      Value = value;
    }
    public PnPDataManager DataManager { get; }
    public Project Project { get; }
    public int RowId { get; }
    public PnPColumn Column { get; }
    /// <summary>
    /// Value starts as the raw value and may be DBNull. The example's handler turns a Flow of 12
    /// into the string "12 m3/h".
    /// </summary>
    public object Value { get; set; }
    /// <summary>
    /// This stays false until a handler sets it, and nothing here resets it between handlers.
    /// </summary>
    public bool FormattingApplied { get; set; }
  }

  // The arguments of the other data-manager events; nothing reads their members yet.
  public class PnPDataManagerBeginCellEditEventArgs : EventArgs { }
  public class PnPDataManagerEndCellEditEventArgs : EventArgs { }
  public class PnPDataManagerCellFormattingEventArgs : EventArgs { }
  public class PnPDMCellMouseEventArgs : EventArgs { }
  public class PnPDMCellValidatedEventArgs : EventArgs { }
  public class PnPDMCellValidatingEventArgs : EventArgs { }
  public class PnPDataManagerCellValueDragEventArgs : EventArgs { }
  public class PnPChildrenNodesNeededEventArgs : EventArgs { }
  public class PnPTreeTagInfoNeededEventArgs : EventArgs { }
  public class PnPDataManagerDataViewForTreeNodeNeededEventArgs : EventArgs { }
  public class PnPDMCustomViewSelectRowsEventArgs : EventArgs { }
  public class PnPDataManagerActiveDocumentChangingEventArgs : EventArgs { }
  public class PnPDataManagerProjectPartChangingEventArgs : EventArgs { }
  public class DataManagerGeometricExtentsEventArgs : EventArgs { }
  public class DataManagerEventArgs : EventArgs { }
  public class PnPDataManagerExtendShowSelectedEntitiesEventArgs : EventArgs { }
  public class PnPDataManagerHighlightRowIdEventArgs : EventArgs { }
  public class PnPDataManagerHighlightRowIdsNeededEventArgs : EventArgs { }
  public class PnPDataManagerShowImpliedSelectionEventArgs : EventArgs { }
  public class PnPDataManagerZoomToSelectionEventArgs : EventArgs { }
  public class PnPModeChangedArgs : EventArgs { }
  public class PnPModeChangingEventArgs : EventArgs { }
  public class PnPDMImportTagValueValidateEvetArgs : EventArgs { }
  public class PnPDMMenuStripEventArgs : EventArgs { }
  public class PnPDMToolStripEventArgs : EventArgs { }
  public class PnPDataGridColumnStatusValidationEventArgs : EventArgs { }
  public class PnPDataGridViewImportEventArgs : EventArgs { }
}
