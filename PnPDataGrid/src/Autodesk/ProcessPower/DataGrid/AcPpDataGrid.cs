using System;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.DataGrid
{
    /// <summary>
    /// Rules the grids share about classes and columns: which part holds a class, which columns are
    /// hidden or read-only, how a column is named, and a class's default column order.
    /// </summary>
    public static class AcPpDataGrid
    {
        /// <summary>
        /// The loaded project part whose database holds the table, or null.
        /// </summary>
        public static Project FindTableProjectPart(PlantProject plantProject, PnPTable table)
        {
            if (plantProject == null || table == null)
            {
                return null;
            }

            foreach (Project part in plantProject.ProjectParts)
            {
                if (part.Isloaded() && part.DataLinksManager.GetPnPDatabase() == table.Database)
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// The schema's own bookkeeping columns (named PnP...) are not shown.
        /// </summary>
        public static bool IsHiddenColumn(Project project, PnPTable table, string qualifiedName)
        {
            string name = qualifiedName.Substring(qualifiedName.LastIndexOf('.') + 1);
            return name.StartsWith("PnP", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits a column name that may be qualified as "Table.Column" into display names: the
        /// table's DisplayName attribute (else its name) and the column name. PnID is shown under the
        /// drawing number heading. Returns true when the column is one of the table's, so the project
        /// can give its display name; columnDisplayName is set either way.
        /// </summary>
        public static bool ParseQualifiedColumnName(PnPTable table, PnPColumn column, out string tableDisplayName, out string columnDisplayName)
        {
            string tableName = table.Name;
            string columnName = column.Name;
            int dot = columnName.IndexOf('.');
            if (dot > 0)
            {
                tableName = columnName.Substring(0, dot);
                columnName = columnName.Substring(dot + 1);
            }

            PnPTable owner = table.Database.Tables[tableName];
            tableDisplayName = owner == null ? tableName : (owner.GetTableAttributeValue("DisplayName") ?? owner.Name);
            columnDisplayName = columnName;
            if (string.Compare(columnName, "PnID", true) == 0)
            {
                columnDisplayName = PnPDataGrid.Properties.Resources.IDS_DrawingNo;
                return false;
            }
            return owner != null && owner.AllColumns.Contains(columnName);
        }

        /// <summary>
        /// A column is read-only through the data links when the linked database does not have it,
        /// has it read-only, or it is drawing information, which the data links keep.
        /// </summary>
        public static bool IsReadOnlyColumn(DataLinksManager dlm, PnPTable table, string columnName)
        {
            PnPDatabase db = dlm == null ? null : dlm.GetPnPDatabase();
            PnPTable linked = db == null ? null : db.Tables[table.Name];
            if (linked == null)
            {
                return true;
            }

            PnPColumn col = linked.AllColumns[columnName];
            return col == null || col.IsReadOnly || linked.IsKindOf("PnPDrawings");
        }

        /// <summary>
        /// The default column order of a class in a mode: the part's setting
        /// "DataGrid.ColumnOrder.{modeId}.{className}", column names separated by commas. Null
        /// when the part sets none.
        /// </summary>
        public static DataGridPersistNode GetDefaultOrderNode(Project project, string modeId, string className)
        {
            string order = project == null ? null : project.GetSetting(string.Format("DataGrid.ColumnOrder.{0}.{1}", modeId, className));
            if (string.IsNullOrEmpty(order))
            {
                return null;
            }

            DataGridPersistNode node = new DataGridPersistNode(className);
            foreach (string col in order.Split(','))
            {
                if (col.Trim().Length > 0)
                {
                    node.ColumnsArray.Add(new DataGridPersistColumn(col.Trim()));
                }
            }
            return node;
        }
    }
}
