/*
 * Runs the per-drawing import steps of PnPDataGridViewControl against the test project. GridHost
 * gives fixed answers for the host's properties and throws NotSupportedException from each of its
 * methods. The test edits two cells in the grid, then calls the steps in order: create a log, open
 * and lock the drawing by guid, and write chosen cells to the drawing's rows. It then releases the
 * lock, saves and closes the drawing, and closes the log. Last, it reads the saved database file
 * and the log text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.ProcessPower.DataGrid;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.DataGrid
{
    /// <summary>The grid host: only the project part is asked for.</summary>
    public class GridHost : IPnPDataGridControlsHost
    {
        /// <summary>
        /// The control reaches the project part through this host.
        /// </summary>
        public GridHost(Project part) { ProjectPart = part; }
        public Project ProjectPart { get; }
        public PnPControlType ControlType { get { return PnPControlType.DrawingView; } }
        public string ModeId { get { return "Default"; } }
        public bool FilterTree { get; set; }
        public bool HideBlank { get { return false; } }
        public bool DoZoom { get { return false; } }
        public bool ShowSelected { get { return false; } }
        public bool IsEditInProgress { get; set; }
        public void SetCurrentValue(string strValue) { throw new NotSupportedException(); }
        public void SetFocusOnWindow() { throw new NotSupportedException(); }
        public void RemoveCurrentFilter(string strAssetName) { throw new NotSupportedException(); }
        public void ExportExcel(string strNodeName) { throw new NotSupportedException(); }
        public void ImportExcel(string strNodeName) { throw new NotSupportedException(); }
        public void PrintView() { throw new NotSupportedException(); }
        public void EnableImportToolbar(bool bEnable) { throw new NotSupportedException(); }
        public void EnableZoomShowSelectButton(bool isEnable) { throw new NotSupportedException(); }
        public void EnableRemoveFilterButton(bool bEnable) { throw new NotSupportedException(); }
        public DocumentLock LockRowDocument(string fguid, DocumentLock oDocLock, bool bLockCurrent, bool bCheckout, out bool bExist) { throw new NotSupportedException(); }
        public Document OpenOrActivateDrawing(int dbid, bool bCheckout, out bool bExist) { throw new NotSupportedException(); }
        public string FindDrawing(int dbId) { throw new NotSupportedException(); }
        public Document OpenOrActivateDrawing(string fguid, bool bCheckout, out bool bExist) { throw new NotSupportedException(); }
    }

    public class ImportControlTests
    {
        /// <summary>What the import dialog does per drawing: log, open and lock, write the cells, save.</summary>
        [Fact]
        public void WritesImportedCellsToTheDrawingsRowsAndSaves()
        {
            using (DataGridProject p = new DataGridProject())
            {
                PnPDataGridViewControl ctl = new PnPDataGridViewControl(new GridHost(p.Part));
                ctl.Grid.BindingContext = new System.Windows.Forms.BindingContext();
                ctl.Grid.DataSource = p.View();
                // Grid row 1 is the second Pump, PnPID 2. The cells change only in the grid; the
                // import is what carries them to the database.
                ctl.Grid["Tag", 1].Value = "P-101A";
                ctl.Grid["Status", 1].Value = "Spare";
                // Maps PnPID to grid row index, 1 to row 0 and 2 to row 1. Id 9 has no entry,
                // which produces the not-in-the-grid line in the log.
                Dictionary<int, int> index = new Dictionary<int, int> { { 1, 0 }, { 2, 1 } };
                List<MapCellKey> cells = new List<MapCellKey> {
                    new MapCellKey { colName = "Tag", id = 2 }, new MapCellKey { colName = "Status", id = 2 }, new MapCellKey { colName = "Status", id = 9 } };

                StreamWriter log;
                // The returned name is used at the end to read the log back.
                string logName = ctl.CreateLogFile(false, out log);
                bool isCur;
                Assert.Null(ctl.OpenLockDoc("{00000000-0000-0000-0000-000000000000}", out _));
                DocumentLock dl = ctl.OpenLockDoc(DataGridProject.DwgGuid, out isCur);
                Assert.NotNull(dl);
                // isCur is false because the drawing was opened rather than already current; it
                // then is the active document.
                Assert.False(isCur);
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Assert.Equal(DataGridProject.DwgGuid, doc.Database.FingerprintGuid);

                int skipped = 0;
                // Only Status of id 2 is written. The Tag cell is refused, giving a tag not
                // imported line, and id 9 is not in the grid, so skipped ends at 2.
                Assert.True(ctl.AcceptDocCells(cells, false, index, log, ref skipped));
                // The lock is released before the document is saved and closed.
                dl.Dispose();
                Assert.Equal(2, skipped);
                ctl.CloseAndSaveDoc(doc);
                ctl.CloseLogFile(log);

                // After CloseAndSaveDoc the document is no longer in the manager, and the database
                // file holds Spare but not the refused tag.
                Assert.DoesNotContain(doc, System.Linq.Enumerable.Cast<Document>(Application.DocumentManager));
                string db = File.ReadAllText(Path.Combine(p.Folder, "PnId.pnpdb.xml"));
                Assert.Contains("Spare", db);
                Assert.DoesNotContain("P-101A", db);
                string text = File.ReadAllText(logName);
                Assert.Contains("2 Status = Spare", text);
                Assert.Contains("tag not imported", text);
                Assert.Contains("9 Status: not in the grid", text);
            }
        }
    }
}
