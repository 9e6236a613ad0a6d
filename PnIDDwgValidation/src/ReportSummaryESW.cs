/*
 * Hosts the validation report inside an AutoCAD palette. A multi-select tree groups validation
 * errors as root, drawing, rule and error nodes, and a drawing keeps its ignored-errors folder as
 * its last child; a details grid below shows the current selection. RSNodeManager builds and
 * queries that tree, and every TreeNode's Tag is an RSNodeTag subclass that keeps its guid in the
 * node's Name, so nodes are found by guid with Nodes.Find and errors are looked up by guid in the
 * validation manager's Errors collection. Selecting an error node zooms to and highlights its
 * entities, and some highlights wait in m_deferHighlightIds until a ZOOM command ends. Buttons and
 * menu items run full or partial revalidation, open drawings for editing, or hand error actions to
 * the grid, whose events feed changes back into the tree. RefreshTreeView must run first, because
 * the node manager has no root tag until RebuildRoot creates one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.PnPCommonUiUtils;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.Validation;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// Palette page that ties the error tree, the details grid and AutoCAD document and command
    /// events together. Its constructor needs the validation manager whose Errors it displays and
    /// the palette set it may show or hide.
    /// </summary>
    internal class ReportSummaryESW : UserControl
    {
        /// <summary>
        /// Pixel gap kept between the bottom of the details grid and the bottom of the split
        /// container when the splitter is moved after rows are added.
        /// </summary>
        private const int PANEL2MARGIN = 5;

        /// <summary>
        /// Created on first use by the NodeManager property, so it always wraps
        /// m_errorValidationTree and m_validationMgr.
        /// </summary>
        private RSNodeManager m_nodeMgr;
        private AcPpValidationManager m_validationMgr;
        /// <summary>
        /// Palette set passed to the constructor; every use checks it for null before reading or
        /// setting Visible.
        /// </summary>
        private PaletteSet m_ps;
        /// <summary>
        /// Read by DocumentManager_DocumentCreated. When it is true and the palette is hidden,
        /// opening a drawing of the current project shows the palette again and resets the flag to
        /// false, so that reshow happens once per setting.
        /// </summary>
        private bool m_hideOnZeroDoc;
        private System.ComponentModel.IContainer components;
        private MultiSelectTreeView m_errorValidationTree;
        private Label m_errorValidationLabel;
        private CollapsibleButton m_detailsCollapsibleButton;
        private ErrorDetailsGrid m_errorDetailsGrid;
        private ContextMenuStrip m_validationTreeContextMenuStrip;
        private ToolStripMenuItem m_expandAllMenuItem;
        private ToolStripMenuItem m_collapseAllMenuItem;
        private ToolStripSeparator m_collapseSeparator;
        private ToolStripMenuItem m_expandMenuItem;
        private ToolStripMenuItem m_collapseMenuItem;
        private ToolStripMenuItem m_refreshAllMenuItem;
        private ToolStripSeparator m_refreshAllSeparator;
        private ToolStripMenuItem m_noneMenuItem;
        private ToolStripMenuItem m_fixMenuItem;
        private ToolStripMenuItem m_eraseMenuItem;
        private ToolStripMenuItem m_ignoreMenuItem;
        private ToolStripSeparator m_openForEditingSeparator;
        private ToolStripMenuItem m_openForEditingMenuItem;
        private ToolStripMenuItem m_classifyMenuItem;
        private System.Windows.Forms.ToolTip m_refreshToolTip;
        private SplitContainer m_splitContainer;
        private Button m_refreshButton;
        private ToolStripSeparator m_refreshSeparator;
        private ToolStripMenuItem m_refreshMenuItem;
        private System.Windows.Forms.ToolTip m_checkBoxTip;
        private Button m_valSettingButton;
        private CheckBox m_chkHideIgnored;
        private System.Windows.Forms.ToolTip m_valSettingTip;
        /// <summary>
        /// Entities queued for highlighting by zoomAndHighlightObject. Document_CommandInputEnd
        /// highlights them when a ZOOM command ends and then empties the list. Each new zoom clears
        /// the list first, so only the latest selection's entities are queued.
        /// </summary>
        private List<ObjectId> m_deferHighlightIds = new List<ObjectId>();

        /// <summary>
        /// Wires the control to AutoCAD: document-level events keep command handlers attached to
        /// every drawing as drawings come and go, and the handlers for documents already open are
        /// attached here. The order matters, because InitializeComponent must create the child
        /// controls before their text, parent link and events are set.
        /// </summary>
        public ReportSummaryESW(AcPpValidationManager validationMgr, PaletteSet ps)
        {
            this.m_validationMgr = validationMgr;
            InitializeComponent();
            this.m_chkHideIgnored.Text = LocalResources.IDS_CHECKHIDDEN;
            this.m_errorDetailsGrid.ParentControl = this;
            this.m_ps = ps;

            AcadApplication.DocumentManager.DocumentDestroyed += new DocumentDestroyedEventHandler(DocumentManager_DocumentDestroyed);
            AcadApplication.DocumentManager.DocumentCreated += new DocumentCollectionEventHandler(DocumentManager_DocumentCreated);
            AcadApplication.DocumentManager.DocumentToBeDestroyed += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDestroyed);

            DocumentCollection docs = AcadApplication.DocumentManager;
            // Documents opened before this control existed raise no DocumentCreated event for it,
            // so their command events are hooked directly.
            foreach (Document doc in docs)
            {
                doc.CommandWillStart += new CommandEventHandler(Document_CommandWillStart);
                doc.CommandEnded += new CommandEventHandler(Document_CommandInputEnd);
                doc.CommandCancelled += new CommandEventHandler(Document_CommandCancelled);
            }

            this.m_detailsCollapsibleButton.Title = LocalResources.IDS_COLLAPSIBLE_BUTTON_TEXT;
            // Each time rows are added to the details grid, the splitter is moved so the grid
            // keeps its full height.
            this.m_errorDetailsGrid.ErrorDetailsGridView.RowsAdded += new DataGridViewRowsAddedEventHandler(ErrorDetailsGridView_RowsAdded);
            this.m_errorValidationLabel.MouseHover += new EventHandler(m_errorValidationLabel_MouseHover);
        }

        private void ErrorDetailsGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Puts the splitter where the grid plus PANEL2MARGIN fits below it. For a 400-pixel
            // container and a 150-pixel grid, the distance is 400 - (150 + 5) = 245.
            this.m_splitContainer.SplitterDistance = this.m_splitContainer.Height - (this.m_errorDetailsGrid.Height + PANEL2MARGIN);
        }

        public void RefreshProjectName(string projNameStr)
        {
            // The label text is the localized prefix followed directly by the project name.
            // m_errorValidationLabel_MouseHover shows the same text as a tooltip because the label
            // can be cut off.
            this.m_errorValidationLabel.Text = LocalResources.IDS_LABLE_ERRORVALIDATION_ESW + projNameStr;
        }

        /// <summary>
        /// Keeps the tree in line with the hide-ignored checkbox without a full rebuild. Showing
        /// ignored errors adds each ignored BaseValidationError back through RootAddError, which
        /// files it under the ignored folder of its drawing and creates the drawing and folder
        /// nodes when they are absent. Hiding removes each drawing's ignored folder together with
        /// its whole subtree.
        /// </summary>
        private void m_chkHideIgnored_CheckedChanged(object sender, EventArgs e)
        {
            RSNodeManager nmgr = this.NodeManager;
            ICollection<TreeNode> ignoredNodes = nmgr.RootGetIgnoredNodes();
            bool showIgnored = this.ShowIgnored;
            if (showIgnored)
            {
                AcPpValidationErrorCollection errors = nmgr.ValidationManager.Errors;
                foreach (IAcPpValidationError error in errors)
                {
                    BaseValidationError bve = error as BaseValidationError;
                    // Errors that are not BaseValidationError, or that are not ignored, are
                    // already in the tree and are passed over.
                    if (bve != null && bve.IsIgnored)
                    {
                        nmgr.RootAddError(bve, showIgnored);
                    }
                }
            }
            else
            {
                // Removes only the folder nodes themselves, through TreeNode.Remove rather than
                // through the tree view's DeleteNodes used elsewhere.
                nmgr.DeleteNodesNoPruning(ignoredNodes);
            }
            nmgr.TreeViewUpdate();
        }

        private void ReportSummaryESW_Resize(object sender, EventArgs e)
        {
            // The label stretches from its own left edge to the settings button, minus its right
            // margin, and never goes below zero. With the button at 200, the label at 10 and a
            // margin of 3, the width is 187.
            int width = this.m_valSettingButton.Left - this.m_errorValidationLabel.Left - this.m_errorValidationLabel.Margin.Right;
            this.m_errorValidationLabel.Width = width > 0 ? width : 0;
        }

        private void m_detailsCollapsibleButton_ExpandStateChanged(object sender, EventArgs args)
        {
            // The details panel is hidden exactly while the collapsible button is collapsed.
            if (this.m_detailsCollapsibleButton.Expanded)
            {
                this.m_splitContainer.Panel2Collapsed = false;
                return;
            }
            this.m_splitContainer.Panel2Collapsed = true;
        }

        private void ReportSummaryESW_Load(object sender, EventArgs e)
        {
            // The image keys added here are the ones the node tags assign: Root, Error,
            // IgnoredError, Dwg, DwgReadonly and Type. The error bitmap serves both Root and
            // Error, and Type and Folder share one image.
            ImageList imageList = new ImageList();
            Bitmap errorLogo = LocalResources.ErrorLogo;
            // The colour of the top-left pixel becomes transparent, so each of these bitmaps must
            // have its background colour in that corner.
            errorLogo.MakeTransparent(errorLogo.GetPixel(0, 0));
            Bitmap ignoredError = LocalResources.IgnoredError;
            ignoredError.MakeTransparent(ignoredError.GetPixel(0, 0));
            imageList.Images.Add("Root", errorLogo);
            imageList.Images.Add("Error", errorLogo);
            imageList.Images.Add("IgnoredError", ignoredError);
            imageList.Images.Add("Dwg", LocalResources.acaddwg);
            imageList.Images.Add("DwgReadonly", LocalResources.acaddwgReadonly);
            imageList.Images.Add("Type", LocalResources.ErrorType);
            imageList.Images.Add("Folder", LocalResources.ErrorType);
            this.m_errorValidationTree.ImageList = imageList;
        }

        public void RefreshTreeView()
        {
            // An exception during the rebuild is shown in a message box; the tree can be left
            // partly built.
            try
            {
                // Rebuilds the whole tree from the validation manager's errors. This is the call
                // that creates the root tag that every other root-walking node-manager method
                // needs.
                this.NodeManager.RebuildRoot(this.ShowIgnored);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(this, ex.Message, LocalResources.IDS_ERROR_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// With nothing selected, or the root selected, the button runs the full validation
        /// command. Otherwise only the selection is revalidated, and only when SelectedNode allows
        /// refresh; error nodes, ignored folders and rules inside an ignored folder do not.
        /// </summary>
        private void m_refreshButton_Click(object sender, EventArgs e)
        {
            if (!CanExecuteCommand())
                return;
            RSNodeManager nmgr = this.NodeManager;
            TreeNode node = nmgr.SelectedNode;
            if (nmgr.SelectedNodeCount == 0 || nmgr.IsRootNode(node))
            {
                ValidateCommands.ValidateCommand();
                return;
            }
            if (nmgr.NodeIsRefreshAllowed(node))
            {
                RefreshOnSelectedNodes();
            }
        }

        /// <summary>
        /// Gate used by buttons and menu items before they start an AutoCAD command. It refuses
        /// when AutoCAD is busy (after showing the busy warning) or when the active document has no
        /// editor, and it allows the action when there is no active document. When the editor is
        /// inside a command, it sends the cancel string and returns true straight away, without
        /// waiting for the cancel to finish.
        /// </summary>
        private bool CanExecuteCommand()
        {
            if (IsAcadBusy(true, this))
                return false;
            Document doc = AcadApplication.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return true;
            Editor editor = doc.Editor;
            if (editor == null)
                return false;
            if (!editor.IsQuiescent)
            {
                // Cancel the running command.
                doc.SendStringToExecute("\u0003\u0003", true, false, false);
            }
            return true;
        }

        private void DocumentManager_DocumentDestroyed(object sender, DocumentDestroyedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the palette again for a newly opened drawing of the current project when the
        /// palette was hidden with m_hideOnZeroDoc set and the error history belongs to this
        /// project, then attaches the command handlers to the new document. When the document count
        /// is above zero and no minimal project is loaded, the method returns before those handlers
        /// are attached, so that document's commands are not seen by this control.
        /// </summary>
        private void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            if (AcadApplication.DocumentManager.Count > 0)
            {
                Document doc = e.Document;
                if (!ValidationUtils.GetIsMinimalProjectLoaded())
                    return;
                if (this.m_ps != null && !this.m_ps.Visible && this.m_hideOnZeroDoc &&
                    ValidationUtils.GetIsCurrentProjectDwgFile(doc.Name) &&
                    ValidationSingleton.ErrorHistory.IsMatchingCurrentProject)
                {
                    this.m_ps.Visible = true;
                    this.m_hideOnZeroDoc = false;
                }
            }
            // The same three handlers are removed in DocumentManager_DocumentToBeDestroyed, so a
            // document carries them only while it is open.
            e.Document.CommandWillStart += new CommandEventHandler(Document_CommandWillStart);
            e.Document.CommandEnded += new CommandEventHandler(Document_CommandInputEnd);
            e.Document.CommandCancelled += new CommandEventHandler(Document_CommandCancelled);
        }

        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            // Removing with a new delegate works because delegates compare equal when their target
            // and method match, so the handlers added earlier are detached.
            e.Document.CommandWillStart -= new CommandEventHandler(Document_CommandWillStart);
            e.Document.CommandEnded -= new CommandEventHandler(Document_CommandInputEnd);
            e.Document.CommandCancelled -= new CommandEventHandler(Document_CommandCancelled);
        }

        /// <summary>
        /// Disables the whole control while the block editor is being entered and the palette is
        /// visible, so tree actions cannot run against the block being edited. The name comparison
        /// ignores case.
        /// </summary>
        private void Document_CommandWillStart(object sender, CommandEventArgs e)
        {
            if (String.Compare(e.GlobalCommandName, "BEDIT", true) == 0 ||
                String.Compare(e.GlobalCommandName, "-BEDIT", true) == 0)
            {
                if (this.m_ps != null && this.m_ps.Visible)
                {
                    this.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Reacts to finished commands. Clean-screen commands hide or show the palette held in
        /// ShowReport.ps, BCLOSE re-enables the control once BLOCKEDITOR is no longer 1, and the
        /// end of a ZOOM applies the highlights queued in m_deferHighlightIds.
        /// </summary>
        private void Document_CommandInputEnd(object sender, CommandEventArgs e)
        {
            // BLOCKEDITOR is read for every ended command, before the command name is tested,
            // although only the BCLOSE branch uses it.
            short blockEditor = (short)AcadApplication.GetSystemVariable("BLOCKEDITOR");
            bool inBlockEditor = blockEditor == 1;
            if (String.Compare(e.GlobalCommandName, "CLEANSCREENON", true) == 0)
            {
                if (ShowReport.ps != null && ShowReport.ps.Visible)
                {
                    ShowReport.ps.Visible = false;
                }
            }
            else if (String.Compare(e.GlobalCommandName, "CLEANSCREENOFF", true) == 0)
            {
                if (ShowReport.ps != null && !ShowReport.ps.Visible)
                {
                    ShowReport.ps.Visible = true;
                }
            }
            else if (String.Compare(e.GlobalCommandName, "BCLOSE", true) == 0)
            {
                if (this.m_ps != null && !inBlockEditor)
                {
                    this.Enabled = true;
                }
            }
            else if (this.m_deferHighlightIds.Count > 0 && String.Compare(e.GlobalCommandName, "ZOOM", true) == 0)
            {
                try
                {
                    Document doc = (Document)sender;
                    Database db = doc.Database;
                    using (doc.LockDocument(DocumentLockMode.Write, "VALIDATE_HIGHLIGHT", "VALIDATE_HIGHLIGHT", true))
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId id in this.m_deferHighlightIds)
                            {
                                Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                                ent.Highlight();
                            }
                            tr.Commit();
                        }
                    }
                }
                catch
                {
                }
                this.m_deferHighlightIds.Clear();
            }
        }

        /// <summary>
        /// A cancelled BEDIT or -BEDIT leaves the control enabled only if the block editor did not
        /// open, that is, when BLOCKEDITOR reads 0.
        /// </summary>
        private void Document_CommandCancelled(object sender, CommandEventArgs e)
        {
            if (e.GlobalCommandName == "BEDIT" || e.GlobalCommandName == "-BEDIT")
            {
                short blockEditor = (short)AcadApplication.GetSystemVariable("BLOCKEDITOR");
                this.Enabled = blockEditor == 0;
            }
        }

        /// <summary>
        /// The grid's description text follows the detail row that is selected in the grid.
        /// </summary>
        private void m_errorDetailsGrid_DetailItemSelectionChangedEvent(object sender, ErrorDetailsGrid.DetailItemSelectionChangedArgs args)
        {
            this.m_errorDetailsGrid.Description = args.description;
        }

        /// <summary>
        /// Brings the error's entity into view and highlights what belongs to the error. The target
        /// is the error's own object, or its first issue object when it has none. The target's
        /// drawing is opened when not yet open, and is made the active document when activation is
        /// allowed. A zoom window is computed from the entity and, for most error types, its issue
        /// objects, and is sent through CommonUIUtils.sendToZoom. Some highlights are applied at
        /// once and others are queued until ZOOM ends. erased is set when the target or an issue
        /// object has been erased, and RefreshDetails then deletes the error.
        /// </summary>
        private void zoomAndHighlightObject(DrawingError de, string resolvedFilePath, DataLinksManager dlm, out bool erased)
        {
            erased = false;
            if (IsAcadBusy(true, this))
                return;
            if (dlm == null)
                return;
            if (de == null)
                return;

            // default(PpObjectId) is the null id. If neither the error's object nor an issue
            // object is set, the method returns with erased still false.
            PpObjectId ppId = default(PpObjectId);
            if (!de.ObjectId.IsNull)
            {
                ppId = de.ObjectId;
            }
            else if (de.IssueObjectIds.Count > 0)
            {
                ppId = de.IssueObjectIds.First.Value;
            }
            if (ppId.IsNull)
                return;

            DocumentCollection docs = AcadApplication.DocumentManager;
            bool isOpen = false;
            foreach (Document doc in docs)
            {
                if (String.Compare(doc.Name, resolvedFilePath, true) == 0)
                {
                    isOpen = true;
                    break;
                }
            }
            // The drawing is opened only when it is not already open and the file exists. Any
            // failure to open is swallowed, and the id mapping below then decides whether to go
            // on.
            if (!isOpen && File.Exists(resolvedFilePath))
            {
                try
                {
                    docs.Open(resolvedFilePath);
                }
                catch (System.Exception)
                {
                }
            }

            // An id whose Database is null could not be mapped into a loaded drawing, so there is
            // nothing to show.
            ObjectId id = dlm.MakeAcDbObjectId(ppId);
            if (id.Database == null)
                return;

            Database workingDb = HostApplicationServices.WorkingDatabase;
            // When the entity lives in another drawing, that drawing must be open, and it becomes
            // the active document if activation is enabled. With activation disabled, the code
            // goes on without switching.
            if (workingDb != id.Database)
            {
                Document ownerDoc = docs.GetDocument(id.Database);
                if (ownerDoc == null)
                    return;
                if (docs.DocumentActivationEnabled && !ownerDoc.IsActive)
                {
                    docs.MdiActiveDocument = ownerDoc;
                }
            }
            // Clears any earlier highlight in the active document before this error's entities are
            // highlighted.
            ValidationUtils.UnHighlightAllInActiveDoc();

            // The transaction is committed and disposed in the outer finally on every path,
            // including the early return for an erased entity.
            Transaction tr = id.Database.TransactionManager.StartTransaction();
            try
            {
                try
                {
                    // Opening with openErased set to true lets an erased entity be detected
                    // through IsErased instead of making GetObject fail.
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead, true);
                    if (ent.IsErased)
                    {
                        MessageBox.Show(this, LocalResources.IDS_ENTITY_ERASED_PROMPT, LocalResources.IDS_ERROR_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        ent.Dispose();
                        erased = true;
                        return;
                    }

                    // zoomFactor = 2 * (1 - InteractiveZoomFactor) is how far the window grows
                    // beyond the extents on each side, as a fraction of their size. An
                    // InteractiveZoomFactor of 0.75 gives 0.5.
                    double zoomFactor = 2f * (1f - Project.InteractiveZoomFactor);
                    Point3d maxPt = default(Point3d);
                    Point3d minPt = default(Point3d);
                    try
                    {
                        Point3d center = default(Point3d);
                        bool usePoint = de.UsePoint;
                        if (usePoint)
                        {
                            center = de.Point;
                        }
                        else
                        {
                            Extents3d extents = ent.GeometricExtents;
                            bool includeIssueObjects = true;
                            // For size mismatch, spec mismatch and flow-direction conflicts, the
                            // window covers the primary entity alone. For other errors, the
                            // extents grow to take in every issue object that can be opened.
                            if (de is DrawingErrorSizeMismatch || de is DrawingErrorSpecMismatch || de is DrawingErrorFlowDirectionConflict)
                            {
                                includeIssueObjects = false;
                            }
                            if (includeIssueObjects && de.IssueObjectIds.Count > 0)
                            {
                                ObjectId issueId = ObjectId.Null;
                                Entity issueEnt = null;
                                foreach (PpObjectId issuePpId in de.IssueObjectIds)
                                {
                                    issueId = dlm.MakeAcDbObjectId(issuePpId);
                                    if (!issueId.IsNull && issueId.IsValid)
                                    {
                                        issueEnt = (Entity)tr.GetObject(issueId, OpenMode.ForRead, false);
                                    }
                                    if (issueEnt != null)
                                    {
                                        extents.AddExtents(issueEnt.GeometricExtents);
                                    }
                                }
                            }
                            // Each corner moves away from the other by zoomFactor times the
                            // diagonal. With extents (0,0)-(10,4) and a factor of 0.5, maxPt
                            // becomes (15,6) and minPt becomes (-5,-2), a window twice as wide and
                            // twice as high.
                            maxPt = extents.MaxPoint.Add((extents.MaxPoint - extents.MinPoint) * zoomFactor);
                            minPt = extents.MinPoint.Add((extents.MinPoint - extents.MaxPoint) * zoomFactor);
                            // Extents that collapse to a point cannot frame a window, so the code
                            // falls back to the point case, centred on that point.
                            if (minPt.DistanceTo(maxPt) < Tolerance.Global.EqualPoint)
                            {
                                usePoint = true;
                                center = maxPt;
                            }
                        }

                        if (usePoint)
                        {
                            // Entities that are not exactly BlockReference get a square window of
                            // half-side getConvertedScale around the point. A type derived from
                            // BlockReference also takes this branch, because the test compares
                            // exact types. Plain block references are framed by their own extents
                            // grown by zoomFactor.
                            if (ent.GetType() != typeof(BlockReference))
                            {
                                double scale = ValidationUtils.getConvertedScale();
                                Vector3d offset = new Vector3d(scale, scale, 0.0);
                                maxPt = center.Add(offset);
                                minPt = center.Add(offset.Negate());
                            }
                            else
                            {
                                Extents3d blockExtents = ent.GeometricExtents;
                                maxPt = blockExtents.MaxPoint.Add((blockExtents.MaxPoint - blockExtents.MinPoint) * zoomFactor);
                                minPt = blockExtents.MinPoint.Add((blockExtents.MinPoint - blockExtents.MaxPoint) * zoomFactor);
                            }
                        }

                        // An OrdinateDimension, matched by exact type, replaces the window with
                        // one built from its defining point, leader end and text position.
                        if (ent.GetType() == typeof(OrdinateDimension))
                        {
                            OrdinateDimension ordDim = ent as OrdinateDimension;
                            adjustDimensionZoomExtents(ordDim, ref maxPt, ref minPt);
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        // Only InvalidExtents is recovered from here, using the error's Point. Any
                        // other AutoCAD error is rethrown to the outer catch, which shows it in a
                        // message box, and nothing is zoomed.
                        if (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidExtents)
                        {
                            // The point-based window, a square of half-side getConvertedScale.
                            double scale = ValidationUtils.getConvertedScale();
                            Vector3d offset = new Vector3d(scale, scale, 0.0);
                            maxPt = de.Point.Add(offset);
                            minPt = de.Point.Add(offset.Negate());
                        }
                        else
                        {
                            throw;
                        }
                    }

                    Document activeDoc = AcadApplication.DocumentManager.MdiActiveDocument;
                    // The active document at this point is the one made active above when
                    // activation is allowed.
                    CommonUIUtils.sendToZoom(minPt, maxPt, activeDoc);

                    bool deferIssueHighlight = false;
                    // Highlighting depends on the error type. For an unterminated line,
                    // HighlightOnlySline is called on the line segment. For an orphaned
                    // annotation, the annotation and the asset of its first issue object are
                    // highlighted. Every other type is marked graphics-modified now and
                    // highlighted when ZOOM ends.
                    if (de is DrawingErrorLineNotTerminated)
                    {
                        LineSegment lineSegment = ent as LineSegment;
                        if (lineSegment != null)
                        {
                            lineSegment.HighlightOnlySline();
                        }
                    }
                    else if (de is DrawingErrorOrphanedAnnotation)
                    {
                        ent.Highlight();
                        if (de.IssueObjectIds.Count > 0)
                        {
                            Entity issueEnt = null;
                            ObjectId issueId = dlm.MakeAcDbObjectId(de.IssueObjectIds.First.Value);
                            if (!issueId.IsNull && issueId.IsValid)
                            {
                                issueEnt = (Entity)tr.GetObject(issueId, OpenMode.ForRead, false);
                            }
                            if (issueEnt != null)
                            {
                                Asset asset = issueEnt as Asset;
                                if (asset != null)
                                {
                                    asset.HighlightOnlyAsset();
                                }
                            }
                        }
                    }
                    else
                    {
                        // A write lock is needed for UpgradeOpen, and RecordGraphicsModified(true)
                        // flags the entity for redraw. The list is cleared before the entity is
                        // added, so only this selection's entities wait for the ZOOM to end.
                        using (DocumentLock docLock = activeDoc.LockDocument(DocumentLockMode.Write, "VALIDATE_ZOOM", "VALIDATE_ZOOM", true))
                        {
                            ent.UpgradeOpen();
                            ent.RecordGraphicsModified(true);
                            ent.DowngradeOpen();
                            this.m_deferHighlightIds.Clear();
                            this.m_deferHighlightIds.Add(ent.ObjectId);
                        }
                        // For a flow-direction conflict only the primary entity is queued. For the
                        // other types in this branch, the issue objects are queued below as well.
                        if (!(de is DrawingErrorFlowDirectionConflict))
                        {
                            deferIssueHighlight = true;
                        }
                    }
                    ent.Dispose();

                    // Issue objects are highlighted at once when the error has no primary object
                    // or is a size or spec mismatch. This branch is tested first, so a mismatch
                    // whose issue objects were also flagged for queueing gets them highlighted
                    // immediately instead. Mismatched line segments go through HighlightOnlySline,
                    // and other entities are highlighted fully. An erased issue object shows the
                    // erased prompt and sets erased, and the loop goes on with the rest.
                    bool isMismatch = de is DrawingErrorSizeMismatch || de is DrawingErrorSpecMismatch;
                    if ((de.ObjectId.IsNull || isMismatch) && de.IssueObjectIds.Count > 0)
                    {
                        foreach (PpObjectId issuePpId in de.IssueObjectIds)
                        {
                            id = dlm.MakeAcDbObjectId(issuePpId);
                            if (id.Database == null)
                                continue;
                            // ent is reused here; the primary entity was already disposed just
                            // above.
                            ent = (Entity)tr.GetObject(id, OpenMode.ForRead, true);
                            if (ent.IsErased)
                            {
                                MessageBox.Show(this, LocalResources.IDS_ENTITY_ERASED_PROMPT, LocalResources.IDS_ERROR_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                erased = true;
                                ent.Dispose();
                            }
                            else
                            {
                                if (isMismatch && ent is LineSegment)
                                {
                                    LineSegment lineSegment = ent as LineSegment;
                                    if (lineSegment != null)
                                    {
                                        lineSegment.HighlightOnlySline();
                                    }
                                }
                                else
                                {
                                    ent.Highlight();
                                }
                                ent.Dispose();
                            }
                        }
                    }
                    else if (deferIssueHighlight && de.IssueObjectIds.Count > 0)
                    {
                        // Issue ids are queued without being checked. An error raised while
                        // highlighting them when ZOOM ends is swallowed by that handler's empty
                        // catch.
                        foreach (PpObjectId issuePpId in de.IssueObjectIds)
                        {
                            ObjectId issueId = dlm.MakeAcDbObjectId(issuePpId);
                            this.m_deferHighlightIds.Add(issueId);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any other failure, including a rethrown AutoCAD error, is shown with its
                    // full exception text.
                    MessageBox.Show(ex.ToString());
                }
            }
            finally
            {
                // Runs on every path: the active document's screen is updated, then the
                // transaction is committed and disposed.
                Editor editor = AcadApplication.DocumentManager.MdiActiveDocument.Editor;
                editor.UpdateScreen();
                tr.Commit();
                tr.Dispose();
            }
        }

        /// <summary>
        /// Builds the zoom window for an ordinate dimension from the XY bounding box of its
        /// defining point, leader end and text position, with Z fixed at 0. The box is grown by the
        /// same zoomFactor as in zoomAndHighlightObject. Points (0,0), (4,2) and (6,3) give the box
        /// (0,0)-(6,3), and with a factor of 0.5 the window is (-3,-1.5)-(9,4.5).
        /// </summary>
        private void adjustDimensionZoomExtents(OrdinateDimension ordDimEnt, ref Point3d maxPt, ref Point3d minPt)
        {
            if (ordDimEnt == null)
                return;
            double zoomFactor = 2f * (1f - Project.InteractiveZoomFactor);
            Point3d definingPt = ordDimEnt.DefiningPoint;
            Point3d leaderEndPt = ordDimEnt.LeaderEndPoint;
            Point3d textPt = ordDimEnt.TextPosition;
            double maxX = Math.Max(Math.Max(definingPt.X, leaderEndPt.X), textPt.X);
            double maxY = Math.Max(Math.Max(definingPt.Y, leaderEndPt.Y), textPt.Y);
            double minX = Math.Min(Math.Min(definingPt.X, leaderEndPt.X), textPt.X);
            double minY = Math.Min(Math.Min(definingPt.Y, leaderEndPt.Y), textPt.Y);
            Point3d upper = new Point3d(maxX, maxY, 0.0);
            Point3d lower = new Point3d(minX, minY, 0.0);
            maxPt = upper.Add((upper - lower) * zoomFactor);
            minPt = lower.Add((lower - upper) * zoomFactor);
        }

        /// <summary>
        /// Unhighlights the entities of every error under the selected nodes. The error nodes come
        /// from each tag's GetErrorTags. A drawing node covers all its errors, ignored ones
        /// included; a rule node covers its own errors; an error node covers itself; and the root
        /// covers none.
        /// </summary>
        public void Unhighlight()
        {
            RSNodeManager nmgr = this.NodeManager;
            IList<TreeNode> selected = nmgr.GetSelectedNodeCollection();
            foreach (TreeNode node in selected)
            {
                ICollection<TreeNode> errorNodes = nmgr.NodeGetErrorNodes(node);
                foreach (TreeNode errorNode in errorNodes)
                {
                    DrawingError de = nmgr.NodeGetDrawingError(errorNode);
                    if (de != null)
                    {
                        PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(errorNode);
                        if (dwg != null)
                        {
                            UnhighlightObject(de, dwg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unhighlights one error's entity. Unlike zoomAndHighlightObject, it prefers the first
        /// issue object over the error's own object. It returns without doing anything when the
        /// drawing has no open document, the data links manager is absent, the id cannot be mapped,
        /// or the owning document is not active while activation is enabled. It never switches
        /// documents itself.
        /// </summary>
        public void UnhighlightObject(DrawingError de, PnPProjectDrawing file)
        {
            PpObjectId objectId = de.ObjectId;
            LinkedList<PpObjectId> issueIds = de.IssueObjectIds;
            PpObjectId targetId = default(PpObjectId);
            if (issueIds != null && issueIds.Count != 0)
            {
                targetId = issueIds.First.Value;
            }
            else if (!objectId.IsNull)
            {
                targetId = objectId;
            }
            if (targetId.IsNull)
                return;

            Document doc = ValidationUtils.GetProjectDrawingDocument(file);
            if (doc == null)
                return;
            DataLinksManager dlm = file.OwnerProject.DataLinksManager;
            if (dlm == null)
                return;
            ObjectId id = dlm.MakeAcDbObjectId(targetId);
            if (id.Database == null)
                return;

            Database workingDb = HostApplicationServices.WorkingDatabase;
            if (workingDb != id.Database)
            {
                DocumentCollection docs = AcadApplication.DocumentManager;
                if (docs.DocumentActivationEnabled && !doc.IsActive)
                    return;
            }

            Document activeDoc = AcadApplication.DocumentManager.MdiActiveDocument;
            Transaction tr = id.Database.TransactionManager.StartTransaction();
            DocumentLock docLock = null;
            try
            {
                try
                {
                    // Erased entities are left alone. The active document is locked only when
                    // there is something to unhighlight, and every exception in this block is
                    // swallowed.
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead, true);
                    if (!ent.IsErased && activeDoc != null)
                    {
                        docLock = activeDoc.LockDocument();
                        ent.Unhighlight();
                        ent.Dispose();
                    }
                    tr.Commit();
                }
                catch (System.Exception)
                {
                }
            }
            finally
            {
                // The lock is released here, so it is freed even when Unhighlight throws. The
                // screen is updated and the transaction disposed on every path.
                if (docLock != null)
                {
                    docLock.Dispose();
                }
                if (activeDoc != null)
                {
                    activeDoc.Editor.UpdateScreen();
                }
                tr.Dispose();
            }
        }

        /// <summary>
        /// Builds the context menu for the node under a right click. Every item is hidden first,
        /// then the set for the node kind is shown. The root gets expand/collapse all and refresh
        /// all. A drawing gets expand/collapse all, single expand/collapse, refresh and, when
        /// read-only, open for editing. The ignored folder gets expand/collapse, a rule outside
        /// that folder gets expand/collapse and refresh, and an error node gets the error actions.
        /// </summary>
        private void m_errorValidationTree_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            TreeNode node = this.m_errorValidationTree.GetNodeAt(e.X, e.Y);
            if (node == null)
                return;
            if (IsAcadBusy(true, this))
                return;

            RSNodeManager nmgr = this.NodeManager;
            // The clicked node becomes SelectedNode, which m_ignoreMenuItem_Click and
            // m_openForEditingMenuItem_Click read when their items are chosen.
            nmgr.SelectedNode = node;
            SetAllContextMenuItemVisible(false);
            if (nmgr.IsRootNode(node))
            {
                this.m_expandAllMenuItem.Enabled = !CheckAllNodeExpanded(node);
                this.m_collapseAllMenuItem.Enabled = !CheckAllNodeCollapse(node);
                this.m_expandAllMenuItem.Visible = true;
                this.m_collapseAllMenuItem.Visible = true;
                this.m_collapseSeparator.Visible = true;
                this.m_refreshAllMenuItem.Visible = true;
            }
            else if (nmgr.IsDrawingNode(node))
            {
                this.m_expandAllMenuItem.Enabled = !CheckAllNodeExpanded(node);
                this.m_collapseAllMenuItem.Enabled = !CheckAllNodeCollapse(node);
                SetNodeCollapseExpandItemStatus(node);
                this.m_expandAllMenuItem.Visible = true;
                this.m_collapseAllMenuItem.Visible = true;
                this.m_expandMenuItem.Visible = true;
                this.m_collapseMenuItem.Visible = true;
                this.m_refreshSeparator.Visible = true;
                this.m_refreshMenuItem.Visible = true;
                // A read-only drawing is recognised by the DwgReadonly image key that
                // RSDrawingTag.RefreshStatus sets.
                if (node.ImageKey == "DwgReadonly")
                {
                    this.m_openForEditingSeparator.Visible = true;
                    this.m_openForEditingMenuItem.Visible = true;
                }
            }
            else if (nmgr.IsIgnoredNode(node))
            {
                SetNodeCollapseExpandItemStatus(node);
                this.m_expandAllMenuItem.Visible = true;
                this.m_collapseAllMenuItem.Visible = true;
                this.m_expandAllMenuItem.Enabled = !CheckAllNodeExpanded(node);
                this.m_collapseAllMenuItem.Enabled = !CheckAllNodeCollapse(node);
                this.m_expandMenuItem.Visible = true;
                this.m_collapseMenuItem.Visible = true;
            }
            else if (nmgr.IsRuleNode(node))
            {
                SetNodeCollapseExpandItemStatus(node);
                if (!nmgr.IsIgnoredNode(node.Parent))
                {
                    this.m_refreshSeparator.Visible = true;
                    this.m_refreshMenuItem.Visible = true;
                }
                this.m_expandMenuItem.Visible = true;
                this.m_collapseMenuItem.Visible = true;
            }
            else if (nmgr.IsErrorNode(node))
            {
                // Erase counts as available when the error's drawing cannot be resolved; otherwise
                // IsEntityAvailable decides from the entity's layer.
                DrawingError de = nmgr.NodeGetDrawingError(node);
                bool isEntityAvailable = true;
                PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(node);
                if (dwg != null)
                {
                    DataLinksManager dlm = dwg.OwnerProject.DataLinksManager;
                    isEntityAvailable = IsEntityAvailable(dlm, de.ObjectId);
                }
                SetErrorActionMenuItems(isEntityAvailable, de.GetValidationError());
            }
            this.m_validationTreeContextMenuStrip.Show(this.m_errorValidationTree, new System.Drawing.Point(e.X, e.Y));
        }

        /// <summary>
        /// Enables at most one of expand and collapse: a leaf gets neither, an expanded node gets
        /// only collapse, and a collapsed node gets only expand.
        /// </summary>
        private void SetNodeCollapseExpandItemStatus(TreeNode node)
        {
            if (node == null)
                return;
            if (node.GetNodeCount(false) == 0)
            {
                this.m_expandMenuItem.Enabled = false;
                this.m_collapseMenuItem.Enabled = false;
                return;
            }
            if (node.IsExpanded)
            {
                this.m_expandMenuItem.Enabled = false;
                this.m_collapseMenuItem.Enabled = true;
                return;
            }
            this.m_expandMenuItem.Enabled = true;
            this.m_collapseMenuItem.Enabled = false;
        }

        private void SetAllContextMenuItemVisible(bool bStatus)
        {
            foreach (ToolStripItem item in this.m_validationTreeContextMenuStrip.Items)
            {
                item.Visible = bStatus;
            }
        }

        /// <summary>
        /// Expand All stays enabled until this returns true. A leaf counts as expanded; otherwise
        /// the node and every descendant that has children must be expanded. An expanded root with
        /// one expanded drawing whose rule node is still collapsed gives false.
        /// </summary>
        private bool CheckAllNodeExpanded(TreeNode node)
        {
            if (node.GetNodeCount(false) == 0)
                return true;
            if (!node.IsExpanded)
                return false;
            foreach (TreeNode child in node.Nodes)
            {
                if (child.GetNodeCount(false) != 0)
                {
                    if (!child.IsExpanded)
                        return false;
                    if (!CheckAllNodeExpanded(child))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks at the given node only. It counts as collapsed when it has no children or is not
        /// expanded, whatever the state of its descendants.
        /// </summary>
        private bool CheckAllNodeCollapse(TreeNode node)
        {
            if (node.GetNodeCount(false) == 0)
                return true;
            if (node.IsExpanded)
                return false;
            return true;
        }

        /// <summary>
        /// Maps the error's ActionFlags onto five menu items in order: bit 1 to item 0, 2 to item
        /// 1, 4 to item 2, 8 to item 3 and 16 to item 4. A set bit shows its item, labelled with
        /// the ValidationAction's DisplayName, except for the kClassify and kFix codes, whose items
        /// stay hidden. A clear bit hides its item. ActionFlags of 7 shows items 0, 1 and 2 and
        /// hides items 3 and 4.
        /// </summary>
        private void SetErrorActionMenuItems(bool isEntityAvailable, ValidationError oError)
        {
            ToolStripMenuItem[] items = new ToolStripMenuItem[5];
            items[0] = this.m_noneMenuItem;
            items[1] = this.m_ignoreMenuItem;
            items[2] = this.m_eraseMenuItem;
            items[3] = this.m_classifyMenuItem;
            items[4] = this.m_fixMenuItem;

            int actionFlags = oError.ActionFlags;
            int index = 0;
            // index moves one step for each of the five flags. The continue path advances it
            // itself because it skips the increment at the end of the loop.
            for (int flag = 1; flag <= 16; flag *= 2)
            {
                if ((actionFlags & flag) == flag)
                {
                    ValidationAction action = new ValidationAction((ValidationAction.ActionCode)flag, oError.FixedActionDisplayString);
                    if (action.Code == ValidationAction.ActionCode.kClassify || action.Code == ValidationAction.ActionCode.kFix)
                    {
                        items[index].Visible = false;
                        index++;
                        continue;
                    }
                    items[index].Visible = true;
                    items[index].Text = action.DisplayName;
                }
                else
                {
                    items[index].Visible = false;
                }
                index++;
            }

            // An unassigned error can be ignored but not reset, and an ignored one can be reset
            // but not ignored again. For any other status, the Enabled state of these two items is
            // left as it was.
            if (oError.Status == ValidationError.ErrorStatus.kUnassigned)
            {
                items[0].Enabled = false;
                items[1].Enabled = true;
            }
            else if (oError.Status == ValidationError.ErrorStatus.kIgnored)
            {
                items[0].Enabled = true;
                items[1].Enabled = false;
            }
            // Erase depends only on whether the entity is available, whatever the error's status.
            items[2].Enabled = isEntityAvailable;
        }

        /// <summary>
        /// Tells whether the error's entity can be erased. It returns false when the entity's layer
        /// is locked, or when the lookup fails with an AutoCAD error of status 320 or
        /// OnLockedLayer. It also returns false when a DLException or another exception reaches the
        /// later handlers. Any other AutoCAD error is caught by the first handler and falls through
        /// to return true, because the first matching catch clause wins.
        /// </summary>
        private bool IsEntityAvailable(DataLinksManager oDataLinksManager, PpObjectId PpObjId)
        {
            bool isAvailable = true;
            try
            {
                Database db = oDataLinksManager.GetDrawing(PpObjId);
                ObjectId id = oDataLinksManager.MakeAcDbObjectId(PpObjId);
                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    ObjectId layerId = ent.LayerId;
                    LayerTableRecord layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead);
                    if (layer != null)
                    {
                        isAvailable = !layer.IsLocked;
                    }
                    ent.Dispose();
                    layer.Dispose();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                if ((int)ex.ErrorStatus == 320 || ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.OnLockedLayer)
                {
                    return false;
                }
            }
            catch (DLException)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
            return isAvailable;
        }

        /// <summary>
        /// ExpandAll opens each selected node together with all its descendants.
        /// </summary>
        private void m_expandAllMenuItem_Click(object sender, EventArgs e)
        {
            IList<TreeNode> selected = this.NodeManager.GetSelectedNodeCollection();
            foreach (TreeNode node in selected)
            {
                node.ExpandAll();
            }
        }

        /// <summary>
        /// Only nodes that are currently expanded are collapsed.
        /// </summary>
        private void m_collapseAllMenuItem_Click(object sender, EventArgs e)
        {
            IList<TreeNode> selected = this.NodeManager.GetSelectedNodeCollection();
            foreach (TreeNode node in selected)
            {
                if (node.IsExpanded)
                {
                    node.Collapse();
                }
            }
        }

        private void m_expandMenuItem_Click(object sender, EventArgs e)
        {
            IList<TreeNode> selected = this.NodeManager.GetSelectedNodeCollection();
            foreach (TreeNode node in selected)
            {
                if (!node.IsExpanded)
                {
                    node.Expand();
                }
            }
        }

        /// <summary>
        /// Collapse shares the handler of Collapse All, so the two items act the same.
        /// </summary>
        private void m_collapseMenuItem_Click(object sender, EventArgs e)
        {
            m_collapseAllMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Refresh All always runs the full validation command, whatever is selected, once
        /// CanExecuteCommand allows it.
        /// </summary>
        private void m_refreshAllMenuItem_Click(object sender, EventArgs e)
        {
            if (CanExecuteCommand())
            {
                ValidateCommands.ValidateCommand();
            }
        }

        /// <summary>
        /// The action items pass their current text, set from the action's DisplayName in
        /// SetErrorActionMenuItems, to the details grid's PerformAction.
        /// </summary>
        private void m_noneMenuItem_Click(object sender, EventArgs e)
        {
            this.m_errorDetailsGrid.PerformAction(this.m_noneMenuItem.Text);
        }

        /// <summary>
        /// Before ignoring, checks whether the error's entity still exists. When
        /// isSelectEntityErased reports it gone, which includes a drawing or id that cannot be
        /// resolved, the error node and the error itself are removed instead.
        /// </summary>
        private void m_ignoreMenuItem_Click(object sender, EventArgs e)
        {
            RSNodeManager nmgr = this.NodeManager;
            TreeNode node = nmgr.SelectedNode;
            DrawingError de = nmgr.NodeGetDrawingError(node);
            PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(node);
            if (isSelectEntityErased(de, dwg))
            {
                MessageBox.Show(this, LocalResources.IDS_ENTITY_ERASED_PROMPT, LocalResources.IDS_ERROR_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                string errorGuid = de.Guid;
                nmgr.DeleteErrorNode(errorGuid);
                this.m_validationMgr.Errors.RemoveGuid(errorGuid);
                return;
            }
            this.m_errorDetailsGrid.PerformAction(this.m_ignoreMenuItem.Text);
        }

        private void m_eraseMenuItem_Click(object sender, EventArgs e)
        {
            this.m_errorDetailsGrid.PerformAction(this.m_eraseMenuItem.Text);
        }

        private void m_classifyMenuItem_Click(object sender, EventArgs e)
        {
            this.m_errorDetailsGrid.PerformAction(this.m_classifyMenuItem.Text);
        }

        private void m_fixMenuItem_Click(object sender, EventArgs e)
        {
            this.m_errorDetailsGrid.PerformAction(this.m_fixMenuItem.Text);
        }

        /// <summary>
        /// Opens the selected read-only drawing for editing. An already open copy is activated;
        /// when it is active, the user gets an alert if dbmod has bits other than 32 set, and
        /// CommonUIUtils.UpgradeDocOpenAndTitle is then tried. A drawing not yet open is opened
        /// writable, falling back to read-only. A writable result turns the node back into a normal
        /// Dwg node and drops the path from ValidationUtils.OpenReadOnlyFileMap. A read-only result
        /// warns with the name read from the lock file.
        /// </summary>
        private void m_openForEditingMenuItem_Click(object sender, EventArgs e)
        {
            RSNodeManager nmgr = this.NodeManager;
            TreeNode node = nmgr.SelectedNode;
            PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(node);
            string filePath = dwg.ResolvedFilePath;
            if (!File.Exists(filePath))
                return;

            Document doc = null;
            DocumentCollection docs = AcadApplication.DocumentManager;
            try
            {
                foreach (Document openDoc in docs)
                {
                    if (String.Compare(openDoc.Name, filePath, true) == 0)
                    {
                        if (docs.DocumentActivationEnabled && !openDoc.IsActive)
                        {
                            docs.MdiActiveDocument = openDoc;
                        }
                        if (openDoc.IsActive)
                        {
                            try
                            {
                                // The alert is shown when dbmod has any bit other than 32 set. A
                                // value of 0 or 32 gives 32 and no alert, while 1 or 33 gives 33
                                // and an alert. A value that does not parse leaves dbmod at 0.
                                byte dbmodFlag = 32;
                                int dbmod = 0;
                                object dbmodValue = AcadApplication.GetSystemVariable("dbmod");
                                int.TryParse(dbmodValue.ToString(), out dbmod);
                                if ((dbmod | dbmodFlag) != dbmodFlag)
                                {
                                    string message = filePath + " " + LocalResources.IDS_ALERT_HASCHANGES;
                                    AcadApplication.ShowAlertDialog(message);
                                }
                                CommonUIUtils.UpgradeDocOpenAndTitle(openDoc);
                            }
                            catch
                            {
                            }
                        }
                        // doc is set to the matching document even when it could not be activated,
                        // and the loop still visits the remaining documents.
                        doc = openDoc;
                    }
                }

                if (doc == null)
                {
                    // A writable open is tried first. If it throws, the read-only open is tried,
                    // and a failure there goes to the outer catch, which shows the message.
                    try
                    {
                        doc = docs.Open(filePath, false);
                    }
                    catch
                    {
                        doc = docs.Open(filePath, true);
                    }
                }
                if (doc == null)
                    return;

                // Only a writable document restores the regular font, the Dwg image and the plain
                // file name on the node.
                if (!doc.IsReadOnly)
                {
                    node.Text = Path.GetFileNameWithoutExtension(filePath);
                    node.NodeFont = this.m_errorValidationTree.Font;
                    node.ImageKey = node.SelectedImageKey = "Dwg";
                    if (ValidationUtils.OpenReadOnlyFileMap.Contains(filePath))
                    {
                        ValidationUtils.OpenReadOnlyFileMap.Remove(filePath);
                    }
                }
                else
                {
                    // getLockedFileUserName returns an empty string when there is no lock file, so
                    // the prompt is then formatted with an empty name.
                    string userName = getLockedFileUserName(doc);
                    string message = String.Format(LocalResources.IDS_SELECTED_DOCUMENT_UNAVAILABLE_PROMPT, userName);
                    MessageBox.Show(this, message, LocalResources.IDS_WARNING_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    if (docs.DocumentActivationEnabled && !doc.IsActive)
                    {
                        docs.MdiActiveDocument = doc;
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(this, ex.Message, LocalResources.IDS_ERROR_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void m_errorValidationTree_MultipleSelectionAfterSelect(object sender, TreeViewEventArgs e)
        {
            RefreshDetails();
        }

        /// <summary>
        /// Updates the details for the selection. When the first selected node is an error node,
        /// its entity is zoomed to and highlighted. If zoomAndHighlightObject reports it erased,
        /// the node and the error are deleted and the selection is read again, since
        /// GetSelectedNodeCollection returns a copy. The refresh button and the grid then follow
        /// the first remaining node, with the whole selection passed for details. With nothing left
        /// selected, the grid is cleared.
        /// </summary>
        private void RefreshDetails()
        {
            RSNodeManager nmgr = this.NodeManager;
            IList<TreeNode> selected = nmgr.GetSelectedNodeCollection();
            if (selected.Count > 0)
            {
                TreeNode firstNode = selected[0];
                // Set here and again below, because deleting an erased error can change which node
                // comes first in the selection.
                this.m_refreshButton.Enabled = nmgr.NodeIsRefreshAllowed(firstNode);
                DrawingError de = nmgr.NodeGetDrawingError(firstNode);
                if (de != null)
                {
                    bool erased = false;
                    PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(firstNode);
                    if (dwg != null)
                    {
                        Project project = dwg.OwnerProject;
                        zoomAndHighlightObject(de, dwg.ResolvedFilePath, project.DataLinksManager, out erased);
                        if (erased)
                        {
                            string errorGuid = de.Guid;
                            nmgr.DeleteErrorNode(errorGuid);
                            this.m_validationMgr.Errors.RemoveGuid(errorGuid);
                            selected = nmgr.GetSelectedNodeCollection();
                        }
                    }
                }
            }

            if (selected.Count == 0)
            {
                this.m_refreshButton.Enabled = false;
                this.m_errorDetailsGrid.DisplayErrorDetails(new StringCollection());
                return;
            }

            TreeNode node = selected[0];
            this.m_refreshButton.Enabled = nmgr.NodeIsRefreshAllowed(node);
            nmgr.NodeDisplayDetails(node, this.m_errorDetailsGrid, selected);
        }

        /// <summary>
        /// Public view of the checkbox. ShowIgnored is its negation, used inside the control.
        /// </summary>
        public bool HideIgnored
        {
            get
            {
                return this.m_chkHideIgnored.Checked;
            }
        }

        /// <summary>
        /// Reacts to errors removed through the grid. The guids are matched against error nodes
        /// under every drawing, ignored ones included. Only an Erase operation also removes the
        /// errors from the validation manager; other removals take the nodes off the tree and leave
        /// the errors in the collection.
        /// </summary>
        private void m_errorDetailsGrid_ErrorsRemovedEvent(object Sender, ErrorDetailsGrid.ErrorsRemovedArgs args)
        {
            StringCollection errorGuids = args.ErrorGuids;
            if (errorGuids.Count == 0)
                return;
            bool isErase = args.removeOperation == ErrorDetailsGrid.ErrorsRemovedArgs.ErrorRemoveOperation.Erase;
            RSNodeManager nmgr = this.NodeManager;
            ICollection<TreeNode> nodes = nmgr.RootGetMatchingErrorNodes(errorGuids);
            AcPpValidationErrorCollection errors = nmgr.ValidationManager.Errors;
            foreach (TreeNode node in nodes)
            {
                string guid = nmgr.NodeGetGuid(node);
                if (isErase)
                {
                    errors.RemoveGuid(guid);
                }
            }
            nmgr.DeleteNodes(nodes);
            RefreshDetails();
        }

        /// <summary>
        /// Reacts to errors ignored or reset through the grid. Their nodes are deleted and each
        /// error is added back through RootAddError. RootAddError files the error by its current
        /// ignored state, or returns null when ignored errors are hidden.
        /// </summary>
        private void m_errorDetailsGrid_ErrorsIgnoredEvent(object Sender, ErrorDetailsGrid.ErrorsIgnoredArgs args)
        {
            StringCollection errorGuids = args.ErrorGuids;
            if (errorGuids.Count == 0)
                return;
            RSNodeManager nmgr = this.NodeManager;
            ICollection<TreeNode> nodes = nmgr.RootGetMatchingErrorNodes(errorGuids);
            nmgr.DeleteNodes(nodes);
            AcPpValidationErrorCollection errors = nmgr.ValidationManager.Errors;
            foreach (string guid in errorGuids)
            {
                IAcPpValidationError error = errors[guid];
                TreeNode errorNode = nmgr.RootAddError(error, this.ShowIgnored);
                if (errorNode != null)
                {
                    // The loop starts at the rule node's parent, which is the drawing or the
                    // ignored folder, and expands it and every ancestor up to the root. The rule
                    // node itself is left as it was.
                    TreeNode parent = errorNode.Parent;
                    parent = parent.Parent;
                    for (; parent != null; parent = parent.Parent)
                    {
                        parent.Expand();
                    }
                }
            }
            RefreshDetails();
        }

        /// <summary>
        /// Moves errors that are no longer ignored out of the ignored folders. Error nodes under
        /// each folder whose error is no longer ignored are deleted and re-added through
        /// RootAddError, which now files them under their rule nodes.
        /// </summary>
        private void m_errorDetailsGrid_RefreshIgnoredEvent(object Sender, EventArgs args)
        {
            RSNodeManager nmgr = this.NodeManager;
            List<TreeNode> unignoredNodes = new List<TreeNode>();
            ICollection<TreeNode> ignoredNodes = nmgr.RootGetIgnoredNodes();
            foreach (TreeNode ignoredNode in ignoredNodes)
            {
                ICollection<TreeNode> errorNodes = nmgr.NodeGetErrorNodes(ignoredNode);
                foreach (TreeNode errorNode in errorNodes)
                {
                    if (!nmgr.NodeErrorIsIgnored(errorNode))
                    {
                        unignoredNodes.Add(errorNode);
                    }
                }
            }
            nmgr.DeleteNodes(unignoredNodes);

            AcPpValidationErrorCollection errors = nmgr.ValidationManager.Errors;
            foreach (TreeNode node in unignoredNodes)
            {
                // The guid is read from the removed node, whose Name stays set after the node
                // leaves the tree.
                string guid = nmgr.NodeGetGuid(node);
                IAcPpValidationError error = errors[guid];
                nmgr.RootAddError(error, this.ShowIgnored);
            }
            RefreshDetails();
        }

        private void m_refreshButton_MouseHover(object sender, EventArgs e)
        {
            this.m_refreshToolTip.SetToolTip(this.m_refreshButton, LocalResources.IDS_TOOLTIP_REFRESH);
        }

        private void m_refreshMenuItem_Click(object sender, EventArgs e)
        {
            RefreshOnSelectedNodes();
        }

        /// <summary>
        /// Revalidates only what is selected. The shared ValidationSingleton.RuleSet is filled with
        /// drawing/rule pairs from the selection, and the current errors are split into those the
        /// run replaces and those it keeps. doValidate then runs, the kept errors are put back, and
        /// the selected nodes are rebuilt or deleted. Drawings that the project no longer contains
        /// are collected on the way, and their errors and nodes are dropped.
        /// </summary>
        private void RefreshOnSelectedNodes()
        {
            if (PlantApplication.CurrentProject == null)
            {
                string projectFileName = ValidationSingleton.ErrorHistory.ProjectFileName;
                MessageBox.Show(this, String.Format(LocalResources.IDS_FAILED_LOAD_PROJECT_PROMPT, projectFileName), LocalResources.IDS_ERROR_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // Settings are read again so that EnabledRuleGuids reflects the current validation
            // settings. The enabled rules that are project rules are noted for the project-rule
            // handling below.
            ValidationUtils.ReadSettings(this.m_validationMgr);
            StringCollection enabledRuleGuids = this.m_validationMgr.Settings.EnabledRuleGuids;
            StringCollection projectRuleGuids = new StringCollection();
            foreach (string ruleGuid in enabledRuleGuids)
            {
                AcPpValidationRule rule = ValidationSingleton.Manager.Rules[ruleGuid];
                if (rule is IAcPpProjectValidationRule)
                {
                    projectRuleGuids.Add(ruleGuid);
                }
            }

            DrawingRuleSet ruleSet = ValidationSingleton.RuleSet;
            // The rule set is reached through ValidationSingleton and is cleared, so it holds only
            // the pairs built from this selection.
            ruleSet.Clear();
            StringCollection drawingGuids = new StringCollection();
            RSNodeManager nmgr = this.NodeManager;
            IList<TreeNode> selected = nmgr.GetSelectedNodeCollection();
            bool isDrawingSelected = false;
            StringCollection missingDrawingGuids = new StringCollection();
            StringCollection selectedProjectRuleGuids = new StringCollection();
            foreach (TreeNode node in selected)
            {
                PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(node);
                if (dwg == null)
                    continue;
                string drawingGuid = dwg.DrawingGuid;
                // Each drawing is checked against the project once. A drawing the project no
                // longer contains is recorded in missingDrawingGuids, and its node adds nothing to
                // the rule set.
                if (!drawingGuids.Contains(drawingGuid))
                {
                    PnPProjectItem item = dwg.OwnerProject.FindProjectItem(drawingGuid);
                    if (item == null)
                    {
                        missingDrawingGuids.Add(drawingGuid);
                        continue;
                    }
                    drawingGuids.Add(drawingGuid);
                }
                // A drawing node pairs its drawing with every enabled rule, while a rule or error
                // node pairs its drawing with one rule guid. Selecting drawing A and a rule node R
                // under drawing B gives (A, each enabled rule) and (B, R).
                if (nmgr.IsDrawingNode(node))
                {
                    StringCollection drawingGuidList = new StringCollection();
                    drawingGuidList.Add(drawingGuid);
                    ruleSet.AddDrawingRulePairs(drawingGuidList, enabledRuleGuids);
                    isDrawingSelected = true;
                }
                else
                {
                    string ruleGuid = nmgr.NodeGetRuleGuid(node);
                    // An empty rule guid, as from an ignored folder node, adds nothing, and
                    // Contains keeps each pair in the set only once.
                    if (ruleGuid.Length != 0)
                    {
                        AcPpValidationRule rule = ValidationSingleton.Manager.Rules[ruleGuid];
                        if (rule is IAcPpProjectValidationRule)
                        {
                            selectedProjectRuleGuids.Add(ruleGuid);
                        }
                        if (!ruleSet.Contains(drawingGuid, ruleGuid))
                        {
                            ruleSet.Add(drawingGuid, ruleGuid);
                        }
                    }
                }
            }

            AcPpValidationErrorCollection targetErrors = new AcPpValidationErrorCollection();
            AcPpValidationErrorCollection keptErrors = new AcPpValidationErrorCollection();
            AcPpValidationErrorCollection errors = this.m_validationMgr.Errors;
            foreach (IAcPpValidationError error in errors)
            {
                DrawingError de = error as DrawingError;
                if (de != null)
                {
                    // An error is replaced by the run when its drawing is paired with its group
                    // rule or with its own rule. Ignored errors are replaced only when a drawing
                    // node is selected, and are otherwise kept as they are. Errors that are not
                    // DrawingError are always kept.
                    if (ruleSet.Contains(de.DrawingGuid, error.GroupRuleGuid) || ruleSet.Contains(de.DrawingGuid, error.RuleGuid))
                    {
                        if (!de.IsIgnored || isDrawingSelected)
                        {
                            targetErrors.Add(error);
                            continue;
                        }
                    }
                }
                keptErrors.Add(error);
            }

            StringCollection removedRuleGuids = new StringCollection();
            bool hasProjectRule = false;
            bool hasSelectedProjectRules = selectedProjectRuleGuids.Count > 0;
            // hasProjectRule becomes true as soon as any rule in the set is an enabled project
            // rule or a selected project rule, and is passed to doValidate.
            StringCollection ruleSetGuids = ruleSet.RuleGuids;
            foreach (string ruleGuid in ruleSetGuids)
            {
                bool isProjectRule = projectRuleGuids.Contains(ruleGuid);
                bool isSelectedProjectRule = selectedProjectRuleGuids.Contains(ruleGuid);
                if (!hasProjectRule)
                {
                    hasProjectRule = isProjectRule || isSelectedProjectRule;
                }
            }
            // When specific project rules were selected, the other enabled project rules are taken
            // out of the enabled list for the run and remembered in removedRuleGuids. They are
            // added back after the tree is updated.
            if (hasSelectedProjectRules)
            {
                foreach (string ruleGuid in projectRuleGuids)
                {
                    if (!selectedProjectRuleGuids.Contains(ruleGuid))
                    {
                        enabledRuleGuids.Remove(ruleGuid);
                        removedRuleGuids.Add(ruleGuid);
                    }
                }
            }

            // doValidate runs the rule set over the drawings in drawingGuids. The dialogs below
            // appear only when it reports success and the current node is a drawing node.
            bool validated = ValidationUtils.doValidate(this.m_validationMgr, drawingGuids, ruleSet, hasProjectRule);
            TreeNode selectedNode = nmgr.SelectedNode;
            if (validated && nmgr.IsDrawingNode(selectedNode))
            {
                // With no errors at all, the no-errors dialog is shown. Separately, if every
                // selected drawing has the same errors in targetErrors and errors, the
                // no-new-errors dialog is shown as well; the loop stops at the first drawing that
                // differs.
                if (this.m_validationMgr.Errors.Count == 0)
                {
                    ValidationUtils.ShowNoValidationErrorsDialog(drawingGuids.Count);
                }
                bool hasSameErrors = true;
                foreach (TreeNode node in selected)
                {
                    PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(node);
                    string drawingGuid = dwg.DrawingGuid;
                    hasSameErrors = ValidationErrorHistory.DrawingHasSameErrors(drawingGuid, targetErrors, errors);
                    if (!hasSameErrors)
                        break;
                }
                if (hasSameErrors)
                {
                    ValidationUtils.ShowNoNewValidationErrorDialog();
                }
            }

            // Kept errors go back into the collection unless their drawing is in
            // missingDrawingGuids. Errors that are not DrawingError always go back.
            foreach (IAcPpValidationError error in keptErrors)
            {
                DrawingError de = error as DrawingError;
                if (de == null || !missingDrawingGuids.Contains(de.DrawingGuid))
                {
                    // A kept ignored error that the run found again is listed once, under the guid its node has.
                    foreach (IAcPpValidationError again in (de != null && de.IsIgnored) ? errors.GetDrawingErrors(de.DrawingGuid) : new AcPpValidationErrorCollection())
                        if (again is BaseValidationError && ((BaseValidationError)again).GetValidationError().Equals(de.GetValidationError()))
                            errors.Remove(again);
                    errors.Add(error);
                }
            }

            TreeNode expandNode = null;
            List<TreeNode> nodesToDelete = new List<TreeNode>();
            TreeNode currentNode = nmgr.SelectedNode;
            foreach (TreeNode node in selected)
            {
                PnPProjectDrawing dwg = nmgr.NodeGetProjectDrawing(node);
                if (dwg == null)
                    continue;
                // Each selected node loses its children before its fate is decided. It is deleted
                // when its file is gone, its drawing is in missingDrawingGuids, or the collection
                // no longer has errors for its drawing. Otherwise drawing and rule nodes are
                // rebuilt, and a node left empty is deleted. Error nodes have no children and are
                // not rebuilt.
                node.Nodes.Clear();
                if (!File.Exists(dwg.ResolvedFilePath))
                {
                    nodesToDelete.Add(node);
                }
                else if (missingDrawingGuids.Contains(dwg.DrawingGuid))
                {
                    nodesToDelete.Add(node);
                }
                else if (!errors.DrawingGuids.Contains(dwg.DrawingGuid))
                {
                    nodesToDelete.Add(node);
                }
                else if (nmgr.RebuildNode(node, this.ShowIgnored))
                {
                    if (node.Nodes.Count == 0)
                    {
                        nodesToDelete.Add(node);
                    }
                    else if (currentNode == node && nmgr.IsDrawingNode(node))
                    {
                        // Only SelectedNode itself, when it is a drawing node that still has
                        // children after the rebuild, is remembered, so that its rule nodes can be
                        // expanded below.
                        expandNode = node;
                    }
                }
            }

            // Drawing nodes of drawings in missingDrawingGuids are deleted too, even when not
            // selected, and each node is listed only once.
            ICollection<TreeNode> drawingNodes = nmgr.NodeGetDrawingNodes();
            foreach (TreeNode drawingNode in drawingNodes)
            {
                string guid = nmgr.NodeGetGuid(drawingNode);
                if (missingDrawingGuids.Contains(guid) && !nodesToDelete.Contains(drawingNode))
                {
                    nodesToDelete.Add(drawingNode);
                }
            }

            // Expands the selected node among its siblings and collapses the rest, then opens the
            // rule nodes of the drawing remembered above.
            ExpandFirstSelectNode();
            if (expandNode != null)
            {
                foreach (TreeNode child in expandNode.Nodes)
                {
                    child.Expand();
                }
            }

            // The project rules taken out for the run are restored to the enabled list.
            foreach (string ruleGuid in removedRuleGuids)
            {
                enabledRuleGuids.Add(ruleGuid);
            }

            // The root is selected before the deletions, so the selection does not point at a node
            // being removed. RefreshDetails then shows the details for whatever is selected.
            if (nodesToDelete.Count > 0)
            {
                TreeNode root = this.m_errorValidationTree.Nodes[0];
                List<TreeNode> rootList = new List<TreeNode>() { root };
                nmgr.SelectNodes(rootList);
                nmgr.DeleteNodes(nodesToDelete);
            }
            RefreshDetails();
        }

        /// <summary>
        /// Among the siblings of SelectedNode, the first one that is selected is expanded and every
        /// other sibling is collapsed. The root has no parent, so having it selected changes
        /// nothing.
        /// </summary>
        private void ExpandFirstSelectNode()
        {
            RSNodeManager nmgr = this.NodeManager;
            TreeNode parent = nmgr.SelectedNode.Parent;
            if (parent != null)
            {
                bool expanded = false;
                foreach (TreeNode node in parent.Nodes)
                {
                    if (!expanded && node.IsSelected)
                    {
                        node.Expand();
                        expanded = true;
                    }
                    else
                    {
                        node.Collapse();
                    }
                }
            }
        }

        private void launchHelp()
        {
            // Opens the help topic that both the tree and the checkbox F1 handlers use.
            HelpHookup.InvokeHelpTopic("ValidationSummaryDialog");
        }

        private void m_errorValidationTree_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 in the tree opens help; other keys are left to the tree.
            if (e.KeyCode == Keys.F1)
            {
                launchHelp();
            }
        }

        private void m_chkHideIgnored_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                launchHelp();
            }
        }

        /// <summary>
        /// Decides whether the error's entity is gone. A drawing, project or data links manager
        /// that cannot be resolved, or an id that maps to no loaded database, all count as erased,
        /// so m_ignoreMenuItem_Click removes such errors. For a flow-direction conflict whose own
        /// object cannot be mapped, the first issue object that maps to a database is used instead.
        /// </summary>
        private bool isSelectEntityErased(DrawingError de, PnPProjectDrawing ppdwg)
        {
            if (ppdwg == null)
                return true;
            Project project = ppdwg.OwnerProject;
            if (project == null)
                return true;
            DataLinksManager dlm = project.DataLinksManager;
            if (dlm == null)
                return true;

            ObjectId id = dlm.MakeAcDbObjectId(de.ObjectId);
            if (id.Database == null && de is DrawingErrorFlowDirectionConflict)
            {
                foreach (PpObjectId issuePpId in de.IssueObjectIds)
                {
                    id = dlm.MakeAcDbObjectId(issuePpId);
                    if (!id.IsNull && id.IsValid && id.Database != null)
                        break;
                }
            }
            if (id.Database == null)
                return true;

            bool isErased = false;
            // The entity is opened with openErased set to true only to read IsErased, and the
            // transaction is disposed without a commit.
            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
            {
                Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead, true);
                if (ent.IsErased)
                {
                    isErased = true;
                }
            }
            return isErased;
        }

        /// <summary>
        /// Shortens the checkbox label with "..." when the full text is wider than the control. For
        /// 40 characters measuring 200 pixels in a 150-pixel box, each character is 5 pixels and
        /// the overflow is 50. That means 11 characters to cut and 40 - (11 + 5) = 24 kept, so 24
        /// characters plus "..." are shown. When no characters would be kept, the text is left as
        /// it was.
        /// </summary>
        private void ReportSummaryESW_SizeChanged(object sender, EventArgs e)
        {
            string text = LocalResources.IDS_CHECKHIDDEN;
            Graphics graphics = this.m_chkHideIgnored.CreateGraphics();
            SizeF size = graphics.MeasureString(text, this.m_chkHideIgnored.Font);
            graphics.Dispose();
            bool isTooWide = size.Width > this.m_chkHideIgnored.Width;
            if (isTooWide)
            {
                if (text.Length > 0)
                {
                    float charWidth = size.Width / text.Length;
                    float overflow = size.Width - this.m_chkHideIgnored.Width;
                    int charsToCut = (int)(overflow / charWidth + 1f);
                    int charsToKeep = text.Length - (charsToCut + 5);
                    if (charsToKeep > 0)
                    {
                        this.m_chkHideIgnored.Text = text.Substring(0, charsToKeep) + "...";
                    }
                }
            }
            else
            {
                this.m_chkHideIgnored.Text = text;
            }
        }

        private void m_chkHideIgnored_MouseHover(object sender, EventArgs e)
        {
            string text = LocalResources.IDS_CHECKHIDDEN;
            // A leading & marks a mnemonic in control text, so it is removed for the tooltip.
            if (text.StartsWith("&"))
            {
                text = text.Substring(1);
            }
            this.m_checkBoxTip.SetToolTip(this.m_chkHideIgnored, text);
        }

        /// <summary>
        /// Runs the validation settings command after the same busy check, and swallows any
        /// exception it throws.
        /// </summary>
        private void m_valSettingButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (CanExecuteCommand())
                {
                    ValidateCommands.ValSettingsCommand();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Reads up to 2048 bytes of the .dwl file beside the drawing as ASCII and returns the
        /// trimmed text before the first newline (all of it without one). Returns empty when the
        /// document is writable or there is no lock file.
        /// </summary>
        private string getLockedFileUserName(Document lockDoc)
        {
            if (!lockDoc.IsReadOnly)
                return string.Empty;
            string lockFile = Path.ChangeExtension(lockDoc.Name, ".dwl");
            if (!File.Exists(lockFile))
                return string.Empty;

            string userName = string.Empty;
            // FileShare.ReadWrite lets the lock file be read while another process still has it
            // open for writing.
            using (FileStream stream = File.Open(lockFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] buffer = new byte[2048];
                // A single Read call fills at most 2048 bytes; count is the number actually read
                // and bounds the decoded text.
                int count = stream.Read(buffer, 0, 2048);
                System.Text.Encoding encoding = System.Text.Encoding.ASCII;
                string text = encoding.GetString(buffer, 0, count);
                int lineEnd = text.IndexOf("\n", 0);
                userName = (lineEnd < 0 ? text : text.Substring(0, lineEnd)).Trim();
            }
            return userName;
        }

        /// <summary>
        /// Busy means documents are open and the application is not quiescent; with no documents,
        /// it is never busy. The warning, owned by wnd, is shown only when bShowWarning is true.
        /// </summary>
        public static bool IsAcadBusy(bool bShowWarning, IWin32Window wnd)
        {
            if (AcadApplication.DocumentManager.Count == 0)
                return false;
            if (AcadApplication.IsQuiescent)
                return false;
            if (bShowWarning)
            {
                MessageBox.Show(wnd, LocalResources.IDS_WARNING_ACAD_BUSY, LocalResources.IDS_WARNING_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return true;
        }

        /// <summary>
        /// Static, null-tolerant test for the ignored-errors folder, for callers outside this
        /// class.
        /// </summary>
        public static bool IsIgnoredErrorFolderNode(TreeNode node)
        {
            return RSNodeManager.IsIgnoredNodeStatic(node);
        }

        private void m_valSettingButton_MouseHover(object sender, EventArgs e)
        {
            this.m_valSettingTip.SetToolTip(this.m_valSettingButton, LocalResources.IDS_TOOLTIP_VALSETTINGS);
        }

        /// <summary>
        /// The label uses AutoEllipsis, so its full text is offered as a tooltip and shown right
        /// away on hover.
        /// </summary>
        private void m_errorValidationLabel_MouseHover(object sender, EventArgs e)
        {
            this.m_checkBoxTip.SetToolTip(this.m_errorValidationLabel, this.m_errorValidationLabel.Text);
            this.m_checkBoxTip.Show(this.m_errorValidationLabel.Text, this.m_errorValidationLabel);
        }

        /// <summary>
        /// The node manager is created on first use. It starts without a root tag, so RebuildRoot,
        /// reached through RefreshTreeView, must run before methods that walk the root, such as
        /// RootAddError or RootGetIgnoredNodes.
        /// </summary>
        private RSNodeManager NodeManager
        {
            get
            {
                if (this.m_nodeMgr == null)
                {
                    this.m_nodeMgr = new RSNodeManager(this.m_errorValidationTree, this.m_validationMgr);
                }
                return this.m_nodeMgr;
            }
        }

        /// <summary>
        /// True when ignored errors are to appear in the tree, the opposite of the checkbox state.
        /// </summary>
        private bool ShowIgnored
        {
            get
            {
                return !this.m_chkHideIgnored.Checked;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the child controls, mostly from the localized resources. The order
        /// of the context menu items here is their order in the menu. Panel2, which holds the
        /// details grid, keeps its height while the tree panel absorbs resizing, and the tree, grid
        /// and buttons get their event handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportSummaryESW));
            this.m_errorValidationLabel = new Label();
            this.m_validationTreeContextMenuStrip = new ContextMenuStrip(this.components);
            this.m_openForEditingMenuItem = new ToolStripMenuItem();
            this.m_openForEditingSeparator = new ToolStripSeparator();
            this.m_expandAllMenuItem = new ToolStripMenuItem();
            this.m_collapseAllMenuItem = new ToolStripMenuItem();
            this.m_expandMenuItem = new ToolStripMenuItem();
            this.m_collapseMenuItem = new ToolStripMenuItem();
            this.m_collapseSeparator = new ToolStripSeparator();
            this.m_refreshAllMenuItem = new ToolStripMenuItem();
            this.m_refreshAllSeparator = new ToolStripSeparator();
            this.m_noneMenuItem = new ToolStripMenuItem();
            this.m_ignoreMenuItem = new ToolStripMenuItem();
            this.m_eraseMenuItem = new ToolStripMenuItem();
            this.m_classifyMenuItem = new ToolStripMenuItem();
            this.m_fixMenuItem = new ToolStripMenuItem();
            this.m_refreshSeparator = new ToolStripSeparator();
            this.m_refreshMenuItem = new ToolStripMenuItem();
            this.m_refreshToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_splitContainer = new SplitContainer();
            this.m_chkHideIgnored = new CheckBox();
            this.m_detailsCollapsibleButton = new CollapsibleButton();
            this.m_errorValidationTree = new MultiSelectTreeView();
            this.m_errorDetailsGrid = new ErrorDetailsGrid();
            this.m_refreshButton = new Button();
            this.m_checkBoxTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_valSettingButton = new Button();
            this.m_valSettingTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_validationTreeContextMenuStrip.SuspendLayout();
            this.m_splitContainer.Panel1.SuspendLayout();
            this.m_splitContainer.Panel2.SuspendLayout();
            this.m_splitContainer.SuspendLayout();
            this.SuspendLayout();
            //
            // m_errorValidationLabel
            //
            this.m_errorValidationLabel.AutoEllipsis = true;
            resources.ApplyResources(this.m_errorValidationLabel, "m_errorValidationLabel");
            this.m_errorValidationLabel.Name = "m_errorValidationLabel";
            //
            // m_validationTreeContextMenuStrip
            //
            this.m_validationTreeContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.m_openForEditingMenuItem,
                this.m_openForEditingSeparator,
                this.m_expandAllMenuItem,
                this.m_collapseAllMenuItem,
                this.m_expandMenuItem,
                this.m_collapseMenuItem,
                this.m_collapseSeparator,
                this.m_refreshAllMenuItem,
                this.m_refreshAllSeparator,
                this.m_noneMenuItem,
                this.m_ignoreMenuItem,
                this.m_eraseMenuItem,
                this.m_classifyMenuItem,
                this.m_fixMenuItem,
                this.m_refreshSeparator,
                this.m_refreshMenuItem});
            this.m_validationTreeContextMenuStrip.Name = "m_validationTreeContextMenuStrip";
            resources.ApplyResources(this.m_validationTreeContextMenuStrip, "m_validationTreeContextMenuStrip");
            //
            // m_openForEditingMenuItem
            //
            this.m_openForEditingMenuItem.Name = "m_openForEditingMenuItem";
            resources.ApplyResources(this.m_openForEditingMenuItem, "m_openForEditingMenuItem");
            this.m_openForEditingMenuItem.Click += new EventHandler(this.m_openForEditingMenuItem_Click);
            //
            // m_openForEditingSeparator
            //
            this.m_openForEditingSeparator.Name = "m_openForEditingSeparator";
            resources.ApplyResources(this.m_openForEditingSeparator, "m_openForEditingSeparator");
            //
            // m_expandAllMenuItem
            //
            this.m_expandAllMenuItem.Name = "m_expandAllMenuItem";
            resources.ApplyResources(this.m_expandAllMenuItem, "m_expandAllMenuItem");
            this.m_expandAllMenuItem.Click += new EventHandler(this.m_expandAllMenuItem_Click);
            //
            // m_collapseAllMenuItem
            //
            this.m_collapseAllMenuItem.Name = "m_collapseAllMenuItem";
            resources.ApplyResources(this.m_collapseAllMenuItem, "m_collapseAllMenuItem");
            this.m_collapseAllMenuItem.Click += new EventHandler(this.m_collapseAllMenuItem_Click);
            //
            // m_expandMenuItem
            //
            this.m_expandMenuItem.Name = "m_expandMenuItem";
            resources.ApplyResources(this.m_expandMenuItem, "m_expandMenuItem");
            this.m_expandMenuItem.Click += new EventHandler(this.m_expandMenuItem_Click);
            //
            // m_collapseMenuItem
            //
            this.m_collapseMenuItem.Name = "m_collapseMenuItem";
            resources.ApplyResources(this.m_collapseMenuItem, "m_collapseMenuItem");
            this.m_collapseMenuItem.Click += new EventHandler(this.m_collapseMenuItem_Click);
            //
            // m_collapseSeparator
            //
            this.m_collapseSeparator.Name = "m_collapseSeparator";
            resources.ApplyResources(this.m_collapseSeparator, "m_collapseSeparator");
            //
            // m_refreshAllMenuItem
            //
            this.m_refreshAllMenuItem.Name = "m_refreshAllMenuItem";
            resources.ApplyResources(this.m_refreshAllMenuItem, "m_refreshAllMenuItem");
            this.m_refreshAllMenuItem.Click += new EventHandler(this.m_refreshAllMenuItem_Click);
            //
            // m_refreshAllSeparator
            //
            this.m_refreshAllSeparator.Name = "m_refreshAllSeparator";
            resources.ApplyResources(this.m_refreshAllSeparator, "m_refreshAllSeparator");
            //
            // m_noneMenuItem
            //
            this.m_noneMenuItem.Name = "m_noneMenuItem";
            resources.ApplyResources(this.m_noneMenuItem, "m_noneMenuItem");
            this.m_noneMenuItem.Click += new EventHandler(this.m_noneMenuItem_Click);
            //
            // m_ignoreMenuItem
            //
            this.m_ignoreMenuItem.Name = "m_ignoreMenuItem";
            resources.ApplyResources(this.m_ignoreMenuItem, "m_ignoreMenuItem");
            this.m_ignoreMenuItem.Click += new EventHandler(this.m_ignoreMenuItem_Click);
            //
            // m_eraseMenuItem
            //
            this.m_eraseMenuItem.Name = "m_eraseMenuItem";
            resources.ApplyResources(this.m_eraseMenuItem, "m_eraseMenuItem");
            this.m_eraseMenuItem.Click += new EventHandler(this.m_eraseMenuItem_Click);
            //
            // m_classifyMenuItem
            //
            this.m_classifyMenuItem.Name = "m_classifyMenuItem";
            resources.ApplyResources(this.m_classifyMenuItem, "m_classifyMenuItem");
            this.m_classifyMenuItem.Click += new EventHandler(this.m_classifyMenuItem_Click);
            //
            // m_fixMenuItem
            //
            this.m_fixMenuItem.Name = "m_fixMenuItem";
            resources.ApplyResources(this.m_fixMenuItem, "m_fixMenuItem");
            this.m_fixMenuItem.Click += new EventHandler(this.m_fixMenuItem_Click);
            //
            // m_refreshSeparator
            //
            this.m_refreshSeparator.Name = "m_refreshSeparator";
            resources.ApplyResources(this.m_refreshSeparator, "m_refreshSeparator");
            //
            // m_refreshMenuItem
            //
            this.m_refreshMenuItem.Name = "m_refreshMenuItem";
            resources.ApplyResources(this.m_refreshMenuItem, "m_refreshMenuItem");
            this.m_refreshMenuItem.Click += new EventHandler(this.m_refreshMenuItem_Click);
            //
            // m_refreshToolTip
            //
            this.m_refreshToolTip.AutoPopDelay = 5000;
            this.m_refreshToolTip.InitialDelay = 300;
            this.m_refreshToolTip.ReshowDelay = 300;
            this.m_refreshToolTip.ShowAlways = true;
            //
            // m_splitContainer
            //
            resources.ApplyResources(this.m_splitContainer, "m_splitContainer");
            this.m_splitContainer.FixedPanel = FixedPanel.Panel2;
            this.m_splitContainer.Name = "m_splitContainer";
            this.m_splitContainer.Panel1.Controls.Add(this.m_chkHideIgnored);
            this.m_splitContainer.Panel1.Controls.Add(this.m_detailsCollapsibleButton);
            this.m_splitContainer.Panel1.Controls.Add(this.m_errorValidationTree);
            this.m_splitContainer.Panel2.BackColor = Color.Transparent;
            this.m_splitContainer.Panel2.Controls.Add(this.m_errorDetailsGrid);
            //
            // m_chkHideIgnored
            //
            resources.ApplyResources(this.m_chkHideIgnored, "m_chkHideIgnored");
            this.m_chkHideIgnored.Name = "m_chkHideIgnored";
            this.m_chkHideIgnored.UseVisualStyleBackColor = true;
            this.m_chkHideIgnored.CheckedChanged += new EventHandler(this.m_chkHideIgnored_CheckedChanged);
            this.m_chkHideIgnored.MouseHover += new EventHandler(this.m_chkHideIgnored_MouseHover);
            this.m_chkHideIgnored.KeyDown += new KeyEventHandler(this.m_chkHideIgnored_KeyDown);
            //
            // m_detailsCollapsibleButton
            //
            resources.ApplyResources(this.m_detailsCollapsibleButton, "m_detailsCollapsibleButton");
            this.m_detailsCollapsibleButton.Expanded = true;
            this.m_detailsCollapsibleButton.MinimumHeight = 0;
            this.m_detailsCollapsibleButton.Name = "m_detailsCollapsibleButton";
            this.m_detailsCollapsibleButton.Title = null;
            this.m_detailsCollapsibleButton.ToolTipStrings = null;
            this.m_detailsCollapsibleButton.ExpandStateChanged += new CollapsibleButton.ExpandedEventHandler(this.m_detailsCollapsibleButton_ExpandStateChanged);
            //
            // m_errorValidationTree
            //
            this.m_errorValidationTree.AllowDrag = false;
            resources.ApplyResources(this.m_errorValidationTree, "m_errorValidationTree");
            this.m_errorValidationTree.HideSelection = false;
            this.m_errorValidationTree.Name = "m_errorValidationTree";
            this.m_errorValidationTree.OverrideContextMenu = false;
            this.m_errorValidationTree.ShowNodeToolTips = true;
            this.m_errorValidationTree.MouseClick += new MouseEventHandler(this.m_errorValidationTree_MouseClick);
            this.m_errorValidationTree.MultipleSelectionAfterSelect += new TreeViewEventHandler(this.m_errorValidationTree_MultipleSelectionAfterSelect);
            this.m_errorValidationTree.KeyDown += new KeyEventHandler(this.m_errorValidationTree_KeyDown);
            //
            // m_errorDetailsGrid
            //
            resources.ApplyResources(this.m_errorDetailsGrid, "m_errorDetailsGrid");
            this.m_errorDetailsGrid.BackColor = Color.Transparent;
            this.m_errorDetailsGrid.Description = "";
            this.m_errorDetailsGrid.Name = "m_errorDetailsGrid";
            this.m_errorDetailsGrid.ParentControl = null;
            this.m_errorDetailsGrid.ErrorsRemovedEvent += new ErrorDetailsGrid.ErrorsRemovedHandler(this.m_errorDetailsGrid_ErrorsRemovedEvent);
            this.m_errorDetailsGrid.DetailItemSelectionChangedEvent += new ErrorDetailsGrid.DetailItemSelectionChangedHandler(this.m_errorDetailsGrid_DetailItemSelectionChangedEvent);
            this.m_errorDetailsGrid.RefreshIgnoredEvent += new ErrorDetailsGrid.RefreshIgnoredHandler(this.m_errorDetailsGrid_RefreshIgnoredEvent);
            this.m_errorDetailsGrid.ErrorsIgnoredEvent += new ErrorDetailsGrid.ErrorsIgnoredHandler(this.m_errorDetailsGrid_ErrorsIgnoredEvent);
            //
            // m_refreshButton
            //
            resources.ApplyResources(this.m_refreshButton, "m_refreshButton");
            this.m_refreshButton.FlatAppearance.BorderColor = SystemColors.ControlDarkDark;
            this.m_refreshButton.Image = LocalResources.refreshBtn;
            this.m_refreshButton.Name = "m_refreshButton";
            this.m_refreshButton.Tag = "";
            this.m_refreshButton.UseVisualStyleBackColor = true;
            this.m_refreshButton.Click += new EventHandler(this.m_refreshButton_Click);
            this.m_refreshButton.MouseHover += new EventHandler(this.m_refreshButton_MouseHover);
            this.m_refreshButton.BackgroundImageLayout = ImageLayout.Stretch;
            //
            // m_valSettingButton
            //
            resources.ApplyResources(this.m_valSettingButton, "m_valSettingButton");
            this.m_valSettingButton.FlatAppearance.BorderColor = SystemColors.ControlDarkDark;
            this.m_valSettingButton.ForeColor = SystemColors.ControlText;
            this.m_valSettingButton.Image = LocalResources.valSettingBtn;
            this.m_valSettingButton.Name = "m_valSettingButton";
            this.m_valSettingButton.UseVisualStyleBackColor = true;
            this.m_valSettingButton.Click += new EventHandler(this.m_valSettingButton_Click);
            this.m_valSettingButton.MouseHover += new EventHandler(this.m_valSettingButton_MouseHover);
            this.m_valSettingButton.BackgroundImageLayout = ImageLayout.Stretch;
            //
            // m_valSettingTip
            //
            this.m_valSettingTip.AutoPopDelay = 5000;
            this.m_valSettingTip.InitialDelay = 300;
            this.m_valSettingTip.ReshowDelay = 300;
            this.m_valSettingTip.ShowAlways = true;
            //
            // ReportSummaryESW
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_splitContainer);
            this.Controls.Add(this.m_refreshButton);
            this.Controls.Add(this.m_valSettingButton);
            this.Controls.Add(this.m_errorValidationLabel);
            this.Name = "ReportSummaryESW";
            this.Load += new EventHandler(this.ReportSummaryESW_Load);
            this.Resize += new EventHandler(this.ReportSummaryESW_Resize);
            this.SizeChanged += new EventHandler(this.ReportSummaryESW_SizeChanged);
            this.m_validationTreeContextMenuStrip.ResumeLayout(false);
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel2.ResumeLayout(false);
            this.m_splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Owns the tree's structure and its mapping to errors. Every node's Tag is one of the
        /// RSNodeTag subclasses, which identifies the node kind. Each tag keeps its guid in
        /// TreeNode.Name, so Nodes.Find by guid and lookups in the validation manager's Errors both
        /// go through that name.
        /// </summary>
        private class RSNodeManager
        {
            private MultiSelectTreeView treeView;
            private AcPpValidationManager validationMgr;

            public RSNodeManager(
                MultiSelectTreeView treeView,
                AcPpValidationManager validationMgr)
            {
                this.treeView = treeView;
                this.validationMgr = validationMgr;
            }

            /// <summary>
            /// Pass-through to the tree view's SelectedNode. The multi-selection is read through
            /// SelectedNodeCount and GetSelectedNodeCollection.
            /// </summary>
            public TreeNode SelectedNode
            {
                get
                {
                    MultiSelectTreeView tv = this.TreeView;
                    return tv.SelectedNode;
                }
                set
                {
                    this.TreeView.SelectedNode = value;
                }
            }
            public int SelectedNodeCount
            {
                get
                {
                    MultiSelectTreeView tv = this.TreeView;
                    System.Collections.ArrayList nodeList = tv.SelectedNodes;
                    return nodeList.Count;
                }
            }
            public AcPpValidationManager ValidationManager
            {
                get
                {
                    return this.validationMgr;
                }
            }

            private TreeNode RootNode
            {
                get
                {
                    return this.RootTag.Node;
                }
                set
                {
                    this.RootTag.Node = value;
                }
            }

            /// <summary>
            /// Replaced by a new root tag on each RebuildRoot, and null before the first one.
            /// </summary>
            private RSRootTag RootTag { get; set; }

            private MultiSelectTreeView TreeView
            {
                get
                {
                    return this.treeView;
                }
            }

            /// <summary>
            /// Find matches node names, which hold tag guids, at every depth, so each node carrying
            /// this error guid is deleted.
            /// </summary>
            public void DeleteErrorNode(string errorGuid)
            {
                TreeNode[] nodes = this.TreeView.Nodes.Find(errorGuid, true);
                if (nodes.Length > 0)
                    this.DeleteNodes(nodes);
            }

            public void DeleteNodes(ICollection<TreeNode> nodes)
            {
                // The call to TreeView.DeleteNodes() does not want to
                // operate on a generic collection.
                System.Collections.ICollection ic = nodes as System.Collections.ICollection;
                // The cast works for the List<TreeNode> and TreeNode[] arguments passed in this
                // class, since both also implement the non-generic ICollection.
                System.Collections.ArrayList list = new System.Collections.ArrayList(ic);
                this.TreeView.DeleteNodes(list);
            }

            /// <summary>
            /// Removes just the given nodes with TreeNode.Remove; their parents stay in place even
            /// when left with no children.
            /// </summary>
            public void DeleteNodesNoPruning(ICollection<TreeNode> nodes)
            {
                foreach (TreeNode node in nodes)
                {
                    node.Remove();
                }
            }

            /// <summary>
            /// Returns a copy of the current multi-selection. Callers therefore keep a snapshot and
            /// must call again after deleting nodes, as RefreshDetails does.
            /// </summary>
            public IList<TreeNode> GetSelectedNodeCollection()
            {
                MultiSelectTreeView tv = this.TreeView;
                System.Collections.ArrayList list = tv.SelectedNodes;

                List<TreeNode> coll = new List<TreeNode>();
                foreach (object node in list)
                {
                    coll.Add(node as TreeNode);
                }
                return coll;
            }

            /// <summary>
            /// The node kind tests all go by the type of the node's Tag; only IsIgnoredNodeStatic
            /// accepts a null node.
            /// </summary>
            public bool IsDrawingNode(TreeNode node)
            {
                return node.Tag is RSDrawingTag;
            }

            public bool IsErrorNode(TreeNode node)
            {
                return node.Tag is RSErrorTag;
            }

            public bool IsIgnoredNode(TreeNode node)
            {
                return IsIgnoredNodeStatic(node);
            }

            public static bool IsIgnoredNodeStatic(TreeNode node)
            {
                return node != null && node.Tag is RSIgnoredTag;
            }

            public bool IsRootNode(TreeNode tnode)
            {
                return tnode.Tag is RSRootTag;
            }

            public bool IsRuleNode(TreeNode node)
            {
                return node.Tag is RSRuleTag;
            }

            /// <summary>
            /// Each tag kind fills the details grid in its own way: global for the root, per
            /// drawing, per rule, per ignored folder, or by the selected nodes' guids for errors.
            /// </summary>
            public void NodeDisplayDetails(TreeNode tn, ErrorDetailsGrid edg, ICollection<TreeNode> selected)
            {
                RSNodeTag rsnt = tn.Tag as RSNodeTag;
                rsnt.DisplayDetails(edg, selected);
            }

            public bool NodeErrorIsIgnored(TreeNode tn)
            {
                RSErrorTag rset = tn.Tag as RSErrorTag;
                return rset.GetIsIgnored();
            }

            /// <summary>
            /// Returns the error only for an error node owned by a drawing tag whose guid is still
            /// in the validation manager's Errors as a DrawingError. Any other node gives null.
            /// </summary>
            public DrawingError NodeGetDrawingError(TreeNode tn)
            {
                RSErrorTag rset = tn.Tag as RSErrorTag;
                if (rset == null)
                    return null;
                RSNodeTag ownerTag = rset.OwnerTag;
                if (ownerTag == null)
                    return null;
                if (!(ownerTag is RSDrawingTag))
                    return null;
                return rset.GetDrawingError();
            }

            /// <summary>
            /// Drawing nodes are the root's direct children whose tag is RSDrawingTag.
            /// </summary>
            public ICollection<TreeNode> NodeGetDrawingNodes()
            {
                ICollection<TreeNode> drawingNodes = new List<TreeNode>();

                IList<RSDrawingTag> dts = this.RootTag.GetDrawingTags();
                foreach (RSDrawingTag dt in dts)
                {
                    drawingNodes.Add(dt.Node);
                }

                return drawingNodes;
            }

            /// <summary>
            /// Delegates to the tag's GetErrorTags, so the result depends on the node kind; the
            /// root yields no error nodes.
            /// </summary>
            public ICollection<TreeNode> NodeGetErrorNodes(TreeNode tn)
            {
                ICollection<TreeNode> errorNodes = new List<TreeNode>();

                RSNodeTag nt = tn.Tag as RSNodeTag;
                ICollection<RSErrorTag> ets = nt.GetErrorTags();
                foreach (RSErrorTag et in ets)
                {
                    errorNodes.Add(et.Node);
                }

                return errorNodes;
            }

            public string NodeGetGuid(TreeNode tn)
            {
                RSNodeTag rsnt = tn.Tag as RSNodeTag;
                return rsnt.Guid;
            }

            /// <summary>
            /// The owner is the drawing tag for rule, error and ignored-folder nodes. Root and
            /// drawing nodes have none and give null.
            /// </summary>
            public TreeNode NodeGetOwner(TreeNode node)
            {
                RSNodeTag rsnt = node.Tag as RSNodeTag;
                RSNodeTag owner = rsnt.OwnerTag;
                if (owner != null)
                {
                    return owner.Node;
                }

                return null;
            }

            /// <summary>
            /// A drawing node answers for itself. Other nodes go through their owner tag, which for
            /// rules, errors and ignored folders is a drawing tag; the root gives null. The drawing
            /// comes from RSDrawingTag.GetProjectDrawing, so it is refreshed from the project when
            /// that project is loaded.
            /// </summary>
            public PnPProjectDrawing NodeGetProjectDrawing(TreeNode node)
            {
                RSDrawingTag rsdt = node.Tag as RSDrawingTag;
                if (rsdt == null)
                {
                    RSNodeTag rsnt = node.Tag as RSNodeTag;
                    RSNodeTag ownerTag = rsnt.OwnerTag;
                    if (ownerTag != null)
                    {
                        rsdt = ownerTag as RSDrawingTag;
                    }
                }
                if (rsdt == null)
                    return null;
                return rsdt.GetProjectDrawing();
            }

            /// <summary>
            /// For an error node this is the error's RuleGuid, not its GroupRuleGuid. For a rule
            /// node it is the group rule guid held in the node name, and other nodes give an empty
            /// string.
            /// </summary>
            public string NodeGetRuleGuid(TreeNode node)
            {
                string ruleGuid = string.Empty;
                DrawingError drawingErr = this.NodeGetDrawingError(node);
                if (drawingErr != null)
                {
                    ruleGuid = drawingErr.RuleGuid;
                }
                else if (this.IsRuleNode(node))
                {
                    ruleGuid = this.NodeGetGuid(node);
                }

                return ruleGuid;
            }

            /// <summary>
            /// Drawing and root nodes allow refresh, while error nodes and ignored folders do not.
            /// A rule node allows it only outside an ignored folder.
            /// </summary>
            public bool NodeIsRefreshAllowed(TreeNode tn)
            {
                RSNodeTag rsnt = tn.Tag as RSNodeTag;
                return rsnt.IsRefreshAllowed;
            }

            /// <summary>
            /// Only drawing and rule nodes can be rebuilt; for other kinds nothing changes and
            /// false is returned.
            /// </summary>
            public bool RebuildNode(TreeNode node, bool isShowingIgnored)
            {
                RSDrawingTag drawing = node.Tag as RSDrawingTag;
                if (drawing != null)
                {
                    drawing.Rebuild(isShowingIgnored);
                    return true;
                }
                RSRuleTag rule = node.Tag as RSRuleTag;
                if (rule != null)
                {
                    rule.Rebuild(isShowingIgnored);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Builds the tree from scratch. After the root tag fills in the drawing nodes, the
            /// root is expanded and selected. Every rule node of every drawing is expanded while
            /// ignored folders stay closed, and the first drawing node is expanded, so only that
            /// drawing's rules show open at first.
            /// </summary>
            public void RebuildRoot(bool isShowingIgnored)
            {
                MultiSelectTreeView tv = this.TreeView;
                tv.Nodes.Clear();
                tv.SelectedNode = null;
                tv.SelectedNodes.Clear();
                RSRootTag rt = this.RootTag = new RSRootTag(this);
                TreeNode root = this.RootNode;
                tv.Nodes.Add(root);

                rt.Rebuild(isShowingIgnored);

                root.Expand();
                this.SelectNode(root);
                TreeNodeCollection nodes = root.Nodes;
                if (nodes.Count > 0)
                {
                    foreach (TreeNode node in nodes)
                    {
                        TreeNodeCollection childnodes = node.Nodes;
                        foreach (TreeNode childnode in childnodes)
                        {
                            if (!(childnode.Tag is RSIgnoredTag))
                                childnode.Expand();
                        }
                    }
                    nodes[0].Expand();
                }
            }

            /// <summary>
            /// Returns the new error node, or null when the error is filtered out or is not a
            /// drawing error.
            /// </summary>
            public TreeNode RootAddError(IAcPpValidationError error, bool isShowingIgnored)
            {
                return this.RootTag.AddError(error, isShowingIgnored);
            }

            /// <summary>
            /// Searches only error nodes reachable from drawing nodes, through their rule nodes and
            /// ignored folders, and collects each one whose guid is listed.
            /// </summary>
            public ICollection<TreeNode> RootGetMatchingErrorNodes(StringCollection errorGuids)
            {
                ICollection<TreeNode> matchingErrorNodes = new List<TreeNode>();

                IList<RSDrawingTag> dts = this.RootTag.GetDrawingTags();
                foreach (RSDrawingTag dt in dts)
                {
                    ICollection<RSErrorTag> ets = dt.GetErrorTags();
                    foreach (RSErrorTag et in ets)
                    {
                        if (errorGuids.Contains(et.Guid))
                        {
                            matchingErrorNodes.Add(et.Node);
                        }
                    }
                }

                return matchingErrorNodes;
            }

            /// <summary>
            /// Gives one entry per drawing that has an ignored folder, relying on the folder being
            /// the drawing's last child.
            /// </summary>
            public ICollection<TreeNode> RootGetIgnoredNodes()
            {
                ICollection<TreeNode> ignored = new List<TreeNode>();

                IList<RSDrawingTag> dts = this.RootTag.GetDrawingTags();
                foreach (RSDrawingTag dt in dts)
                {
                    RSIgnoredTag ft = dt.GetIgnoredTag();
                    if (ft != null)
                    {
                        ignored.Add(ft.Node);
                    }
                }

                return ignored;
            }

            /// <summary>
            /// The tree view's SelectNodes takes an ArrayList, so the nodes are copied into one.
            /// </summary>
            public void SelectNodes(ICollection<TreeNode> nodes)
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                TreeNode[] nodeArray = new TreeNode[nodes.Count];
                nodes.CopyTo(nodeArray, 0);
                list.AddRange(nodeArray);
                this.TreeView.SelectNodes(list);
            }

            public void SelectNode(TreeNode node)
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                list.Add(node);
                this.TreeView.SelectNodes(list);
            }

            /// <summary>
            /// Control.Update repaints any invalidated parts of the tree at once.
            /// </summary>
            public void TreeViewUpdate()
            {
                this.TreeView.Update();
            }

            /// <summary>
            /// Base of every node tag. The constructor creates the TreeNode and points its Tag back
            /// at the tag, so node and tag always reach each other, and Guid reads and writes the
            /// node's Name.
            /// </summary>
            private abstract class RSNodeTag : IAcPpValidationGuidItem
            {

                public RSNodeTag(RSNodeManager nmgr)
                {
                    this.NodeManager = nmgr;
                    this.Node = new TreeNode();
                    this.Node.Tag = this;
                }

                #region IAcPpValidationGuidItem

                public string Guid
                {
                    get
                    {
                        return this.Node.Name;
                    }
                    set
                    {
                        this.Node.Name = value;
                    }
                }

                #endregion IAcPpValidationGuidItem

                /// <summary>
                /// Refresh is allowed unless a subclass overrides this.
                /// </summary>
                public virtual bool IsRefreshAllowed
                {
                    get
                    {
                        return true;
                    }
                }

                public TreeNode Node { get; set; }

                public RSNodeManager NodeManager { get; set; }

                /// <summary>
                /// Set by rule, error and ignored-folder tags to their drawing tag, even for rules
                /// under an ignored folder. Left null for root and drawing tags.
                /// </summary>
                public RSNodeTag OwnerTag { get; set; }

                /// <summary>
                /// Searches only direct children by name, so it finds a rule node directly under
                /// this node and not one inside an ignored folder below it. The first match is
                /// used.
                /// </summary>
                protected RSRuleTag GetRuleTag(string guid)
                {
                    TreeNode[] nodes = this.Node.Nodes.Find(guid, false);
                    if (nodes.Length == 0)
                        return null;
                    TreeNode node = nodes[0];
                    RSRuleTag rt = node.Tag as RSRuleTag;
                    return rt;
                }

                /// <summary>
                /// Reads the tag of the parent node, so the node must be in the tree under a
                /// parent.
                /// </summary>
                public RSNodeTag ParentTag
                {
                    get
                    {
                        return this.Node.Parent.Tag as RSNodeTag;
                    }
                }

                public abstract void DisplayDetails(
                        ErrorDetailsGrid edg,
                        ICollection<TreeNode> selected
                    );
                public abstract ICollection<RSErrorTag> GetErrorTags();
            }

            /// <summary>
            /// Tag for a drawing node. Its Guid is the drawing guid, and it keeps the matching
            /// project drawing, which is null when no drawing is found for that guid.
            /// </summary>
            private class RSDrawingTag : RSNodeTag
            {
                private PnPProjectDrawing m_ppdwg = null;

                public RSDrawingTag(
                        RSNodeManager nmgr,
                        string drawingGuid
                    ) : base(nmgr)
                {
                    // The drawing found by guid is looked up again through its own project by
                    // Guid, so the tag holds the instance that project returns. Without a drawing,
                    // the node shows DrawingGuid(...) with the guid inside.
                    PnPProjectDrawing projectDwg = ValidationUtils.GetProjectDrawingFromDrawingGuid(drawingGuid);

                    if (projectDwg != null)
                        projectDwg = projectDwg.OwnerProject.GetDwgFile(projectDwg.Guid);

                    this.m_ppdwg =  projectDwg;

                    this.Guid = drawingGuid;
                    if (m_ppdwg == null)
                        this.Node.Text = String.Format("DrawingGuid({0})", this.Guid);
                    else
                        this.Node.Text = ValidationUtils.GetDrawingNameForDisplay(projectDwg);
                    this.RefreshStatus();
                }

                public override void DisplayDetails(
                        ErrorDetailsGrid edg,
                        ICollection<TreeNode> selected
                    )
                {
                    // The summary covers all errors of this drawing, with no filter predicate.
                    AcPpValidationErrorCollection errors = NodeManager.ValidationManager.Errors.GetDrawingErrors(this.Guid);
                    ValidationSummary summary = new ValidationSummary(errors, null);
                    edg.DisplayDwgDetails(summary);
                }

                /// <summary>
                /// Collects error tags through the rule nodes and the ignored folder; other
                /// children contribute nothing.
                /// </summary>
                public override ICollection<RSErrorTag> GetErrorTags()
                {
                    List<RSErrorTag> errors = new List<RSErrorTag>();
                    TreeNodeCollection children = this.Node.Nodes;
                    foreach (TreeNode child in children)
                    {
                        RSIgnoredTag tagIgnored = child.Tag as RSIgnoredTag;
                        if (tagIgnored != null)
                        {
                            errors.AddRange(tagIgnored.GetErrorTags());
                        }
                        else
                        {
                            RSRuleTag ruleTag = child.Tag as RSRuleTag;
                            if (ruleTag != null)
                            {
                                errors.AddRange(ruleTag.GetErrorTags());
                            }
                        }
                    }
                    return errors;
                }

                /// <summary>
                /// The ignored folder, when present, is the last child: it is appended when
                /// created, and AddErrorTag inserts later rule nodes in front of it.
                /// </summary>
                public RSIgnoredTag GetIgnoredTag()
                {
                    int count = this.Node.Nodes.Count;
                    if (count == 0)
                    {
                        return null;
                    }

                    object tag = this.Node.Nodes[count - 1].Tag;
                    return tag as RSIgnoredTag;
                }

                /// <summary>
                /// While the owning project is loaded, the cached drawing is replaced by the
                /// project's current instance for the same Guid. Otherwise, or when that lookup
                /// gives null, the cached one is returned.
                /// </summary>
                public PnPProjectDrawing GetProjectDrawing()
                {
                    if (m_ppdwg != null)
                    {
                        PnPProjectDrawing pnpdwg = this.m_ppdwg;
                        Project pnpprj = pnpdwg.OwnerProject;
                        if (pnpprj.Isloaded())
                        {
                            pnpdwg = pnpprj.GetDwgFile(pnpdwg.Guid);
                            if (pnpdwg != null)
                            {
                                this.m_ppdwg = pnpdwg;
                            }
                        }
                    }
                    return this.m_ppdwg;
                }

                /// <summary>
                /// Refills this drawing from the collection. An error of the drawing gets a tag
                /// when ignored errors are shown or it is not ignored, and its group rule is among
                /// the enabled rules. AddErrorTag then files it under a rule node or the ignored
                /// folder.
                /// </summary>
                public void Rebuild(bool isShowingIgnored)
                {
                    this.Node.Nodes.Clear();
                    
                    // Remove the "erroneous distinction" between drawings
                    // being P&ID or non-P&ID as far as rule violation
                    // reports are concerned.

                    RSNodeManager nmgr = this.NodeManager;
                    AcPpValidationManager vpmgr = nmgr.ValidationManager;
                    AcPpValidationErrorCollection errors = vpmgr.Errors.GetDrawingErrors(this.Guid);
                    StringCollection ruleGuids = vpmgr.Settings.EnabledRuleGuids;
                    foreach (IAcPpValidationError error in errors)
                    {
                        if (isShowingIgnored || !(error as BaseValidationError).IsIgnored)
                        {
                            if (ruleGuids.Contains(error.GroupRuleGuid))
                            {
                                RSErrorTag et = new RSErrorTag(nmgr, error, this);
                                this.AddErrorTag(et);
                            }
                        }
                    }

                    this.RefreshStatus();
                }

                /// <summary>
                /// A read-only drawing gets an italic font based on its current node font or the
                /// tree font, the read-only suffix and the DwgReadonly image. Otherwise it gets the
                /// tree font in regular style and the Dwg image. The image key is what the
                /// right-click menu tests before offering to open for editing.
                /// </summary>
                public void RefreshStatus()
                {
                    PnPProjectDrawing pnpdwg = this.GetProjectDrawing();
                    // Unlikely
                    if (pnpdwg == null)
                        return;
                    TreeNode node = this.Node;
                    MultiSelectTreeView treeView = this.NodeManager.TreeView;
                    string displayFileName = ValidationUtils.GetDrawingNameForDisplay(pnpdwg);
                    Font font;
                    // IsPnPDwgReadOnly can upgrade the open document as it runs; when that
                    // succeeds, the node is styled as writable.
                    if (this.IsPnPDwgReadOnly(pnpdwg))
                    {
                        font = new Font(
                                        node.NodeFont != null ? node.NodeFont : treeView.Font,
                                        FontStyle.Italic
                                    );
                        node.Text = displayFileName + LocalResources.IDS_READONLY;
                        node.ImageKey = "DwgReadonly";
                    }
                    else
                    {
                        font = new Font(
                                        treeView.Font,
                                        FontStyle.Regular
                                    );
                        node.Text = displayFileName;
                        node.ImageKey = "Dwg";
                    }
                    node.NodeFont = font;
                    node.SelectedImageKey = node.ImageKey;
                }

                /// <summary>
                /// Ignored errors go under the ignored folder, which is created at the end when
                /// absent and groups them by rule. Other errors go under the rule node named by
                /// their GroupRuleGuid, and a new rule node is inserted before the folder so the
                /// folder stays last.
                /// </summary>
                public void AddErrorTag(RSErrorTag et)
                {
                    RSNodeManager nmgr = this.NodeManager;
                    
                    TreeNodeCollection parent = this.Node.Nodes;
                    if (et.GetIsIgnored())
                    {
                        RSIgnoredTag ft = this.GetIgnoredTag();
                        if (ft == null)
                        {
                            ft = new RSIgnoredTag(nmgr, this);
                            parent.Add(ft.Node);
                        }
                        ft.AddErrorTag(et);
                        return;
                    }

                    IAcPpValidationError error = et.GetValidationError();
                    RSRuleTag rt = this.GetRuleTag(error.GroupRuleGuid);
                    if (rt == null)
                    {
                        rt = new RSRuleTag(nmgr, error.GroupRuleGuid, error.Name, this);
                        TreeNode rn = rt.Node;
                        RSIgnoredTag ft = this.GetIgnoredTag();
                        // No ignored node
                        if (ft == null)
                        {
                            parent.Add(rn);
                        }
                        else
                        {
                            parent.Insert(ft.Node.Index, rn);
                        }
                    }
                    rt.Node.Nodes.Add(et.Node);
                }

                /// <summary>
                /// Decides the read-only look for a drawing open in AutoCAD; a drawing that is not
                /// open counts as writable. An open writable document counts as writable, and a
                /// path in ValidationUtils.OpenReadOnlyFileMap counts as read-only. Otherwise the
                /// file is opened for read/write as a test. Failure means read-only; success leads
                /// to CommonUIUtils.UpgradeDocOpenAndTitle, whose failure also means read-only and
                /// whose success means writable.
                /// </summary>
                private bool IsPnPDwgReadOnly(PnPProjectDrawing file)
                {
                    DocumentCollection docs = AcadApplication.DocumentManager;
                    foreach (Document doc in docs)
                    {
                        if (String.Compare(doc.Name, file.ResolvedFilePath, true) == 0)
                        {
                            if (!doc.IsReadOnly)
                                return false;

                            if (ValidationUtils.OpenReadOnlyFileMap.Contains(file.ResolvedFilePath))
                                return true;

                            // A simple file exists test results in
                            // true exists when the file is checked
                            // out of vault and saved as read-only.
                            // User does not want a dialog to popup
                            // in that scenario until it requires
                            // writing the document to disk.

                            bool openForWriteFailed = false;
                            try
                            {
                                // The stream is opened and closed at once; only whether it opens
                                // matters.
                                using (FileStream fStream = new FileStream(
                                    file.ResolvedFilePath,
                                    FileMode.Open,
                                    FileAccess.ReadWrite,
                                    FileShare.ReadWrite
                                    )
                                  )
                                {
                                    openForWriteFailed =  false;
                                }
                            }
                            catch
                            {
                                openForWriteFailed = true;
                                return openForWriteFailed;
                            }

                            if (!openForWriteFailed)
                            {
                                try
                                {
                                    CommonUIUtils.UpgradeDocOpenAndTitle(doc);
                                }
                                catch
                                {
                                    return true;
                                }

                                return false;
                            }

                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Tag for one error. It stores only the error guid and looks the error up in the
            /// collection each time it is asked.
            /// </summary>
            private class RSErrorTag : RSNodeTag
            {
                public RSErrorTag(
                        RSNodeManager nmgr,
                        IAcPpValidationError error,
                        RSNodeTag ownerTag
                    ) : base(nmgr)
                {
                    this.Guid = error.Guid;

                    // Must be set first for GetDrawingError()
                    this.OwnerTag = ownerTag;
                    TreeNode node = this.Node;
                    BaseValidationError bve = error as BaseValidationError;
                    // The image reflects the ignored state when the tag is created. A later change
                    // shows only after the node is rebuilt or re-added, as the grid event handlers
                    // do.
                    node.Text = bve.DisplayName;
                    node.SelectedImageKey = "Error";
                    if (bve.IsIgnored)
                    {
                        node.SelectedImageKey = "IgnoredError";
                    }
                    node.ImageKey = node.SelectedImageKey;
                }

                public override bool IsRefreshAllowed
                {
                    get
                    {
                        return false; // refresher doesn't like this.
                    }
                }

                /// <summary>
                /// Passes the guids of every selected node, so the grid works on the whole
                /// multi-selection.
                /// </summary>
                public override void DisplayDetails(
                        ErrorDetailsGrid edg,
                        ICollection<TreeNode> selected
                    )
                {
                    StringCollection guids = new StringCollection();
                    foreach (TreeNode tn in selected)
                    {
                        RSNodeTag rsnt = tn.Tag as RSNodeTag;
                        guids.Add(rsnt.Guid);
                    }
                    edg.DisplayErrorDetails(guids);
                }

                public DrawingError GetDrawingError()
                {
                    return GetValidationError() as DrawingError;
                }

                public override ICollection<RSErrorTag> GetErrorTags()
                {
                    return new List<RSErrorTag>() { this };
                }

                public bool GetIsIgnored()
                {
                    IAcPpValidationError error = this.GetValidationError();
                    BaseValidationError bve = error as BaseValidationError;
                    return bve.IsIgnored;
                }

                /// <summary>
                /// Returns null when the guid is no longer in the validation manager's Errors.
                /// </summary>
                public IAcPpValidationError GetValidationError()
                {
                    AcPpValidationErrorCollection errors = this.NodeManager.ValidationManager.Errors;
                    IAcPpValidationError error;
                    if (errors.TryGetGuid(this.Guid, out error))
                        return error;
                    return null;
                }
            }

            /// <summary>
            /// Tag for the folder that holds a drawing's ignored errors. Its guid is Ignored.
            /// followed by a new Guid, so each folder gets a distinct name.
            /// </summary>
            private class RSIgnoredTag : RSNodeTag
            {
                public RSIgnoredTag(
                        RSNodeManager nmgr,
                        RSNodeTag ownerTag
                    ) : base(nmgr)
                {
                    this.Guid = "Ignored." + System.Guid.NewGuid().ToString();
                    this.OwnerTag = ownerTag;
                    TreeNode node = this.Node;
                    node.ImageKey = node.SelectedImageKey = "Type";
                    node.Text = LocalResources.IDS_ERROR_MARKED_AS_IGNORED;
                }

                public override bool IsRefreshAllowed
                {
                    get
                    {
                        return false; // This type of node is never refreshed.
                    }
                }

                /// <summary>
                /// Groups ignored errors by group rule. Rule nodes created here take the drawing
                /// tag as owner, so their drawing and details resolve through the drawing.
                /// </summary>
                public void AddErrorTag(RSErrorTag et)
                {
                    RSNodeManager nmgr = this.NodeManager;
                    IAcPpValidationError error = et.GetValidationError();
                    RSRuleTag rt = this.GetRuleTag(error.GroupRuleGuid);
                    if (rt == null)
                    {
                        rt = new RSRuleTag(nmgr, error.GroupRuleGuid, error.Name, this.OwnerTag);
                        this.Node.Nodes.Add(rt.Node);
                    }
                    rt.Node.Nodes.Add(et.Node);
                }

                public override void DisplayDetails(
                        ErrorDetailsGrid edg,
                        ICollection<TreeNode> selected
                    )
                {
                    // Like the drawing's details, the summary covers all errors of the owning
                    // drawing, shown through the ignored-details view.
                    string guid = this.OwnerTag.Guid;
                    AcPpValidationErrorCollection errors = NodeManager.ValidationManager.Errors;
                    AcPpValidationErrorCollection dwgErrors = errors.GetDrawingErrors(guid);
                    ValidationSummary summary = new ValidationSummary(dwgErrors, null);
                    edg.DisplayIgnoredDetails(summary);
                }

                public override ICollection<RSErrorTag> GetErrorTags()
                {
                    List<RSErrorTag> errors = new List<RSErrorTag>();
                    TreeNodeCollection children = this.Node.Nodes;
                    foreach (TreeNode child in children)
                    {
                        RSRuleTag rt = child.Tag as RSRuleTag;
                        if (rt != null)
                        {
                            errors.AddRange(rt.GetErrorTags());
                        }
                    }
                    return errors;
                }
            }

            /// <summary>
            /// Tag of the top node that RebuildRoot adds; its guid is Root. followed by a new Guid.
            /// </summary>
            private class RSRootTag : RSNodeTag
            {
                public RSRootTag(RSNodeManager nmgr) : base(nmgr)
                {
                    this.Guid = "Root." + System.Guid.NewGuid().ToString();
                    TreeNode node = this.Node;
                    node.ImageKey = node.SelectedImageKey = "Root";
                    node.Text = LocalResources.IDS_VALIDATION_TREE_ROOT;
                }

                /// <summary>
                /// Finds or creates the drawing node for a drawing error and files a new error tag
                /// under it. It returns null for errors that are not BaseValidationError, for
                /// ignored errors while those are hidden, and for errors that are not DrawingError.
                /// </summary>
                public TreeNode AddError(IAcPpValidationError error, bool isShowingIgnored)
                {
                    BaseValidationError bve = error as BaseValidationError;
                    if (bve == null)
                        return null;
                    if (!isShowingIgnored && bve.IsIgnored)
                        return null;
                    DrawingError derr = error as DrawingError;
                    if (derr == null)
                        return null;
                    string drawingGuid = derr.DrawingGuid;
                    RSDrawingTag dt = null;
                    TreeNodeCollection pnodes = this.Node.Nodes;
                    foreach (TreeNode node in pnodes)
                    {
                        dt = node.Tag as RSDrawingTag;
                        // dt is reset after each mismatch so it ends null when no drawing node
                        // matches; EqualStrings does the guid comparison.
                        if (dt != null && AcPpValidationGuid.EqualStrings(dt.Guid, drawingGuid))
                            break;
                        dt = null;
                    }
                    RSNodeManager nmgr = this.NodeManager;
                    if (dt == null)
                    {
                        dt = new RSDrawingTag(nmgr, drawingGuid);
                        pnodes.Add(dt.Node);
                    }
                    RSErrorTag et = new RSErrorTag(nmgr, error, dt);
                    dt.AddErrorTag(et);
                    return et.Node;
                }

                public override void DisplayDetails(
                        ErrorDetailsGrid edg,
                        ICollection<TreeNode> selected
                    )
                {
                    // The root shows the global summary over every error in the collection.
                    edg.DisplayGlobalDetails(this.NodeManager.ValidationManager.Errors);
                }

                public IList<RSDrawingTag> GetDrawingTags()
                {
                    List<RSDrawingTag> drawings = new List<RSDrawingTag>();
                    TreeNodeCollection children = this.Node.Nodes;
                    foreach (TreeNode child in children)
                    {
                        RSDrawingTag drawingTag = child.Tag as RSDrawingTag;
                        if (drawingTag != null)
                        {
                            drawings.Add(drawingTag);
                        }
                    }
                    return drawings;
                }

                /// <summary>
                /// The root contributes no error tags of its own.
                /// </summary>
                public override ICollection<RSErrorTag> GetErrorTags()
                {
                    return new List<RSErrorTag>();
                }

                /// <summary>
                /// Creates one drawing node per drawing guid in the collection, taking the drawing
                /// guid from the first error of that drawing. No node is made for drawings with no
                /// errors, for errors that are not drawing errors, for drawings the project no
                /// longer knows, or for files absent from disk.
                /// </summary>
                public void Rebuild(bool isShowingIgnored)
                {
                    this.Node.Nodes.Clear();
                    TreeNodeCollection nodes = this.Node.Nodes;
                    nodes.Clear();

                    RSNodeManager nmgr = this.NodeManager;
                    AcPpValidationManager vpmgr = nmgr.ValidationManager;
                    AcPpValidationErrorCollection errors = vpmgr.Errors;
                    if (errors.Count == 0)
                    {
                        return;
                    }
                    StringCollection drawingGuids = errors.DrawingGuids;
                    foreach (string drawingGuid in drawingGuids)
                    {
                        AcPpValidationErrorCollection dwgErrors = errors.GetDrawingErrors(drawingGuid);
                        if (dwgErrors.Count == 0)
                            continue;
                        IAcPpValidationError error = dwgErrors[0];
                        IAcPpDrawingValidationError de = error as IAcPpDrawingValidationError;
                        if (de == null)
                            continue;
                        string deGuid = de.DrawingGuid;
                        PnPProjectDrawing file = ValidationUtils.GetProjectDrawingFromDrawingGuid(deGuid);
                        // Don't bother to add drawing nodes for deleted
                        // drawings.
                        if (file == null)
                            continue;
                        if (!File.Exists(file.ResolvedFilePath))
                            continue;
                        // Note: for IAcPpProjectValidationRule
                        // types of errors, Guid property is set to
                        // the rule guid.
                        RSDrawingTag dt = new RSDrawingTag(nmgr, deGuid);
                        nodes.Add(dt.Node);
                        dt.Rebuild(isShowingIgnored);
                    }
                }
            }

            /// <summary>
            /// Tag grouping the errors of one group rule under a drawing or an ignored folder. Its
            /// guid is the group rule guid, so GetRuleTag finds it by name, and its owner is always
            /// the drawing tag.
            /// </summary>
            private class RSRuleTag : RSNodeTag
            {
                public RSRuleTag(
                        RSNodeManager nmgr,
                        string groupRuleGuid,
                        string name,
                        RSNodeTag ownerTag
                    ) : base(nmgr)
                {
                    this.Guid = groupRuleGuid;
                    this.OwnerTag = ownerTag;

                    TreeNode node = this.Node;

                    node.ImageKey = node.SelectedImageKey = "Type";
                    node.Text = name;
                }

                public override bool IsRefreshAllowed
                {
                    get 
                    {
                        // Rules under the ignore node are not refreshable.
                        return !(this.ParentTag is RSIgnoredTag);
                    }
                }

                public override void DisplayDetails(
                        ErrorDetailsGrid edg,
                        ICollection<TreeNode> selected
                    )
                {
                    // Shows the owning drawing's errors whose GroupRuleGuid equals this node's
                    // guid, through the ignored view when the node sits in an ignored folder.
                    string drawingGuid = this.OwnerTag.Guid;
                    RSNodeManager nmgr = this.NodeManager;
                    AcPpValidationManager vmgr = nmgr.ValidationManager;
                    AcPpValidationErrorCollection errors = vmgr.Errors;
                    AcPpValidationErrorCollection dwgErrors = errors.GetDrawingErrors(drawingGuid);
                    Predicate<IAcPpValidationError> predicate =
                            delegate(IAcPpValidationError error)
                                { return error.GroupRuleGuid == this.Guid; };
                    ValidationSummary summary = new ValidationSummary(dwgErrors, predicate);
                    if (this.ParentTag is RSIgnoredTag)
                    {
                        edg.DisplayIgnoreTypeDetails(summary);
                    }
                    else
                    {
                        edg.DisplayTypeDetails(summary);
                    }
                }

                /// <summary>
                /// Only direct children with error tags are returned.
                /// </summary>
                public override ICollection<RSErrorTag> GetErrorTags()
                {
                    List<RSErrorTag> errors = new List<RSErrorTag>();
                    TreeNodeCollection errorNodes = this.Node.Nodes;
                    foreach (TreeNode errorNode in errorNodes)
                    {
                        RSErrorTag ret = errorNode.Tag as RSErrorTag;
                        if (ret != null)
                        {
                            errors.Add(ret);
                        }
                    }
                    return errors;
                }

                /// <summary>
                /// Refills the node with the drawing's errors of this group rule that are not
                /// ignored and whose group rule is enabled; the new error tags are owned by the
                /// drawing.
                /// </summary>
                public void Rebuild(bool isShowingIgnored)
                {
                    this.Node.Nodes.Clear();
                    TreeNodeCollection nodes = this.Node.Nodes;
                    nodes.Clear();

                    string dwgGuid = this.OwnerTag.Guid;

                    RSNodeManager nmgr = NodeManager;
                    AcPpValidationManager vpmgr = nmgr.ValidationManager;
                    AcPpValidationErrorCollection errors = vpmgr.Errors.GetDrawingErrors(dwgGuid);
                    StringCollection ruleGuids = vpmgr.Settings.EnabledRuleGuids;
                    foreach (IAcPpValidationError error in errors)
                    {
                        string groupRuleGuid = error.GroupRuleGuid;
                        if (AcPpValidationGuid.EqualStrings(this.Guid, groupRuleGuid) &&
                                (!(error as BaseValidationError).IsIgnored) &&
                                ruleGuids.Contains(groupRuleGuid)
                            )
                        {
                            RSErrorTag et = new RSErrorTag(nmgr, error, this.OwnerTag);
                            nodes.Add(et.Node);
                        }
                    }
                }
            }
        }

    }
}
