/*
 * Checks PnPDataGridViewImportTarget as a reader of grid rows. Prepare comes first, after which
 * Next steps one row at a time and Reset starts over. The indexers take a column name or an index,
 * either for the current row or with an explicit row. With a map, GetBoundPropertyName turns a
 * property name into a grid column name. MakeDiffKey turns an id column, a column and a row into a
 * cell key.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.ProcessPower.DataGrid;
using Autodesk.ProcessPower.DataObjects;
using Xunit;

namespace Tests.DataGrid
{
    public class ImportTargetTests
    {
        [Fact]
        public void ReadsGridRowsByColumnName()
        {
            using (DataGridProject p = new DataGridProject())
            {
                DataGridView grid = p.Grid();
                PnPDataGridViewImportTarget target = new PnPDataGridViewImportTarget(grid, "Pump");
                target.Prepare(null);

                // The names are the columns' bound property names in grid order, such as Tag
                // rather than the display name Tag Number.
                Assert.Equal("PnPID,PnPGuid,Tag,Description,Status,Size,Flow", string.Join(",", target.getPropertyNames().Cast<string>()));
                Assert.True(target.Next());
                Assert.Equal("P-100", target["Tag"]);
                // Index 4 is Status in the name list above.
                Assert.Equal("New", target[4]);
                Assert.True(target.Next());
                Assert.Equal("P-101", target["Tag"]);
                Assert.False(target.Next());
                target.Reset();
                Assert.True(target.Next());
                // The two-argument forms name the row themselves, so row 1 is read while the
                // cursor is on row 0.
                Assert.Equal("P-100", target["Tag", 0]);
                Assert.Equal("Old", target[4, 1]);
            }
        }

        [Fact]
        public void MapsBoundPropertyNamesToColumns()
        {
            using (DataGridProject p = new DataGridProject())
            {
                DataGridView grid = p.Grid();
                // The column is renamed but stays bound to Tag, and Tag is what getPropertyNames
                // and the indexer use. GetBoundPropertyName goes from the upper-case TAG to the
                // new column name.
                grid.Columns["Tag"].Name = "TagColumn";
                PnPMap map = new PnPMap();
                map.ClassPropertyMaps.Add(new PnPClassMap("Pump", "Pumps"));
                PnPDataGridViewImportTarget target = new PnPDataGridViewImportTarget(grid, "Pump");
                target.Prepare(map);

                Assert.Contains("Tag", target.getPropertyNames().Cast<string>());
                Assert.Equal("TagColumn", target.GetBoundPropertyName("TAG"));
                Assert.Equal("P-101", target["Tag", 1]);
            }
        }

        [Fact]
        public void MakeDiffKeyGivesRowIdAndColumnOrNone()
        {
            using (DataGridProject p = new DataGridProject())
            {
                DataGridView grid = p.Grid();
                grid.Columns["Size"].ReadOnly = true;
                PnPDataGridViewImportTarget target = new PnPDataGridViewImportTarget(grid, "Pump");
                target.Prepare(null);

                // Grid row 1 has PnPID 2, so the key is Status at id 2.
                MapCellKey key = target.MakeDiffKey("PnPID", "Status", 1);
                Assert.Equal("Status", key.colName);
                Assert.Equal(2, key.id);
                // A read-only column gives the empty key, with colName "" and id -1, and so does
                // using Tag as the id column.
                key = target.MakeDiffKey("PnPID", "Size", 1);
                Assert.Equal("", key.colName);
                Assert.Equal(-1, key.id);
                key = target.MakeDiffKey("Tag", "Status", 1);
                Assert.Equal("", key.colName);
                Assert.Equal(-1, key.id);
            }
        }
    }
}
