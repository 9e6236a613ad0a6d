/*
 * Declares the shared vocabulary of the data manager's events, extensions and result codes. Each
 * delegate has the standard (sender, args) event shape and differs only in its argument type, and
 * several handlers share one argument type. The interfaces let event arguments carry the manager
 * and let extensions attach to and detach from it. The enums give the status codes, operation
 * phases, mode kinds and import and validation outcomes used with these events.
 */
using System;

namespace Autodesk.ProcessPower.PnPDataManager
{
    #region Delegates

    public delegate void BeginCellEditEventHandler(object sender, PnPDataManagerBeginCellEditEventArgs args);
    /// <summary>
    /// Unlike most handlers here, this one takes plain EventArgs, so subscribers get no payload and
    /// must read whatever changed from the sender.
    /// </summary>
    public delegate void ButtonNumberChangedEventHandler(object sender, EventArgs args);
    public delegate void CellFormattingEventHandler(object sender, PnPDataManagerCellFormattingEventArgs args);
    /// <summary>
    /// Mouse-down and mouse-up share one argument type, so a single method can be subscribed to
    /// both.
    /// </summary>
    public delegate void CellMouseDownEventHandler(object sender, PnPDMCellMouseEventArgs args);
    public delegate void CellMouseUpEventHandler(object sender, PnPDMCellMouseEventArgs args);
    public delegate void CellValidatedEventHandler(object sender, PnPDMCellValidatedEventArgs args);
    public delegate void CellValidatingEventHandler(object sender, PnPDMCellValidatingEventArgs args);
    public delegate void CellValueDragEventHandler(object sender, PnPDataManagerCellValueDragEventArgs args);
    public delegate void ChildrenNodesNeededEventHandler(object sender, PnPChildrenNodesNeededEventArgs args);
    public delegate void CustomViewSelectRowsEventHandler(object sender, PnPDMCustomViewSelectRowsEventArgs args);
    /// <summary>
    /// The "Changing" handlers take their own argument types rather than those of the matching
    /// completed events.
    /// </summary>
    public delegate void DataManagerActiveDocumentChanging(object sender, PnPDataManagerActiveDocumentChangingEventArgs args);
    public delegate void DataManagerApplicationEventHandler(object sender, PnPDataManagerApplicationEventArgs args);
    public delegate void DataManagerGeometricExtentsEventHandler(object sender, DataManagerGeometricExtentsEventArgs args);
    public delegate void DataManagerLoadEventHandler(object sender, DataManagerEventArgs args);
    public delegate void DataManagerProjectPartChanging(object sender, PnPDataManagerProjectPartChangingEventArgs args);
    public delegate void DataManagerRefreshEventHandler(object sender, DataManagerEventArgs args);
    public delegate void DataViewForTreeNodeNeededEventHandler(object sender, PnPDataManagerDataViewForTreeNodeNeededEventArgs arg);
    public delegate void EndCellEditEventHandler(object sender, PnPDataManagerEndCellEditEventArgs args);
    public delegate void ExportValueFormattingEventHandler(object sender, ExportValueFormattingEventArgs args);
    public delegate void ExtendShowSelectedEntitiesEventHandler(object sender, PnPDataManagerExtendShowSelectedEntitiesEventArgs args);
    public delegate void HighlightRowIdEventHandler(object sender, PnPDataManagerHighlightRowIdEventArgs args);
    public delegate void HighlightRowIdsNeededEventHandler(object sender, PnPDataManagerHighlightRowIdsNeededEventArgs args);
    /// <summary>
    /// Added, became-current and removed mode events all carry PnPModeChangedArgs, while the
    /// becoming-current handler below takes a separate changing-args type.
    /// </summary>
    public delegate void ModeAddedHandler(object sender, PnPModeChangedArgs args);
    public delegate void ModeBecomeCurrentEventHandler(object sender, PnPModeChangedArgs args);
    public delegate void ModeBecomingCurrentEventHandler(object sender, PnPModeChangingEventArgs args);
    public delegate void ModeRemovedEvent(object sender, PnPModeChangedArgs args);
    public delegate void PnPDMImportTagValueValidateEventHandler(object sender, PnPDMImportTagValueValidateEvetArgs args);
    /// <summary>
    /// The menu strip handler and the menu strip item handler share one argument type and differ
    /// only in name.
    /// </summary>
    public delegate void PnPDMMenuStripEventHandler(object sender, PnPDMMenuStripEventArgs args);
    public delegate void PnPDMMenuStripItemEventHandler(object sender, PnPDMMenuStripEventArgs args);
    public delegate void PnPDMToolStripEventHandler(object sender, PnPDMToolStripEventArgs args);
    public delegate void PnPDataGridColumnStatusValidationEventHandler(object sender, PnPDataGridColumnStatusValidationEventArgs args);
    public delegate void PnPDataGridViewImportChangesEventHandler(object sender, PnPDataGridViewImportEventArgs args);
    /// <summary>
    /// The reset handler reuses the general DataManagerEventArgs rather than the import argument
    /// type above it.
    /// </summary>
    public delegate void PnPDataGridViewImportChangesResetEventHandler(object sender, DataManagerEventArgs args);
    public delegate void ShowImpliedSelectionEventHandler(object sender, PnPDataManagerShowImpliedSelectionEventArgs args);
    public delegate void TreeNodeNeededEventHandler(object sender, PnPTreeTagInfoNeededEventArgs arg);
    public delegate void ZoomToSelectionEventHandler(object sender, PnPDataManagerZoomToSelectionEventArgs args);

