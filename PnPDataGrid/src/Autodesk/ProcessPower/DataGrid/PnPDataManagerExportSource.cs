/*
 * Exports data and feeds grid cells to an import. PnPDataManagerExportSource is a forward-only
 * cursor over a DataTable that a subclass builds in Prepare: callers call Prepare, then Next until
 * it returns false, reading the current row's fields as strings through the indexers.
 * PnPDataViewExportSource builds that table from an ExportDataSet's PnPDataView. It picks which
 * result columns to keep, names them, fills one row per row id, formats or maps the values, then
 * reorders columns by a saved or default order and records the final property names in that order.
 * PnPDataGridViewImportTarget works the other way, exposing a DataGridView's cells by property
 * name and building diff keys from a key column.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Data;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PnPDataManager;
using Autodesk.ProcessPower.DataObjects;
using PnPDataGrid;

namespace Autodesk.ProcessPower.DataGrid
{
    /// <summary>
    /// Base export source. Subclasses must fill m_dataTable, m_propertyNames and m_propertyDsc in
    /// Prepare; the cursor, indexers and IsReadOnly only read those fields.
    /// </summary>
    public abstract class PnPDataManagerExportSource : PnPExportSource, IDisposable
    {
        protected Project m_project;
        protected List<string> m_propertyNames;
        /// <summary>
        /// Maps a column's display name to its descriptor. IsReadOnly and the column-order code in
        /// the subclass look columns up here.
        /// </summary>
        protected Dictionary<string, ExportViewColumnDsc> m_propertyDsc;
        protected List<int> m_hiddenCols;
        protected string m_pnpid;
        /// <summary>
        /// Current row index. -1 means before the first row, and only Next moves it.
        /// </summary>
        protected int m_counter;
        protected DataTable m_dataTable;
        protected bool m_bHadValidData;
        protected string m_sheetName;
        /// <summary>
        /// Starts equal to m_sheetName. The subclass's Prepare replaces it with the mapped external
        /// object name, and SheetName returns it.
        /// </summary>
        protected string m_targetName;

        public abstract void Prepare(PnPMap map);

        public PnPDataManagerExportSource(Project project, string sheetName, string pnpid)
        {
            m_project = project;
            m_pnpid = pnpid;
            m_hiddenCols = new List<int>();
            m_propertyNames = new List<string>();
            m_propertyDsc = new Dictionary<string, ExportViewColumnDsc>();
            m_counter = -1;
            m_sheetName = sheetName;
            m_targetName = sheetName;
            m_dataTable = null;
            m_bHadValidData = false;
        }

        public void Dispose()
        {
            Close();
        }

        public Project ProjectPart
        {
            get
            {
                return m_project;
            }
        }

        public void Close()
        {
            m_dataTable = null;
        }

        public List<string> GetPropertyNames()
        {
            return m_propertyNames;
        }

        public List<List<string>> GetRows()
        {
            return null;
        }

        /// <summary>
        /// Example with 2 rows: the first call moves -1 to 0 and returns true, the second moves to
        /// 1 and returns true, and the third moves to 2 and returns false. With 0 rows the first
        /// branch is skipped, the counter becomes 0 and the call returns false.
        /// </summary>
        public bool Next()
        {
            if (m_dataTable == null)
            {
                return false;
            }

            if (m_counter == -1 && m_dataTable.Rows.Count > 0)
            {
                m_counter = 0;
                return true;
            }

            m_counter++;
            if (m_counter < m_dataTable.Rows.Count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the current row, so Next must have returned true first; the row lookup is outside
        /// the try. An unknown column name or a DBNull value both give an empty string.
        /// </summary>
        public string this[string propname]
        { 
            get 
            { 
                if(m_dataTable == null)
                {
                    return string.Empty;
                }

                DataRow row = m_dataTable.Rows[m_counter];

                try
                {
                    if (!row.IsNull(propname))
                    {
                        return (row[propname]).ToString();
                    }
                }
                catch
                {
                }
                return string.Empty; 
            }
        }

        public string this[int index]
        {
            get 
            { 
                if(m_dataTable == null)
                {
                    return string.Empty;
                }

                DataRow row = m_dataTable.Rows[m_counter];

                try
                {
                    if (!row.IsNull(index))
                    {
                        return (row[index]).ToString();
                    }
                }
                catch
                {
                }
                return string.Empty; 
            }
        }

        /// <summary>
        /// A column without a descriptor is treated as read-only.
        /// </summary>
        public bool IsReadOnly(string colname)
        {
            ExportViewColumnDsc dsc = null;
            if (!this.m_propertyDsc.TryGetValue(colname, out dsc))
            {
                return true;
            }

            return dsc.ReadOnly;
        }

        public int NumProperties
        {
            get
            {
                return m_propertyNames.Count;
            }
        }

        public string SheetName
        {
            get
            {
                return m_targetName;
            }
        }

        public bool HadValidData
        {
            get
            {
                return m_bHadValidData;
            }
            set
            {
                m_bHadValidData = value;
            }
        }

        public DataTable DataTable
        {
            get
            {
                return m_dataTable;
            }
            set
            {
                m_dataTable = value;
            }
        }

        public bool IsFlag { get; set; }
    }

    /// <summary>
    /// Import target over a DataGridView. Rows are walked with Next, and cells are read by grid
    /// column name, by index, or by property name through m_propNameMap.
    /// </summary>
    public class PnPDataGridViewImportTarget : PnPImportTarget
    {
        private string m_name;
        private DataGridView m_dataView;
        private int m_count;
        private StringCollection m_propertyNames;
        /// <summary>
        /// Maps a property name to a grid column name, ignoring case. Prepare fills it.
        /// </summary>
        private Dictionary<string, string> m_propNameMap;

        public PnPDataGridViewImportTarget(DataGridView dataview, string name)
        {
            m_name = name;
            m_dataView = dataview;
            m_count = 0;
            m_propertyNames = new StringCollection();
            m_propNameMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// When the map has an entry for this target's name, properties are the columns'
        /// DataPropertyName values; otherwise they are the column names. Dictionary.Add throws if
        /// two columns share a key, ignoring case.
        /// </summary>
        public void Prepare(PnPMap map)
        {
            bool bMap = (map != null && map.ClassPropertyMaps.Contains(m_name));

            foreach (DataGridViewColumn col in m_dataView.Columns)
            {
                if (bMap)
                {
                    m_propertyNames.Add(col.DataPropertyName);
                    m_propNameMap.Add(col.DataPropertyName, col.Name);
                }
                else
                {
                    m_propertyNames.Add(col.Name);
                    m_propNameMap.Add(col.Name, col.Name);
                }    
            }
        }

        public void Finish()
        {
        }

        public void Reset()
        {
            m_count = 0;
        }

        /// <summary>
        /// m_count is one-based after a successful Next, so the indexers below read row m_count -
        /// 1. With 3 rows, calls yield counts 1, 2 and 3, then return false.
        /// </summary>
        public bool Next()
        {
            if (m_count < m_dataView.Rows.Count)
            {
                m_count++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes a grid column name directly, not a property name. Only this[string, int]
        /// translates the name through m_propNameMap.
        /// </summary>
        public string this[string col]
        {
            get
            {
                return m_dataView[col, m_count - 1].Value.ToString();
            }
        }

        public string this[int col]
        {
            get
            {
                return m_dataView[col, m_count - 1].Value.ToString();
            }
        }

        public string this[int col, int row]
        {
            get
            {
                return m_dataView[col, row].Value.ToString();
            }
        }

        public string this[string col, int row]
        {
            get
            {
                string name = m_propNameMap[col];
                return m_dataView[name, row].Value.ToString();
            }
        }

        public StringCollection getPropertyNames()
        {
            return m_propertyNames;
        }

        public string GetBoundPropertyName(string propName)
        {
            return m_propNameMap[propName];
        }

        /// <summary>
        /// Returns a key with an empty colName and id -1 when the column is read-only in the grid,
        /// the property is not mapped, or the key cell is not an integer. For example, a key cell
        /// of "42" and a mapped colname give id 42 and the mapped grid column name.
        /// </summary>
        public MapCellKey MakeDiffKey(string keyCol, string colname, int rowIdx)
        {
            MapCellKey key = default(MapCellKey);
            key.colName = string.Empty;
            key.id = -1;

            //Diff only need to import target col
            if (m_dataView.Columns.Contains(colname) && m_dataView.Columns[colname].ReadOnly)
            {
                return key;
            }

            if (m_propNameMap.ContainsKey(colname) 
                && int.TryParse(this[keyCol, rowIdx], out key.id))
            {
                key.colName = m_propNameMap[colname];
            }
            else
            {
                // Needed because int.TryParse sets key.id to 0 when parsing fails.
                key.id = -1;
            }
            return key;
        }
    }

    /// <summary>
    /// Export source built from an ExportDataSet's PnPDataView. Set PersistView and
    /// UserHiddenColumns before Prepare so that saved order and user-hidden columns are applied.
    /// </summary>
    public class PnPDataViewExportSource : PnPDataManagerExportSource
    {
        private ExportDataSet m_ds;
        private List<int> m_userHiddenColumns;
        private DataGridPersistView m_persistView;
        private string m_modeId;
        private PnPDataManager.PnPDataManager m_dm;
        /// <summary>
        /// Name of an extra key column holding each row's RowId. It has no descriptor, so it never
        /// appears in the exported property names.
        /// </summary>
        private const string m_dtRowId = "__PnPDataTableRowId";

        public PnPDataViewExportSource(ExportDataSet ds, string modeId, Project project, PnPDataManager.PnPDataManager dm, string pnpid)
            : base(project, ds.SheetName, pnpid)
        {
            m_ds = ds;
            m_modeId = modeId;
            m_dm = dm;
        }

        public DataGridPersistView PersistView
        {
            get
            {
                return m_persistView;
            }
            set
            {
                m_persistView = value;
            }
        }

        public List<int> UserHiddenColumns
        {
            get
            {
                return m_userHiddenColumns;
            }
            set
            {
                m_userHiddenColumns = value;
            }
        }

        /// <summary>
        /// Builds m_dataTable. On success it sets HadValidData; if no view exists it sets
        /// HadValidData false. Any exception is swallowed and leaves m_dataTable and HadValidData
        /// as they were before the call.
        /// </summary>
        public override void Prepare(PnPMap map)
        {
            this.m_propertyNames = new List<string>();
            // Reset on every call and keyed without regard to case, so IsReadOnly and column
            // lookups ignore case.
            this.m_propertyDsc = new Dictionary<string, ExportViewColumnDsc>(StringComparer.InvariantCultureIgnoreCase);
            PnPClassMap classMap = null;

            // With a class map for this sheet, the table and SheetName take the external object
            // name, and only mapped, used properties are exported.
            if (map != null && map.ClassPropertyMaps.Contains(m_sheetName))
            {
                classMap = map.ClassPropertyMaps[m_sheetName];

                this.m_targetName = classMap.ExternalObjectName;
            }

            DataTable table = new DataTable(this.m_targetName);
            PnPDataView view = null;

            try
            {
                view = m_ds.DataView;
                if (view == null)
                {
                    this.m_dataTable = null;
                    this.HadValidData = false;
                    return;
                }

                List<KeyValuePair<PnPTable, PnPColumn>> cols = view.DescribeResults();

                // Maps a result column position to its DataTable column name. Skipped positions
                // are absent, so the fill loop writes only kept columns.
                Dictionary<int, string> old_col = new Dictionary<int, string>();
                List<int> hiddens = new List<int>();
                int pnpidPos = -1;
                // Incremented on every path through the loop below, including each continue, so it
                // always equals the column's position in the view row, which rv[count] reads.
                int count = 0;
                int ncol = cols.Count;

                if (!table.Columns.Contains(m_dtRowId))
                {
                    table.Columns.Add(m_dtRowId, typeof(string));
                    table.Columns[m_dtRowId].ReadOnly = true;
                    // The primary key lets Rows.Find merge view rows that share a RowId into one
                    // DataRow.
                    table.PrimaryKey = new DataColumn[1] { table.Columns[m_dtRowId] };
                }

                if (this.UserHiddenColumns != null)
                {
                    hiddens = this.UserHiddenColumns;
                }
                //create table col
                foreach (KeyValuePair<PnPTable, PnPColumn> pair in cols)
                {
                    PnPTable tb = pair.Key;
                    PnPColumn col = pair.Value;
                    string dispName = col.Name;
                    string colName = col.Name;

                    Project proj = AcPpDataGrid.FindTableProjectPart(ProjectPart.OwnerPlantProject, tb);
                    if (proj == null)
                    {
                        proj = ProjectPart;
                    }

                    // Strips a qualifier only for the ID check, so "T.PnPID" is tested as "PnPID".
                    // An index of 0 (a leading dot) is not stripped.
                    int idx = dispName.IndexOf(".");
                    if (idx > 0)
                    {
                        colName = dispName.Substring(idx + 1);
                    }

                    bool bUIDCol = false;

                    // ID columns are never dropped by IsHiddenColumn, and their position is
                    // recorded so the unmapped branch does not drop them as user-hidden.
                    if (string.Compare(colName, PnPDatabase.PnPID, true) == 0 
                     || string.Compare(colName, PnPInformationSchema.PNPBASE_TABLE.PNPGUID, true) == 0)
                    {
                        pnpidPos = count;
                    }
                    else if (AcPpDataGrid.IsHiddenColumn(proj, tb, dispName))
                    {
                        count++;
                        continue;
                    }

                    if (classMap != null)
                    {
                        PnPPropertyPair pair2 = classMap.FindPairByClassPropertyName(dispName);
                        if (pair2 == null || !pair2.Used)
                        {
                            count++;
                            continue;
                        }

                        // Mapped UID columns are kept even when the user hid them, and are forced
                        // read-only below.
                        if (classMap.UIDPropertyNames.Contains(dispName))
                        {
                            bUIDCol = true;
                        }
                        else if (hiddens.Contains(count))
                        {
                            count++;
                            continue;
                        }
                        dispName = pair2.ExternalPropertyName;
                    }
                    else
                    {
                        if (pnpidPos != count && hiddens.Contains(count))
                        {
                            count++;
                            continue;
                        }

                        string columnDisplayName = null;
                        string tableDisplayName = null;
                        // Without a class map the name is the project's unique display name for
                        // the column, or the parsed column display name when the project part is
                        // unknown or parsing fails.
                        if (AcPpDataGrid.ParseQualifiedColumnName(tb,col,
                            out tableDisplayName, out columnDisplayName) && proj != null)
                        {
                            dispName = proj.GetUniqueColumnDisplayName(tb.Name, columnDisplayName);
                        }
                        else
                        {
                            dispName = columnDisplayName;
                        }
                        
                        // Resolves clashes between tables. If "Tag" already exists, a second "Tag"
                        // from a table displayed as T becomes "T.Tag".
                        if (table.Columns.Contains(dispName))
                        {
                            dispName = string.Format("{0}.{1}", tableDisplayName, dispName.Trim());
                        }
                    }

                    // A new column starts read-only, so the test below keeps that state only when
                    // the column is read-only in the database, read-only per the data links
                    // manager, the PnID column, or a UID column. Once a repeated name has been
                    // made writable, it stays writable.
                    if (!table.Columns.Contains(dispName))
                    {
                        table.Columns.Add(dispName, typeof(string));
                        table.Columns[dispName].ReadOnly = true;
                    }

                    bool bReadonly = table.Columns[dispName].ReadOnly;

                    table.Columns[dispName].ReadOnly = bReadonly 
                        && ((col.IsReadOnly 
                        || AcPpDataGrid.IsReadOnlyColumn(proj.DataLinksManager, tb, col.Name) 
                        || string.Compare(col.Name, "PnID", true) == 0)
                        || bUIDCol);

                    old_col.Add(count++, dispName);

                    // A display name that repeats throws here, and the outer catch then leaves the
                    // export without data.
                    m_propertyDsc.Add(dispName, new ExportViewColumnDsc(dispName, col, table.Columns[dispName].ReadOnly));
                }

                //fill table
                int nRow = view.Count;
     
                for (int r = 0; r < nRow; r++)
                {
                    PnPRowView rv = view[r];
                    string rowId = rv.RowId.ToString();

                    // Rows sharing a RowId reuse the existing DataRow. Later view rows overwrite
                    // its values, and the row is added only once.
                    DataRow nr = table.Rows.Find(rowId);

                    bool rowAdded = false;

                    if (nr == null)
                    {
                        nr = table.NewRow();

                        nr[m_dtRowId] = rowId;

                        rowAdded = true;
                    }
  
                    for (count = 0; count < ncol; count++)
                    {
                        if (old_col.ContainsKey(count))
                        {
                            string colname = old_col[count];
                            
                            bool bReadOnly = table.Columns[colname].ReadOnly;

                            object fieldValue = rv[count];
                            // Formatting applies only when a data manager was given; otherwise the
                            // raw field value is written.
                            if (m_dm != null)
                            {
                                ExportViewColumnDsc colDsc = null;
                                PnPColumn col = null;
                                if (m_propertyDsc.TryGetValue(colname, out colDsc))
                                {
                                    col = colDsc.Column;
                                }
                                
                                // The Path column of the drawings table is replaced by the drawing
                                // item's resolved file path when the project finds one. A null
                                // path becomes an empty string.
                                if (PnPDatabase.CompareIdentifiers(col.Name, "Path") == 0 
                                 && col.Table != null
                                 && PnPDatabase.CompareIdentifiers(col.Table.Name, "PnPDrawings") == 0)
                                {
                                    string path = fieldValue as string;
                                    Project part = ProjectPart;
                                    if (part != null)
                                    {
                                        PnPProjectDrawing d = part.FindProjectItem(rv.RowId) as PnPProjectDrawing;
                                        if (d != null)
                                        {
                                            path = d.ResolvedFilePath;
                                        }
                                    }
                                    fieldValue = string.IsNullOrEmpty(path) ? string.Empty : path;
                                }
                                else
                                {
                                    // Any other column is passed to the data manager's formatting
                                    // event, and a handler that sets FormattingApplied replaces
                                    // the value.
                                    ExportValueFormattingEventArgs args = new ExportValueFormattingEventArgs(m_dm, m_project, rv.RowId, col, fieldValue);
                                    m_dm.FireFormattedExportValueNeeded(this, args);
                                    if (args.FormattingApplied)
                                    {
                                        fieldValue = args.Value;
                                    }
                                }
                            }

                            // Read-only is lifted around the write and restored after it, so the
                            // value is stored while the column's reported read-only state stays
                            // the same.
                            table.Columns[old_col[count]].ReadOnly = false;
                            if (Convert.IsDBNull(fieldValue))
                            {
                                nr[old_col[count]] = string.Empty;
                            }
                            else
                            {
                                string fstValue = fieldValue.ToString();

                                if (classMap != null)
                                {
                                    // Turns an internal value into its external value name when
                                    // the mapped property has a value map for it; unmatched values
                                    // pass through.
                                    PnPValueMap valueMap = classMap.FindPairByExternalPropertyName(old_col[count]).FindValueMapByName(fstValue);
                                    if (valueMap != null)
                                    {
                                        fstValue = valueMap.ExternalValueName;
                                    }
                                }
                                // Only the exact "\r\n" pair is removed; a lone '\r' or '\n'
                                // stays.
                                fstValue = fstValue.Replace("\r\n", string.Empty);//its needed when coping to execel. 
                                nr[old_col[count]] = fstValue;
                            }
                            table.Columns[old_col[count]].ReadOnly = bReadOnly;
                        }
                    }

                    if (rowAdded)
                    {
                        table.Rows.Add(nr);
                    }
                }

                // Columns are reordered before the property names are collected, so
                // m_propertyNames follows the final column order and leaves out the row-id column.
                LoadColumnOrder(table, m_ds.ObjectName, classMap);
                foreach (DataColumn column in table.Columns)
                {
                    if (m_propertyDsc.ContainsKey(column.ColumnName))
                    {
                        m_propertyNames.Add(column.ColumnName);
                    }
                }

                m_dataTable = table;
                this.HadValidData = true;
            }
            catch (Exception)
            { }
            finally
            {
                // The view is disposed in finally, so this also runs on the early return when no
                // view exists.
                if (view != null)
                {
                    view.Dispose();
                    view = null;
                }
            }
        }

        /// <summary>
        /// Order columns: try the saved order, if none is saved, use the default setting.
        /// </summary>
        /// <param name="dtable"></param>
        /// <param name="className"></param>
        private void LoadColumnOrder(DataTable dtable, string className, PnPClassMap classMap)
        {
            // A failure while reordering is swallowed, and the table keeps whatever order it had
            // reached.
            try
            {
                if (!LoadSavedColumnOrder(dtable, className, classMap))
                {
                    LoadDefaultColumnOrder(dtable, className, classMap);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Load the saved column order; returns false when no order is saved.
        /// </summary>
        /// <param name="dtable"></param>
        /// <param name="className"></param>
        private bool LoadSavedColumnOrder(DataTable dtable, string className, PnPClassMap classMap)
        {
            if (PersistView == null || string.IsNullOrEmpty(className))
            {
                return false;
            }

            DataGridPersistNode savedNode = PersistView[className];
            if (savedNode == null)
            {
                return false;
            }

            if (savedNode.ColumnsArray.Count == 0)
            {
                return false;
            }

            // Ordinals start at 1 so that the row-id column, added first, keeps position 0.
            // Unlisted columns drift to the end. For example, a saved order [B, A] applied to
            // [rowid, A, B, C] gives [rowid, B, A, C].
            int order = 1;

            for (int i = 0; i < savedNode.ColumnsArray.Count; i++)
            {
                DataGridPersistColumn col = savedNode.ColumnsArray[i] as DataGridPersistColumn;
                string columnName_Checked = col.ColumnName;

                // With a class map the saved name is turned into its external name when the pair
                // is used; otherwise the name is tried as it is.
                if (classMap != null)
                {
                    PnPPropertyPair pair2 = classMap.FindPairByClassPropertyName(columnName_Checked);
                    if (pair2 != null && pair2.Used)
                    {
                        columnName_Checked = pair2.ExternalPropertyName;
                    }

                    if (dtable.Columns.Contains(columnName_Checked))
                    {
                        dtable.Columns[columnName_Checked].SetOrdinal(order++);
                    }
                }
                else
                {
                    // Without a class map the saved name is compared, ignoring case, with each
                    // descriptor's BoundName, and only the first match moves its display column.
                    foreach (KeyValuePair<string, ExportViewColumnDsc> pair in this.m_propertyDsc)
                    {
                        if (string.Compare(col.ColumnName, pair.Value.BoundName, true) == 0)
                        {
                            if (dtable.Columns.Contains(pair.Key))
                            {
                                dtable.Columns[pair.Key].SetOrdinal(order++);
                            }
                            break;
                        }
                    }
                }
            }
            // Returns true whenever a saved node with columns exists, even if none of them
            // matched, so the default order is then not applied.
            return true;
        }

        /// <summary>
        /// When no default order node exists for className, the method retries with the table's
        /// base table name. It climbs until it finds a node, reaches an empty name, or the table is
        /// missing from the database.
        /// </summary>
        private void LoadDefaultColumnOrder(DataTable dtable, string className, PnPClassMap classMap)
        {
            if (string.IsNullOrEmpty(className))
            {
                return;
            }

            PnPDatabase db = null;
            Project proj = this.ProjectPart;
            if (proj != null && proj.DataLinksManager != null)
            {
                db = proj.DataLinksManager.GetPnPDatabase();
            }
            PnPTable table = null;
            if (db != null && db.Tables.Contains(className))
            {
                table = db.Tables[className];
            }

            DataGridPersistNode tgtNode = AcPpDataGrid.GetDefaultOrderNode(proj, m_modeId, className);
            if (tgtNode == null || tgtNode.ColumnsArray == null || tgtNode.ColumnsArray.Count == 0)
            {
                if (table != null)
                {
                    LoadDefaultColumnOrder(dtable, table.BaseTableName, classMap);
                }
            }
            else 
            {
                int order = 1;
                for (int i = 0; i < tgtNode.ColumnsArray.Count; i++)
                {
                    string defCol = (tgtNode.ColumnsArray[i] as DataGridPersistColumn).ColumnName;
                    if (classMap != null)
                    {
                        PnPPropertyPair pair = classMap.FindPairByClassPropertyName(defCol);
                        if (pair == null || !pair.Used)
                        {
                            continue;
                        }

                        defCol = pair.ExternalPropertyName;
                    }

                    // PnID is placed under the drawing-number display name from resources; other
                    // names go through the project's unique display name, as in Prepare.
                    if (string.Compare(defCol, "PnID", true) == 0) //special case
                    {
                        defCol = PnPDataGrid.Properties.Resources.IDS_DrawingNo;
                    }
                    else if(proj != null)
                    {
                        defCol = proj.GetUniqueColumnDisplayName(className, defCol);
                    }

                    // Default columns missing from the table are skipped without using up an
                    // ordinal.
                    if (dtable.Columns.Contains(defCol))
                    {
                        dtable.Columns[defCol].SetOrdinal(order++);
                    }
                }
            }
        }
    }
}
