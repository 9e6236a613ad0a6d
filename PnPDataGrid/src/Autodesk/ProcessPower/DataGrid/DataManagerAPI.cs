#region AutoCAD namespaces
using Autodesk.AutoCAD.ApplicationServices;
#endregion

#region ProcessPower namespaces
using Autodesk.ProcessPower.ProjectManager;
#endregion

namespace Autodesk.ProcessPower.DataGrid
{
    #region Enumerations

    /// <summary>
    /// Enumeration to indentify the type of Control hosted
    /// </summary>
    public enum PnPControlType
    {
        /// <summary>
        /// Values after ReportView are implicit: DrawingView is 1, ProjectView 2, DrawingReportView
        /// 3 and CustomView 4. default(PnPControlType) is ReportView. Inserting a member renumbers
        /// every later one.
        /// </summary>
        ReportView = 0,
        DrawingView,
        ProjectView,
        DrawingReportView,
        CustomView,
    };

    /// <summary>
    /// Different Info Dialogs
    /// </summary>
    public enum InfoDialogs
    {
        /// <summary>
        /// ImportInfoDialog is 0, AnnotationInfoDialog 1 and ResetColumnOrder 2. Add new dialogs
        /// last so the existing numbers hold.
        /// </summary>
        ImportInfoDialog = 0,
        AnnotationInfoDialog,
        ResetColumnOrder,
    };

    // used internal by the Controls.
    internal enum DocumentRowEditStatus
    {
        /// <summary>
        /// Undefined is 0, so an unset field or default value reads as not yet decided, never as
        /// Allowed or NotAllowed.
        /// </summary>
        Undefined = 0,
        Allowed,
        NotAllowed
    };

    #endregion
    
    /// <summary>
    /// This interface encapsulates functionalities implemented by the Visual Host for
    /// DrawingView / ReportView / ProjectView controls.
    /// </summary>
    public interface IDataManagerAPI : IPnPDataGridControlsHost
    {
        /// <summary>
        /// Fully qualified because the type shares its name with its namespace,
        /// Autodesk.ProcessPower.PnPDataManager.
        /// </summary>
        Autodesk.ProcessPower.PnPDataManager.PnPDataManager DataManager
        {
            // Get-only, so callers using this interface can read the data manager but cannot
            // replace it.
            get;
        }
    }

    /// <summary>
    /// Functionalities of the host of the data grid controls.
    /// </summary>
    public interface IPnPDataGridControlsHost
    {
        // return the project part
        Project ProjectPart { get; }
        // return the type of control
        PnPControlType ControlType { get; }
        // return mode id
        string ModeId { get; }
        // get or set the Filter Tree Status, true: tree has been filtered
        bool FilterTree { get; set; }
        // return if hide blank rows
        bool HideBlank { get; }
        // return if Do Zoom is on
        bool DoZoom { get; }
        // return if only show selected rows or hide selected rows for ProjectView
        bool ShowSelected { get; }
        // set current filter, which is selected by users
        void SetCurrentValue(string strValue);
        // giving focus
        void SetFocusOnWindow();
        // Remove the current filter for the selected list node
        void RemoveCurrentFilter(string strAssetName);
        // export the node to Excel
        void ExportExcel(string strNodeName); 
        // import the node from Excel
        void ImportExcel(string strNodeName);
        // print the view
        void PrintView();
        // enable/disable the import toolbar group tool buttons
        void EnableImportToolbar(bool bEnable);
        // enable/disable the Zoom & Show Selected toolbar buttons
        void EnableZoomShowSelectButton(bool isEnable);
        // enable/disable the Remove_Filter toolbar buttons
        void EnableRemoveFilterButton(bool bEnable);

        // get or set whether an edit is in progress
        bool IsEditInProgress { get; set; }

        // lock a row and its associated drawing. If bLockCurrent is true, it should lock the current drawing as well.
        // bExist is set to false if fguid doesn't exist.
        DocumentLock LockRowDocument(string fguid, DocumentLock oDocLock, bool bLockCurrent, bool bCheckout,
            out bool bExist);

        // open or activate the drawing with the given db Id
        Document OpenOrActivateDrawing(int dbid, bool bCheckout, out bool bExist);

        // return the file path corresponding to the given db Id
        string FindDrawing(int dbId);

        // Open a document by its FGUID.
        Document OpenOrActivateDrawing(string fguid, bool bCheckout, out bool bExist);
    }
}