    #endregion

    #region Interfaces

    /// <summary>
    /// The property has a setter as well as a getter, so the manager reference can be assigned onto
    /// an argument object after it is created.
    /// </summary>
    public interface IDataManagerEventArgs
    {
        PnPDataManager DataManager { get; set; }
    }

    /// <summary>
    /// Initialize receives the manager, but Terminate takes no argument, so an implementation that
    /// needs the manager at teardown has to keep the reference it got in Initialize.
    /// </summary>
    public interface IDataManagerExtension
    {
        void Initialize(PnPDataManager dm);
        void Terminate();
        /// <summary>
        /// Gives an extension a yes-or-no answer per project part.
        /// </summary>
        bool HandlesProjectPart(Autodesk.ProcessPower.ProjectManager.Project prj);
    }

    #endregion

    #region Enumerations

    /// <summary>
    /// Skipped is zero, so an unassigned status of this type reads as Skipped rather than as a
    /// validation result.
    /// </summary>
    public enum ImportTagValidationStatus
    {
        Skipped = 0,
        ValidatedGood,
        ValidatedWrong,
    };

    /// <summary>
    /// Only two buttons are defined, and the default value is Left.
    /// </summary>
    public enum MouseButton
    {
        Left = 0,
        Right,
    };

    /// <summary>
    /// Explicit values start at zero and the rest follow in declaration order, so DMClosing is 1,
    /// DMLoad is 2 and DMSave is 3.
    /// </summary>
    public enum PnPDMOperationType
    {
        DMInitializing = 0,
        DMClosing,
        DMLoad,
        DMSave,
    };

    /// <summary>
    /// OK is zero, so a default-initialized status reads as success, and every later member counts
    /// up by one from it, so Failed is 1. Inserting a member anywhere renumbers every member after
    /// it.
    /// </summary>
    public enum PnPDMStatus
    {
        OK = 0,
        Failed,
        DMInitialError,
        DMNullReference,
        DMDataSoureError,
        DMInvalidColumn,
        DMInvalidParameter,
        DMTreeAlreadyExisted,
        DMTreeNotExisted,
        DMTreeNodeNotFound,
        DMModeAlreadyExists,
        DMModeNotExisted,
        DMTreeContextMenuStripNotExisted,
        DMTreeContextMenuStripAlreadyExisted,
        DMToolStripButtonHasExisted,
        DMToolStripButtonNotExisted,
        DMToolStripSeparatorHasExisted,
        DMToolStripSeparatorNotExisted,
        DMItemHasExisted,
        DMItemNotExisted,
        /// <summary>
        /// These two codes set the default mode apart from custom ones.
        /// </summary>
        DMDefaultModeCannotBeRemoved,
        DMDefaultModeCannotBeEdited,
        DMEmptyStringInput,
    };

    /// <summary>
    /// Changed is zero, so the default value of this type is Changed, not Finalized.
    /// </summary>
    public enum PnPDataGridViewImportEventType
    {
        Changed = 0,
        Finalized,
    };

    /// <summary>
    /// The default value of this type is DMModeDefault, since it is zero.
    /// </summary>
    public enum PnPModeType
    {
        DMModeDefault = 0,
        DMModeCustom,
    };

    #endregion
}
