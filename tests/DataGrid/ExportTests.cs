/*
 * Checks how PnPDataViewExportSource turns a Pump data set into an export sheet: the sheet name,
 * column names and order, read-only flags and row values. Each test builds a source over a new
 * view and calls Prepare, with either no map or a class map. It then reads the columns with
 * GetPropertyNames and walks the rows with Next. Prepare comes before any reading. A source is
 * read forward once, so a test that needs the rows again builds a new source.
 */
using System.Collections.Generic;
using Autodesk.ProcessPower.DataGrid;
using Autodesk.ProcessPower.DataObjects;
using Xunit;
using DM = Autodesk.ProcessPower.PnPDataManager.PnPDataManager;

namespace Tests.DataGrid
{
    public class ExportTests
    {
        /// <summary>
        /// Calls Next until it is false, collecting one column from each row; the source is left at
        /// its end.
        /// </summary>
        private static List<string> Rows(PnPDataViewExportSource src, string col)
        {
            List<string> values = new List<string>();
            while (src.Next())
                values.Add(src[col]);
            return values;
        }

        private static string Cols(PnPDataViewExportSource src) { return string.Join(",", src.GetPropertyNames()); }

        [Fact]
        public void ExportsViewByDisplayNamesWithFormattingAndReadOnlyFlags()
        {
            using (DataGridProject p = new DataGridProject())
            {
                DM dm = new DM();
                // Only Status is touched, and FormattingApplied marks the value as formatted; New
                // and Old come out as NEW and OLD below.
                dm.ExportValueFormatting += (s, e) => { if (e.Column.Name == "Status") { e.Value = ((string)e.Value).ToUpper(); e.FormattingApplied = true; } };
                PnPDataViewExportSource src = new PnPDataViewExportSource(p.DataSet(), "Default", p.Part, dm, null);
                src.Prepare(null);

                Assert.True(src.HadValidData);
                Assert.Equal("Pump", src.SheetName);
                // PnPGuid is kept as an id column; other PnP columns would be hidden.
                Assert.Equal("PnPID,PnPGuid,Tag Number,Description,Status,Size,Flow", Cols(src));
                // Size is read-only in the schema and PnPID is flagged as well, while a name the
                // source does not know also counts as read-only.
                Assert.True(src.IsReadOnly("Size"));
                Assert.True(src.IsReadOnly("PnPID"));
                Assert.False(src.IsReadOnly("Tag Number"));
                Assert.True(src.IsReadOnly("no such column"));
                // Rows reads the source to its end, so a second source is built to read
                // Description.
                Assert.Equal(new[] { "NEW", "OLD" }, Rows(src, "Status"));
                src = new PnPDataViewExportSource(p.DataSet(), "Default", p.Part, dm, null);
                src.Prepare(null);
                // The CR LF in row 1's Description is dropped, giving Feedpump, and row 2, which
                // has no Description, yields an empty string.
                Assert.Equal(new[] { "Feedpump", "" }, Rows(src, "Description"));
            }
        }

        [Fact]
        public void ExportsThroughClassMapWithValueMapsAndUidColumns()
        {
            using (DataGridProject p = new DataGridProject())
            {
                // Maps Pump to a Pumps sheet. Pairs whose third argument is false, here
                // Description, do not appear in the columns below. Status gets a value map from
                // New to N.
                PnPMap map = new PnPMap();
                PnPClassMap cm = new PnPClassMap("Pump", "Pumps");
                cm.PropertyPairs.Add(new PnPPropertyPair("Tag", "TAG", true));
                PnPPropertyPair status = new PnPPropertyPair("Status", "STATE", true);
                status.ValueMaps.Add(new PnPValueMap("New", "N"));
                cm.PropertyPairs.Add(status);
                cm.PropertyPairs.Add(new PnPPropertyPair("Description", "DESC", false));
                // Tag is named as a UID property; below, TAG is read-only and STATE is not.
                cm.UIDPropertyNames.Add("Tag");
                map.ClassPropertyMaps.Add(cm);

                PnPDataViewExportSource src = new PnPDataViewExportSource(p.DataSet(), "Default", p.Part, new DM(), null);
                src.Prepare(map);

                Assert.Equal("Pumps", src.SheetName);
                Assert.Equal("TAG,STATE", Cols(src));
                Assert.True(src.IsReadOnly("TAG"));
                Assert.False(src.IsReadOnly("STATE"));
                // Only mapped values change: New becomes N, and Old has no map so it passes
                // through.
                Assert.Equal(new[] { "N", "Old" }, Rows(src, "STATE"));
            }
        }

