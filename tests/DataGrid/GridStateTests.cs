/*
 * Checks two kinds of saved grid state. PnPDataGridViewStatus records a grid's filter, sort column
 * and direction, column visibility and widths with SaveGridStatus, and puts them back with
 * LoadGridStatus. The first two tests change the grid between the two calls to show what is and is
 * not restored. The third test points the host's roamable root folder at a temporary folder and
 * round-trips a user column order through DataGridViewProjectPartState. It restores the previous
 * root afterwards.
 */
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataGrid;
using Autodesk.ProcessPower.DataObjects;
using Xunit;

namespace Tests.DataGrid
{
    public class GridStateTests
    {
        [Fact]
        public void SavesAndRestoresFilterSortAndLayout()
        {
            using (DataGridProject p = new DataGridProject())
            {
                DataGridView grid = p.Grid();
                PnPDataView view = (PnPDataView)grid.DataSource;
                // The filter is set on the PnPDataView, not on the grid, so whether it is restored
                // shows in view.Count.
                view.Filter = "Status = 'Old'";
                grid.Sort(grid.Columns["Tag"], ListSortDirection.Descending);
                grid.Columns["Description"].Visible = false;
                grid.Columns["Status"].Width = 77;
                PnPDataGridViewStatus state = new PnPDataGridViewStatus("Pump");
                state.SaveGridStatus(grid);

                // Every setting is changed after saving, so each assertion below can only pass
                // through LoadGridStatus.
                view.Filter = "";
                grid.Sort(grid.Columns["Status"], ListSortDirection.Ascending);
                grid.Columns["Description"].Visible = true;
                grid.Columns["Status"].Width = 20;
                state.LoadGridStatus(grid);

                Assert.Equal("Status = 'Old'", view.Filter);
                // Only row 2 has Status Old, so the restored filter leaves one row.
                Assert.Equal(1, view.Count);
                Assert.Equal("Tag", grid.SortedColumn.Name);
                Assert.Equal(SortOrder.Descending, grid.SortOrder);
                Assert.False(grid.Columns["Description"].Visible);
                Assert.Equal(77, grid.Columns["Status"].Width);
            }
        }

        [Fact]
        public void OtherSourcesKeepNoFilterAndAreNotRestored()
        {
            DataTable table = new DataTable();
            table.Columns.Add("A");
            // The grid is bound to a plain DataTable rather than a PnPDataView, and the status
            // saves an empty filter and sort column name for it.
            DataGridView grid = new DataGridView { BindingContext = new BindingContext(), DataSource = table };
            PnPDataGridViewStatus state = new PnPDataGridViewStatus("T");
            state.SaveGridStatus(grid);
            Assert.Equal("", state.Filter);
            Assert.Equal("", state.SortedColumnName);
            // The column is hidden after saving and is still hidden after loading, so for this
            // source the saved layout is not put back.
            grid.Columns["A"].Visible = false;
            state.LoadGridStatus(grid);
            Assert.False(grid.Columns["A"].Visible);
        }

        [Fact]
        public void UserColumnOrderRoundTripsThroughItsFile()
        {
            // A unique folder keeps this run's column-order file apart from any other.
            string root = Path.Combine(Path.GetTempPath(), "dg-root-" + System.Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            // The root is static host state, so its old value is kept here and restored in
            // finally.
            string oldRoot = HostApplicationServices.Current.RoamableRootFolder;
            HostApplicationServices.Current.RoamableRootFolder = root;
            try
            {
                DataGridViewProjectPartState state = new DataGridViewProjectPartState("Demo", "PnId");
                PnPDataGridColumnPersist order = state.GetUserColumnOrder();
                // No file exists yet, so the order starts with no views.
                Assert.Empty(order.Views);
                order.Views.Add(new DataGridPersistView("Default"));
                order["Default"].Nodes.Add(new DataGridPersistNode("Pump"));
                order["Default"]["Pump"].ColumnsArray.Add(new DataGridPersistColumn("Tag"));
                state.SerializeColumnOrder();

                // A new state object reads the file again. The lookup with default and pump shows
                // that view and node names match regardless of case, and an unknown node gives
                // null.
                PnPDataGridColumnPersist read = new DataGridViewProjectPartState("Demo", "PnId").GetUserColumnOrder();
                Assert.Equal("Tag", ((DataGridPersistColumn)read["default"]["pump"].ColumnsArray[0]).ColumnName);
                Assert.Null(read["Default"]["Tank"]);
                // The order is stored per part, so the Piping part sees none of it.
                Assert.Empty(new DataGridViewProjectPartState("Demo", "Piping").GetUserColumnOrder().Views);

                Assert.False(state.GetColumnOrderChangedStatus("Pump"));
                state.SetColumnOrderChangedStatus("Pump", true);
                // A null class name is ignored when set and reads back as false.
                state.SetColumnOrderChangedStatus(null, true);
                Assert.True(state.GetColumnOrderChangedStatus("Pump"));
                Assert.False(state.GetColumnOrderChangedStatus(null));
            }
            finally
            {
                HostApplicationServices.Current.RoamableRootFolder = oldRoot;
                try { Directory.Delete(root, true); } catch { }
            }
        }
    }
}
