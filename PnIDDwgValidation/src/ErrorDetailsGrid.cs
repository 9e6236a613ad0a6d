/*
 * Shows validation results in a two-column name/value grid, with an error icon beside it and a
 * read-only description box placed under the visible rows. The summary methods fill rows of counts
 * through ShowSummary. DisplayErrorDetails fills one row per detail of an error, plus an action
 * row whose value cell is tied to a floating combo box. Picking an action in that combo box runs
 * it on every guid stored by the last StringCollection DisplayErrorDetails call, saves the errors
 * of each affected drawing, and then raises a removed, ignored or refresh event. Selecting a row
 * raises DetailItemSelectionChangedEvent with helper text taken from the row's Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.PnPCommonUiUtils;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// User control to show the error; the result of validation
    /// </summary>
    internal partial class ErrorDetailsGrid : UserControl
    {
        /// <summary>
        /// Pixel height of every row and of the column header, and the side of both square icons;
        /// icon and description positions are multiples of it.
        /// </summary>
        private const int ROW_HEIGHT = 20;
        /// <summary>
        /// Added to five row heights to give the fixed height of both the control and the grid: 5 *
        /// 20 + 12 = 112 pixels.
        /// </summary>
        private const int EXTRAPADDING = 12;  
        /// <summary>
        /// Created once in the constructor and reused for every error shown. It is a child of the
        /// grid and is shown only over the action value cell.
        /// </summary>
        private ErrorAction m_actionItemComboBox;
        // contains value for current selected error item
        private string m_validationErrorGuid;
        /// <summary>
        /// Guids the next chosen action is applied to. Each StringCollection DisplayErrorDetails
        /// call replaces it, even with an empty collection. The single-guid overload leaves it
        /// unchanged.
        /// </summary>
        private StringCollection m_validationErrorGuids;
        /// <summary>
        /// Read in SelectedIndexChanged for HideIgnored only when the chosen action is Ignore, so
        /// it must be assigned through ParentControl before an Ignore can be picked.
        /// </summary>
        private ReportSummaryESW m_parentControl;
        private AcPpValidationManager m_validationMgr;
        /// <summary>
        /// True while DisplayErrorDetails(StringCollection) rebuilds the rows, so that setting the
        /// combo box selection during the rebuild does not run an action.
        /// </summary>
        private bool m_comboBoxEventSkipped;
        /// <summary>
        /// Share of the grid width given to the name column; the value column gets the rest. For
        /// example, a 300 px grid gives 120 and 180.
        /// </summary>
        private float m_columnWidthRatio = 0.4f;

        #region constuctor
        /// <summary>
        /// The constructor
        /// </summary>
        public ErrorDetailsGrid()
        {
            // Must run first, because it creates the grid, icons and description box that the
            // following lines size and fill.
            InitializeComponent();
            
            // Every display and every action looks errors up by guid in this manager's Errors
            // collection.
            m_validationMgr = ValidationSingleton.Manager;
            m_validationErrorGuid = String.Empty;
            m_validationErrorGuids = new StringCollection();

            Bitmap logo = LocalResources.ErrorLogo;
            // Makes the colour of the top-left pixel transparent throughout the bitmap, so the
            // logo's background shows the control colour.
            logo.MakeTransparent(logo.GetPixel(0, 0));

            // One row high, so the icons line up with the rows that RelocateControls places them
            // beside.
            m_errorImage1.Size = new System.Drawing.Size(ROW_HEIGHT, ROW_HEIGHT);
            m_errorImage2.Size = new System.Drawing.Size(ROW_HEIGHT, ROW_HEIGHT);

            // Both picture boxes show the same Bitmap instance.
            m_errorImage1.Image = logo;
            m_errorImage2.Image = logo;
            m_errorImage1.SizeMode = PictureBoxSizeMode.CenterImage;
            m_errorImage2.SizeMode = PictureBoxSizeMode.CenterImage;

            m_actionItemComboBox = new ErrorAction();
            m_actionItemComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_actionItemComboBox.FormattingEnabled = true; 
            // As a child of the grid, the combo box is positioned in grid coordinates, which are
            // the coordinates that GetCellDisplayRectangle returns when it is moved over the
            // action cell.
            m_errorDetailsGridView.Controls.Add(m_actionItemComboBox);
            m_actionItemComboBox.Visible = false;
            m_actionItemComboBox.TabIndex = 0;            
            m_actionItemComboBox.MaxDropDownItems = 4; // There are 4 action:Fix,Create/Erase,Ignore,Classify

            // Actions run from SelectedIndexChanged; the drop-down handlers only toggle a focus
            // flag, and Leave hides the box.
            m_actionItemComboBox.Leave += m_actionItemComboBox_Leave;
            m_actionItemComboBox.DropDown += m_actionItemComboBox_DropDown;
            m_actionItemComboBox.DropDownClosed += m_actionItemComboBox_DropDownClosed;
            m_actionItemComboBox.SelectedIndexChanged += m_actionItemComboBox_SelectedIndexChanged;
        }
        #endregion

        #region Properties
        public ReportSummaryESW ParentControl
        {
            get
            {
                return m_parentControl;
            }
            set
            {
                m_parentControl = value;
            }
        }

        /// <summary>
        /// Returns the inner grid itself, so callers can read or change its rows and selection
        /// directly.
        /// </summary>
        public DataGridView ErrorDetailsGridView
        {
            get
            {
                return m_errorDetailsGridView;
            }
        }

        /// <summary>
        /// the Read Only TextBox, contains User's Description
        /// of the Selected Error.
        /// </summary>
        public string Description
        {
            get { return m_detailDescription.Text; }

            set { m_detailDescription.Text = value; }
        }
        #endregion

        #region event handler
        /// <summary>
        /// Relocation comes first so the grid width is updated before the column widths are
        /// computed from it.
        /// </summary>
        private void ErrorDetailsGrid_Resize(object sender, EventArgs e)
        {            
            RelocateControls();
            ResetGridViewColumns();
        }

        /// <summary>
        /// Columns are built here rather than in the constructor, so their widths come from the
        /// grid width after RelocateControls.
        /// </summary>
        private void ErrorDetailsGrid_Load(object sender, EventArgs e)
        {
            RelocateControls();
            ResetGridView();
            m_errorDetailsGridView.ClearSelection(); // By Default, The cell is ReadOnly
        }
        #endregion

        #region private method

        /// <summary>
        /// Sets the control height to 112 px whatever its container asks, so a resize can only
        /// change the width.
        /// </summary>
        private void RelocateControls()
        {
            // This Gridview initial height depends on IsGlobalView or not, So we set
            // it to the max height
            this.Height = ROW_HEIGHT * 5 + EXTRAPADDING;

            // At y = 20 this icon sits beside the second row.
            m_errorImage1.Location = new System.Drawing.Point(0, ROW_HEIGHT);

            // At y = 60 this icon sits beside the fourth row.
            m_errorImage2.Location = new System.Drawing.Point(0, ROW_HEIGHT * 3);
            
            m_errorDetailsGridView.Location = new System.Drawing.Point(m_errorImage1.Width, 0);            
            // The grid fills the width to the right of the icon column; for example, a 320 px
            // control gives a 300 px grid.
            m_errorDetailsGridView.Size =
               new System.Drawing.Size(this.Width - m_errorImage1.Width, ROW_HEIGHT * 5 + EXTRAPADDING);
        }

        /// <summary>
        /// Does nothing until ResetGridView has built exactly two columns, so a Resize that comes
        /// before Load leaves the grid alone. Widths are truncated: a 301 px grid gives 120 and
        /// 180.
        /// </summary>
        private void ResetGridViewColumns()
        {
            if (m_errorDetailsGridView.Columns.Count != 2)
            {
                return;
            }

            // default
            DataGridViewColumn column = m_errorDetailsGridView.Columns[0];
            column.Width = (int)(m_errorDetailsGridView.Width * m_columnWidthRatio);
            
            column = m_errorDetailsGridView.Columns[1];
            column.Width = (int)(m_errorDetailsGridView.Width * (1f - m_columnWidthRatio));
        }

        /// <summary>
        /// Clears existing columns first, so repeated calls always leave exactly two read-only text
        /// columns.
        /// </summary>
        private void ResetGridView()
        {
            m_errorDetailsGridView.Columns.Clear();

            DataGridViewColumn column = new DataGridViewColumn();
            column.Name = "ErrorPropertyName";
            column.CellTemplate = new DataGridViewTextBoxCell();
            column.Width = (int)(m_errorDetailsGridView.Width * m_columnWidthRatio);
            column.ReadOnly = true;
            m_errorDetailsGridView.Columns.Add(column);

            column = new DataGridViewColumn();
            column.Name = "ErrorPropertyValue";
            column.CellTemplate = new DataGridViewTextBoxCell();
            column.Width = (int)(m_errorDetailsGridView.Width * (1f - m_columnWidthRatio));
            column.ReadOnly = true;
            m_errorDetailsGridView.Columns.Add(column);
            
            m_errorDetailsGridView.ColumnHeadersHeight = ROW_HEIGHT;
        }
        #endregion

        #region public method
        /// <summary>
        /// Counts the given errors through a ValidationSummary and shows them as summary rows,
        /// replacing any error details.
        /// </summary>
        public void DisplayGlobalDetails(AcPpValidationErrorCollection errors)
        {
            ValidationSummary validationSummary = new ValidationSummary(errors, null);
            int errorNumber = validationSummary.nErrors;
            int fixedNumber = validationSummary.nFixed;
            int erasedNumber = validationSummary.nErased;
            int classifiedNumber = validationSummary.nClassified;
            int ignoredNumber = validationSummary.nIgnored;

            // Show Summary:
            ShowSummary(errorNumber, fixedNumber, classifiedNumber, erasedNumber, ignoredNumber);
        }

        /// <summary>
        /// show the validation summary
        /// </summary>
        private void ShowSummary(int totalNumber, int fixedNumber,
            int erasedNumber, int classifiedNumber, int ignoredNumber)
        {
            // Reset Combobox:
            ResetComboBox();

            // The combo box has already been reset above, so no summary cell stays tied to it.
            m_errorDetailsGridView.Rows.Clear();

            // Number of Errors
            DataGridViewRow row = new DataGridViewRow();
            row.Height = ROW_HEIGHT;

            DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
            cell.Value = LocalResources.IDS_NUMBER_OF_ERRORS;
            row.Cells.Add(cell);

            cell = new DataGridViewTextBoxCell();
            cell.Value = totalNumber;
            row.Cells.Add(cell);
            // SelectionChanged forwards this Tag string as the description when a cell of this row
            // is the only selection.
            row.Tag = LocalResources.IDS_NUMBER_OF_ERRORS_HELPER;
            m_errorDetailsGridView.Rows.Add(row);

            // Number of Created/Erased
            row = new DataGridViewRow();
            row.Height = ROW_HEIGHT;

            cell = new DataGridViewTextBoxCell();
            cell.Value = LocalResources.IDS_NUMBER_ERASED;
            row.Cells.Add(cell);

            cell = new DataGridViewTextBoxCell();
            cell.Value = erasedNumber;
            row.Cells.Add(cell);
            row.Tag = LocalResources.IDS_NUMBER_ERASED_HELPER;
            // Hidden before it is added, so RowsAdded leaves it out. The description box then
            // starts under the two visible rows, at y = 40.
            row.Visible = false;
            m_errorDetailsGridView.Rows.Add(row);

            // Number of Ignored            
            row = new DataGridViewRow();
            row.Height = ROW_HEIGHT;

            cell = new DataGridViewTextBoxCell();
            cell.Value = LocalResources.IDS_NUMBER_IGNORED;
            row.Cells.Add(cell);

            cell = new DataGridViewTextBoxCell();
            cell.Value = ignoredNumber;
            row.Cells.Add(cell);
            row.Tag = LocalResources.IDS_NUMBER_IGNORED_HELPER;
            m_errorDetailsGridView.Rows.Add(row);
        }

        /// <summary>
        /// Shows the counts of a summary that was already computed, replacing whatever the grid
        /// showed before.
        /// </summary>
        public void DisplayDwgDetails(ValidationSummary oSummary)
        {
            ShowSummary(oSummary.nErrors, oSummary.nFixed, oSummary.nFixed,
                oSummary.nClassified, oSummary.nIgnored);
        }

        public void DisplayTypeDetails(ValidationSummary oSummary)
        {
            ShowSummary(oSummary.nErrors, oSummary.nFixed, oSummary.nFixed,
                oSummary.nClassified, oSummary.nIgnored);
        }

        /// <summary>
        /// nIgnored is passed as both the total and the ignored count, so both visible rows show
        /// the same number.
        /// </summary>
        public void DisplayIgnoreTypeDetails(ValidationSummary oSummary)
        {
            ShowSummary(oSummary.nIgnored, 0, 0, 0, oSummary.nIgnored);
        }

        /// <summary>
        /// Same rows as DisplayIgnoreTypeDetails: the total and the ignored count are both
        /// nIgnored.
        /// </summary>
        public void DisplayIgnoredDetails(ValidationSummary oSummary)
        {
            ShowSummary(oSummary.nIgnored, 0, 0, 0, oSummary.nIgnored);
        }

        /// <summary>
        /// Show the details and the current action of an error
        /// </summary>
        /// <param name="errorGuid">Error Guid string</param>
        public void DisplayErrorDetails(string errorGuid)
        {
            // Precondition: the guid must name a BaseValidationError in the manager's collection,
            // because the cast result is used below without a null check.
            AcPpValidationErrorCollection errors = m_validationMgr.Errors;
            BaseValidationError error = errors[errorGuid] as BaseValidationError;

            // Only the rows are cleared here; the combo items are rebuilt further down.
            m_errorDetailsGridView.Rows.Clear();
            
            // Display the Error Details:
            LinkedList<ValidationDetail> errorDetails = new LinkedList<ValidationDetail>();
            // The order of the details fills rows 0, 1, 2 and so on. AddErrorDetails relies on
            // that order to match later errors to rows by index.
            error.TryGetDetails(errorDetails);
            
            // Display:
            foreach(ValidationDetail detail in errorDetails)
            {
                DataGridViewRow row = new DataGridViewRow();
                row.Height = ROW_HEIGHT;
                
                DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                cell.Value = detail.Field;
                row.Cells.Add(cell);

                cell = new DataGridViewTextBoxCell();
                cell.Value = detail.Value;
                row.Cells.Add(cell);
                // SelectionChanged reads this Tag to send the detail's HelperString.
                row.Tag = detail;

                m_errorDetailsGridView.Rows.Add(row);
            }

            // Fill with Action and pop up combobox
            DataGridViewRow rowAction = new DataGridViewRow();
            rowAction.Height = ROW_HEIGHT;

            // Items come from this error's own ActionFlags, so the list differs from one error to
            // the next.
            m_actionItemComboBox.Items.Clear();      

            int flags = error.ActionFlags;
            // Tests the bits 1, 2, 4, 8 and 16 of ActionFlags. For example, flags 0x0A yield i = 2
            // and i = 8. Each set bit other than Classify and Fix adds an item in bit order. The
            // action row is added only for the bit that matches the error's current status, so no
            // action row is added if none matches.
            for (int i = 1; i <= 0x10; i *= 2)
            {
                if ((flags & i) == i)
                {
                    ValidationAction action = new ValidationAction((ValidationAction.ActionCode)i,
                       error.GetValidationError().FixedActionDisplayString);

                    // Currently, the Classify and Fix actions are disabled:
                    if (((ValidationAction.ActionCode)i != ValidationAction.ActionCode.kClassify) &&
                        ((ValidationAction.ActionCode)i != ValidationAction.ActionCode.kFix))
                    {
                        // Add to Combobox:
                        m_actionItemComboBox.Items.Add(action.DisplayName);

                        // the action type cell
                        if (i == (int)ValidationErrorManager.GetCorrespondingActionCode(error.Status ))
                        {
                            // the action cell
                            DataGridViewTextBoxCell cellAction = new DataGridViewTextBoxCell();
                            // Label cell in the name column of the action row.
                            cellAction.Value = LocalResources.IDS_ERROR_ACTION;

                            rowAction.Cells.Add(cellAction);

                            #region the actionType cell           
                            DataGridViewTextBoxCell cellActionType = new DataGridViewTextBoxCell();
                            // Shows the name of the current action; SelectedIndexChanged later
                            // overwrites this value with the chosen item.
                            cellActionType.Value = action.DisplayName;

                            // Associate the Cell to the Combobox:
                            cellActionType.Tag = m_actionItemComboBox;
                            // SelectedIndexChanged and ResetComboBoxPosition work only through this
                            // cell, and only while its Tag is the combo box.
                            m_actionItemComboBox.AssociatedCell = cellActionType;
                            rowAction.Cells.Add(cellActionType);

                            // With the error as the row Tag, selecting this row sends the error's
                            // ActionHelperString.
                            rowAction.Tag = error;
                            // Added after every detail row, so its index equals the number of
                            // details; AddErrorDetails finds it by that index.
                            m_errorDetailsGridView.Rows.Add(rowAction);

                            // Select Current Action in Combobox:
                            m_actionItemComboBox.SelectedItem = m_actionItemComboBox.Items[m_actionItemComboBox.Items.Count - 1];

                            #endregion
                        }
                    }
                }
            }

        }

        public void DisplayErrorDetails(StringCollection errorGuids)
        {            
            // Set before anything else, so selection changes made while the rows are rebuilt run
            // no action.
            m_comboBoxEventSkipped = true;
            m_errorDetailsGridView.Rows.Clear();     
            
            // Kept as the same collection object; a later action runs on every guid in it.
            m_validationErrorGuids = errorGuids;            
           
            // An empty collection leaves the grid empty and m_validationErrorGuid unchanged.
            if(errorGuids.Count == 0)
            {
                m_comboBoxEventSkipped = false;
                return;
            }

            // The first guid builds the rows and the combo box. GetActionCodeFromDisplayName later
            // maps names back using this error's flags.
            m_validationErrorGuid = errorGuids[0];            
            
            DisplayErrorDetails(m_validationErrorGuid);            
            
            // Every further guid is merged into the rows built for the first one.
            if(errorGuids.Count > 1)
            {
                for(int i = 1; i < errorGuids.Count; i ++)
                {
                    AddErrorDetails(errorGuids[i]);
                }
            }

            m_comboBoxEventSkipped = false;
        }

        /// <summary>
        /// Add Error Details to the existing grid view. We reuse the grid view,originally created by
        /// the first guid, to add (common) detailed information for the rest error guids. If the 
        /// detailed information can't be shared, the error detailed information can't be added here and
        /// we won't allow to mass fix the error.
        /// </summary>
        /// <param name="errorGuid"></param>
        private void AddErrorDetails(string errorGuid)
        {
            // Same precondition as the single-guid display: the guid must map to a
            // BaseValidationError.
            BaseValidationError error = m_validationMgr.Errors[errorGuid] as BaseValidationError;

            LinkedList<ValidationDetail> errorDetails = new LinkedList<ValidationDetail>();
            error.TryGetDetails(errorDetails);

            // Detail i is compared with the value cell of row i by position. For example, if the
            // first error shows "A" and this one has "B", the cell becomes the multiple-values
            // text, and later errors are compared with that text.
            int detailCounter = 0;
            foreach(ValidationDetail detail in errorDetails)
            {                
                if (m_errorDetailsGridView.Rows[detailCounter].Cells[1].Value.ToString() != detail.Value.ToString())
                {
                    m_errorDetailsGridView.Rows[detailCounter].Cells[1].Value = LocalResources.IDS_MULTIPLE_VALUES;
                }

                detailCounter ++;
            }

            // After the loop, detailCounter points to the row after this error's details, which is
            // the action row when the detail counts match.
            ValidationAction action = new ValidationAction(ValidationErrorManager.GetCorrespondingActionCode(error.Status ), 
                error.GetValidationError().FixedActionDisplayString);
            // When this error's current action differs, the action cell shows the multiple-actions
            // text and the combo box moves to its first item. The caller's skip flag keeps that
            // selection change from running an action.
            if(m_errorDetailsGridView.Rows[detailCounter].Cells[1].Value.ToString() != action.DisplayName)
            {
                m_errorDetailsGridView.Rows[detailCounter].Cells[1].Value = LocalResources.IDS_MULTIPLE_ACTIONS;
                m_actionItemComboBox.SelectedIndex = 0;
            }            
        }

        private void ResetComboBox()
        {
            // Summaries have no action row, so the items are emptied as well.
            m_actionItemComboBox.Items.Clear();
            // Without an associated cell, SelectedIndexChanged ignores the combo box, and
            // ResetComboBoxPosition leaves it where it is.
            m_actionItemComboBox.AssociatedCell = null;
            // Hidden so it does not stay over a summary row.
            m_actionItemComboBox.Visible = false;
        }
        #endregion

        #region private event handler

        /// <summary>
        /// Does nothing; it exists because InitializeComponent subscribes it.
        /// </summary>
        private void m_errorDetailsGridView_Leave(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The action value cell is the only cell tagged with the combo box. Entering it lays the
        /// combo box over the cell's rectangle, selects the cell's text in it, and gives it focus
        /// and mouse capture. CellMouseDown does the same for clicks.
        /// </summary>
        private void m_errorDetailsGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = m_errorDetailsGridView.Rows[e.RowIndex];
            if (row != null)
            {
                DataGridViewCell cell = row.Cells[e.ColumnIndex];

                if (cell != null && cell.Tag != null && cell.Tag == m_actionItemComboBox)
                {
                    Rectangle rec =
                        m_errorDetailsGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                    // The rectangle is grid-relative, which matches the combo box's parent.
                    m_actionItemComboBox.Location = new Point(rec.X, rec.Y);
                    m_actionItemComboBox.Size = rec.Size;
                    m_actionItemComboBox.Visible = true;
                    m_actionItemComboBox.SelectText(cell.Value.ToString());
                    m_actionItemComboBox.Focus();
                    m_actionItemComboBox.Capture = true;
                }
            }
        }
 
        /// <summary>
        /// Leaving the action value cell hides the combo box; other cells leave it as it is.
        /// </summary>
        private void m_errorDetailsGridView_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = m_errorDetailsGridView.Rows[e.RowIndex];
            if (row != null)
            {
                DataGridViewCell cell = row.Cells[e.ColumnIndex];
                if (cell != null && cell.Tag != null && cell.Tag == m_actionItemComboBox)
                {
                    m_actionItemComboBox.Visible = false;
                }
            }
        }

        /// <summary>
        /// Also hides the combo box when it loses focus without a cell change.
        /// </summary>
        private void m_actionItemComboBox_Leave(object sender, EventArgs e)
        {
            m_actionItemComboBox.Visible = false;
        }

        /// <summary>
        /// KeepFocus stays true while the list is open, and DropDownClosed clears it again.
        /// </summary>
        void m_actionItemComboBox_DropDown(object sender, EventArgs e)
        {
            ShowReport.ps.KeepFocus = true;
        }
        
        void m_actionItemComboBox_DropDownClosed(object sender, EventArgs e)
        {
            ShowReport.ps.KeepFocus = false;
        }

        /// <summary>
        /// Selects the item whose text equals the given name, which goes through
        /// SelectedIndexChanged and its skip checks. A name that matches no item does nothing.
        /// </summary>
        public void PerformAction(string actionDisplayName)
        {
            if(m_actionItemComboBox != null)
            {
                for(int i = 0; i < m_actionItemComboBox.Items.Count; i ++)
                {
                    string item = m_actionItemComboBox.Items[i].ToString();

                    if(item == actionDisplayName)
                    {
                        m_actionItemComboBox.SelectedIndex = i;

                        return;
                    }            
                }
            }
        }

        /// For remove errors for global, drawing and composite view
        public delegate void ErrorsRemovedHandler(object Sender, ErrorsRemovedArgs args);
        /// <summary>
        /// Raised after an Erase, or after an Ignore while the parent hides ignored errors. It
        /// carries only the errors whose action succeeded.
        /// </summary>
        public event ErrorsRemovedHandler ErrorsRemovedEvent;

        public class ErrorsRemovedArgs : EventArgs
        {
            public enum ErrorRemoveOperation
            {
                Erase,
                Ignore
            };

            public readonly object sender;
            public readonly ErrorRemoveOperation removeOperation;
            public readonly StringCollection ErrorGuids;

            /// <summary>
            /// Each element of removedErrors must be a BaseValidationError, because its Guid is
            /// read without a null check.
            /// </summary>
            public ErrorsRemovedArgs(object sender, ArrayList removedErrors, 
                                     ErrorRemoveOperation removeOperation)
            {
                this.sender = sender;
                this.removeOperation = removeOperation;
                this.ErrorGuids = new StringCollection();
                foreach(object error in removedErrors)
                {
                    ErrorGuids.Add((error as BaseValidationError).Guid);
                }                
            }
        }

        /// for ignore errors for global, drawing and composite view
        public delegate void ErrorsIgnoredHandler(object Sender, ErrorsIgnoredArgs args);
        /// <summary>
        /// Raised after an Ignore while the parent shows ignored errors, so the rows can stay and
        /// be updated.
        /// </summary>
        public event ErrorsIgnoredHandler ErrorsIgnoredEvent;

        public class ErrorsIgnoredArgs : EventArgs
        {
            public readonly object sender;
            public readonly StringCollection ErrorGuids;

            public ErrorsIgnoredArgs(object sender, ArrayList ignoredErrors)
            {
                this.sender = sender;
                this.ErrorGuids = new StringCollection();;
                foreach(object error in ignoredErrors)
                {
                    ErrorGuids.Add((error as BaseValidationError).Guid);
                }                
            }
        }       

        public delegate void RefreshIgnoredHandler(object Sender, EventArgs args);
        /// <summary>
        /// Raised for every other action code, including kUnassigned when the chosen name matches
        /// no action.
        /// </summary>
        public event RefreshIgnoredHandler RefreshIgnoredEvent;

        /// <summary>
        /// Clears bInDropList and then calls the handler directly, so the current selection is
        /// applied even when the index did not change.
        /// </summary>
        public void m_actionItemComboBox_EnterInDropDownList()
        {
            m_actionItemComboBox.bInDropList = false;
            m_actionItemComboBox_SelectedIndexChanged(m_actionItemComboBox, EventArgs.Empty);
        }

        /// <summary>
        /// Applies the chosen action to every stored guid. It then saves the errors of each drawing
        /// involved and raises the matching event.
        /// </summary>
        void m_actionItemComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped while DisplayErrorDetails(StringCollection) rebuilds the rows.
            if (m_comboBoxEventSkipped)
            {
                return;
            }
            
            // While bInDropList is true no action runs; m_actionItemComboBox_EnterInDropDownList
            // clears it and calls back in.
            if(m_actionItemComboBox.bInDropList == true)
            {
                return;
            }

            ArrayList errorsToRemove = new ArrayList();

            // Runs only while the combo box is tied to a cell of this grid; ResetComboBox clears
            // that tie for summaries.
            if (m_actionItemComboBox.AssociatedCell != null && 
                m_actionItemComboBox.AssociatedCell.DataGridView == m_errorDetailsGridView)
            {
                // Update the model:
                m_actionItemComboBox.AssociatedCell.Value = m_actionItemComboBox.SelectedItem;

                // Get the action:
                ValidationAction.ActionCode actionCode =
                    GetActionCodeFromDisplayName(m_actionItemComboBox.SelectedItem as string);

                // The active document stays locked only while the actions run below; the lock is
                // released before any drawing is saved.
                DocumentLock acDocLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
                if (null != acDocLock)
                {
                    AcPpValidationErrorCollection errors = m_validationMgr.Errors;

                    // Because we need to query AutoCAD objects when doing actions (like PnPErase(ErasePID)), we need to start up the modeless operation to 
                    // end AutoCAD's query transaction in moveble control. If not, AutoCAD will throw an exception before executing the actions.
                    CommonUIUtils.startModelessOperation("PNP_VALCMD", "P&ID Validation Action");

                    // Handling the look-up validation errors
                    List<BaseValidationError> lookUpErrors = new List<BaseValidationError>();
                    // Each stored guid gets the same action code, derived from the first error's
                    // flags.
                    foreach (string errorGuid in m_validationErrorGuids)
                    {
                        // Every selected error is listed for saving, whether or not its action
                        // succeeds.
                        BaseValidationError err = errors[errorGuid] as BaseValidationError;

                        // Every selected error is kept, whether or not its action succeeded, so
                        // each of their drawings is saved below.
                        lookUpErrors.Add(err); // save a lookup error for later usage
                        
                        // Get the data link:
                        DataLinksManager linksMgr = null;
                        // Only a DrawingError whose drawing belongs to a loaded project gets a
                        // links manager. Any other error is skipped for the action but still
                        // listed for saving.
                        DrawingError drawingError = err as DrawingError;
                        if (null != drawingError)
                        {
                            PnPProjectDrawing drawing = ValidationUtils.GetProjectDrawingFromDrawingGuid(drawingError.DrawingGuid);
                            if (null != drawing)
                            {
                                Project project = drawing.OwnerProject;
                                if (null != project)
                                {
                                    if (project.Isloaded())
                                    {
                                        linksMgr = project.DataLinksManager;
                                    }
                                }
                            }
                        }

                        // Execute is called only with a links manager. On success the status is
                        // set to match the action, and the error joins the list passed to the
                        // events; on failure the status stays as it was.
                        if ((linksMgr != null) && (Actions.Execute(linksMgr, actionCode, err.GetValidationError())))
                        {
                            err.Status = ValidationErrorManager.GetCorrespondingErrorStatus(actionCode);

                            errorsToRemove.Add(err);
                        }
                    }

                    // End Modeless Operation. Note that this function can be nested.
                    CommonUIUtils.endModelessOperation("PNP_VALCMD", "P&ID Validation Action");
                    // Released only after the modeless operation has ended.
                    acDocLock.Dispose();

                    // if there is a lookup error in the list, we need to remove it from document's lookup manager        
                    // Each drawing is saved once, however many of its errors were selected.
                    HashSet<string> savedDrawingGuids = new HashSet<string>();
                    // For each distinct drawing among the selected errors, all of that drawing's
                    // current errors are copied into a new ValidationErrorManager and saved to it.
                    // For example, three selected errors in two drawings give two saves.
                    foreach (BaseValidationError lookUpError in lookUpErrors)
                    if (null != lookUpError)
                    {
                        DrawingError drawingError = lookUpError as DrawingError;
                        if (null != drawingError)
                        {
                            PnPProjectDrawing drawing = ValidationUtils.GetProjectDrawingFromDrawingGuid(drawingError.DrawingGuid);
                            // HashSet.Add returns false for a guid already seen, which skips the
                            // repeat save.
                            if (null != drawing && savedDrawingGuids.Add(drawing.DrawingGuid))
                            {
                                AcPpValidationErrorCollection drawingErrors = errors.GetDrawingErrors(drawing.DrawingGuid);
                                // A drawing with no errors left in the manager is not saved.
                                if (drawingErrors.Count > 0)
                                {
                                    ValidationErrorManager errorMgr = new ValidationErrorManager();
                                    foreach (IAcPpValidationError error in drawingErrors)
                                    {
                                        BaseValidationError bve = error as BaseValidationError;
                                        errorMgr.AddUniqueError(bve.GetValidationError());
                                    }

                                    errorMgr.Save(drawing);                                                                 
                                }                                  
                            }                            
                        }                        
                    }

                    // Executing post-action operations:
                    if (actionCode == ValidationAction.ActionCode.kErase
                        || (actionCode == ValidationAction.ActionCode.kIgnore && m_parentControl.HideIgnored))
                    {
                        // Built from errorsToRemove, so errors whose action failed are not
                        // reported.
                        ErrorsRemovedArgs args = new ErrorsRemovedArgs(this, errorsToRemove,
                            actionCode == ValidationAction.ActionCode.kErase ?
                            ErrorsRemovedArgs.ErrorRemoveOperation.Erase :
                            ErrorsRemovedArgs.ErrorRemoveOperation.Ignore);

                        if (ErrorsRemovedEvent != null)
                        {
                            ErrorsRemovedEvent(this, args);
                        }                        
                    }
                    else if (actionCode == ValidationAction.ActionCode.kIgnore
                        && !m_parentControl.HideIgnored)
                    {
                        // Ignore while ignored errors are shown: listeners get the guids to update
                        // in place.
                        ErrorsIgnoredArgs args = new ErrorsIgnoredArgs(this, errorsToRemove);

                        if (ErrorsIgnoredEvent != null)
                        {
                            ErrorsIgnoredEvent(this, args);
                        }
                    }
                    else if (actionCode != ValidationAction.ActionCode.kIgnore
                        && actionCode != ValidationAction.ActionCode.kErase)
                    {
                        // Any other action code raises the refresh event.
                        if(RefreshIgnoredEvent != null)
                        {
                            RefreshIgnoredEvent(this, new EventArgs());
                        }
                    }

                    // Event handlers may have rebuilt the grid, so the cell is reselected only if
                    // it still belongs to this grid.
                    if (m_actionItemComboBox.AssociatedCell != null)
                    {
                        if (m_actionItemComboBox.AssociatedCell.DataGridView == m_errorDetailsGridView)
                        {
                            m_actionItemComboBox.AssociatedCell.Selected = true;
                        }
                    }
      
                    // Returns focus to the grid after the combo box held it.
                    m_errorDetailsGridView.Focus();
                }
            }
        }

        /// <summary>
        /// Repeats the bit loop of DisplayErrorDetails over the flags of m_validationErrorGuid and
        /// returns the first code whose display name matches. Classify and Fix are checked here
        /// too. kUnassigned means no name matched.
        /// </summary>
        private ValidationAction.ActionCode GetActionCodeFromDisplayName(string displayName)
        {
            BaseValidationError error = m_validationMgr.Errors[m_validationErrorGuid] as BaseValidationError;
       
            int flags = error.ActionFlags;
            for (int i = 1; i <= 0x10; i *= 2)
            {
                if ((flags & i) == i)
                {
                    ValidationAction action = new ValidationAction((ValidationAction.ActionCode)i,
                       error.GetValidationError().FixedActionDisplayString);

                    if (displayName == action.DisplayName)
                    {
                        return (ValidationAction.ActionCode)i;
                    }
                }
            }
            return ValidationAction.ActionCode.kUnassigned;
        }

        /// <summary>
        /// Does nothing; it exists because InitializeComponent subscribes it.
        /// </summary>
        private void m_errorDetailsGridView_MouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Opens the combo box over the action cell on a click, as CellEnter does on entry. A null
        /// Tag simply fails the equality test.
        /// </summary>
        private void m_errorDetailsGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridViewRow row = m_errorDetailsGridView.Rows[e.RowIndex];
            if (row != null)
            {
                DataGridViewCell cell = row.Cells[e.ColumnIndex];

                if (cell != null && cell.Tag == m_actionItemComboBox)
                {
                    Rectangle rec =
                        m_errorDetailsGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
                    m_actionItemComboBox.Location = new Point(rec.X, rec.Y);
                    m_actionItemComboBox.Size = rec.Size;
                    m_actionItemComboBox.Visible = true;
                    m_actionItemComboBox.SelectText(cell.Value.ToString());
                    m_actionItemComboBox.Focus();
                    m_actionItemComboBox.Capture = true;
                }
            }
        }

        public delegate void DetailItemSelectionChangedHandler(object sender,
            DetailItemSelectionChangedArgs args);
        /// <summary>
        /// Listeners receive the helper text of the selected row, or an empty string when nothing
        /// is selected.
        /// </summary>
        public event DetailItemSelectionChangedHandler DetailItemSelectionChangedEvent;

        public class DetailItemSelectionChangedArgs : EventArgs
        {
            public readonly object sender;
            public readonly string description;
            public DetailItemSelectionChangedArgs(object sender, string description)
            {
                this.sender = sender;
                this.description = description;
            }
        }

        /// <summary>
        /// With exactly one cell selected, the row Tag decides the text: an error gives its
        /// ActionHelperString, a ValidationDetail gives its HelperString, and a string is sent as
        /// it is. No selection sends an empty string. The designer turns MultiSelect off, so more
        /// than one selected cell is not expected.
        /// </summary>
        void m_errorDetailsGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (m_errorDetailsGridView.SelectedCells.Count == 1)
            {
                if (DetailItemSelectionChangedEvent != null)
                {
                    object o = m_errorDetailsGridView.SelectedCells[0].OwningRow.Tag;

                    if (o != null && o is BaseValidationError)
                    {
                        BaseValidationError error = o as BaseValidationError;
                        DetailItemSelectionChangedEvent(this, new DetailItemSelectionChangedArgs(this,
                            error.GetValidationError().ActionHelperString));
                    }
                    else if (o.GetType() == typeof(ValidationDetail))
                    {
                        ValidationDetail detail = o as ValidationDetail;

                        DetailItemSelectionChangedEvent(this, new DetailItemSelectionChangedArgs(this,
                            detail.HelperString));
                    }
                    else if (o.GetType() == typeof(string))
                    {
                        DetailItemSelectionChangedEvent(this, new DetailItemSelectionChangedArgs(this,
                            o as string));
                    }
                }
            }
            else if (m_errorDetailsGridView.SelectedCells.Count == 0)
            {
                if (DetailItemSelectionChangedEvent != null)
                {
                    DetailItemSelectionChangedEvent(this, new DetailItemSelectionChangedArgs(this,
                        String.Empty));
                }
            }
        }

        /// <summary>
        /// Keeps the combo box over its cell when the column widths change.
        /// </summary>
        private void m_errorDetailsGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (m_actionItemComboBox.Visible)
            {
                ResetComboBoxPosition();
            }
        }

        /// <summary>
        /// Keeps the combo box over its cell when the grid scrolls.
        /// </summary>
        private void m_errorDetailsGridView_Scroll(object sender, ScrollEventArgs e)
        {
            if (m_actionItemComboBox.Visible)
            {
                ResetComboBoxPosition();
            }
        }

       /// <summary>
       /// Moves the visible combo box back over its associated cell. It does nothing when the combo
       /// box has no cell or the cell's Tag is no longer the combo box.
       /// </summary>
       private void ResetComboBoxPosition()
        {
            if (!m_actionItemComboBox.Visible)
            {
                return;
            }

            DataGridViewCell associatedCell = m_actionItemComboBox.AssociatedCell;

            if (associatedCell != null &&
                associatedCell.Tag == m_actionItemComboBox)
            {
                Rectangle rec =
                    m_errorDetailsGridView.GetCellDisplayRectangle(associatedCell.ColumnIndex,
                                                                  associatedCell.RowIndex, false);
                m_actionItemComboBox.Location = new Point(rec.X, rec.Y);
                m_actionItemComboBox.Size = rec.Size;
            }
        }

        /// <summary>
        /// Puts the description box directly under the visible rows and lets it fill the rest of
        /// the grid height. Two summary rows give y = 40 and height 72; three details plus the
        /// action row give y = 80 and height 32. Clearing rows does not run this handler.
        /// </summary>
        private void m_errorDetailsGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            int height = 0;
            foreach (DataGridViewRow row in m_errorDetailsGridView.Rows)
            {
                if (row.Visible)
                {
                    height += row.Height;
                }
            }

            m_detailDescription.Location = new System.Drawing.Point(0, height);
            m_detailDescription.Height = m_errorDetailsGridView.Height - height;
        }

        /// <summary>
        /// While the combo box list is open, Up and Down key messages aimed at it are reported as
        /// handled, so the parent control does not act on them as well.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (msg.HWnd.Equals(this.m_actionItemComboBox.Handle) && m_actionItemComboBox.DroppedDown)
            {
                if (msg.Msg == 0x100 || msg.Msg == 0x104)
                {
                    if (keyData == Keys.Up || keyData == Keys.Down)
                    {
                        // Make sure the UP/DOWN KEY event not handled by the parent control/form,
                        // Because it allows us 2 ways to change combox value, by combox itself
                        return true;
                    }
                }
            }
            // All other keys go through the default handling.
            return base.ProcessCmdKey(ref msg, keyData);
        }


        /// <summary>
        /// The tooltip repeats the whole description, so text cut off by the box's size can still
        /// be read.
        /// </summary>
        private void m_detailDescription_MouseHover(object sender, EventArgs e)
        {
            m_descriptionToolTip.SetToolTip(m_detailDescription, m_detailDescription.Text);
        }


        #endregion
    }
}