        [Fact]
        public void SavedOrderWinsOverDefaultOrderOfBaseClass()
        {
            // The saved order is keyed to the base class Equipment, yet the Pump export uses it.
            // Status and Tag Number lead, and the other columns follow in their default order.
            using (DataGridProject p = new DataGridProject("<Setting Name='DataGrid.ColumnOrder.Default.Equipment' Value='Status,Tag'/>"))
            {
                PnPDataViewExportSource src = new PnPDataViewExportSource(p.DataSet(), "Default", p.Part, null, null);
                src.Prepare(null);
                Assert.Equal("Status,Tag Number,PnPID,PnPGuid,Description,Size,Flow", Cols(src));

                DataGridPersistView saved = new DataGridPersistView("Default");
                saved.Nodes.Add(new DataGridPersistNode("Pump"));
                // Lower-case flow still finds the Flow column. The persisted view for Pump
                // replaces the Equipment setting entirely, so Status and Tag Number go back to
                // their default places.
                saved["Pump"].ColumnsArray.Add(new DataGridPersistColumn("flow"));
                src = new PnPDataViewExportSource(p.DataSet(), "Default", p.Part, null, null) { PersistView = saved };
                src.Prepare(null);
                Assert.Equal("Flow,PnPID,PnPGuid,Tag Number,Description,Status,Size", Cols(src));
            }
        }

        [Fact]
        public void ExportsDrawingPathsResolved()
        {
            using (DataGridProject p = new DataGridProject())
            {
                // The row's Path of A.dwg is exported as the project's file for that drawing,
                // Drawings\A.dwg.xml under the project folder, and the column is read-only.
                PnPDataViewExportSource src = new PnPDataViewExportSource(p.DataSet("PnPDrawings"), "Default", p.Part, new DM(), null);
                src.Prepare(null);
                Assert.True(src.IsReadOnly("Path"));
                Assert.Equal(new[] { System.IO.Path.Combine(p.Folder, "Drawings", "A.dwg.xml") }, Rows(src, "Path"));
            }
        }

        [Fact]
        public void DrawingNumberColumnTakesItsHeadingAndDefaultPlace()
        {
            // The order setting names PnID, a column added below, so Drawing Number leads, then
            // Tag Number, then PnPID.
            using (DataGridProject p = new DataGridProject("<Setting Name='DataGrid.ColumnOrder.Default.Pump' Value='PnID,Tag'/>"))
            {
                // The column is added after the project loads, and only row 1 is given a value;
                // row 2 exports as empty.
                p.Db.Tables["Pump"].AddColumn("PnID", typeof(string), false);
                p.Db.GetRow(1)["PnID"] = "PID-001";
                PnPDataViewExportSource src = new PnPDataViewExportSource(p.DataSet(), "Default", p.Part, null, null);
                src.Prepare(null);
                Assert.StartsWith("Drawing Number,Tag Number,PnPID", Cols(src));
                Assert.True(src.IsReadOnly("Drawing Number"));
                Assert.Equal(new[] { "PID-001", "" }, Rows(src, "Drawing Number"));
            }
        }

        [Fact]
        public void UserHiddenColumnsAreLeftOutAndAFailedPrepareHasNoData()
        {
            using (DataGridProject p = new DataGridProject())
            {
                // With 0 and 3 hidden, only Description drops out of the list below, and the table
                // still holds both rows.
                PnPDataViewExportSource src = new PnPDataViewExportSource(p.DataSet(), "Default", p.Part, null, null) { UserHiddenColumns = new List<int> { 0, 3 } };
                src.Prepare(null);
                Assert.Equal("PnPID,PnPGuid,Tag Number,Status,Size,Flow", Cols(src));
                Assert.Equal(2, src.DataTable.Rows.Count);

                // A factory that returns null makes Prepare find no data: HadValidData is false
                // and Next yields nothing, without an exception.
                src = new PnPDataViewExportSource(new ExportDataSet("Pump", "Pump", () => null), "Default", p.Part, null, null);
                src.Prepare(null);
                Assert.False(src.HadValidData);
                Assert.False(src.Next());
            }
        }
    }
}
