// Stand-in for the host's project database (Autodesk.ProcessPower.DataObjects) on System.Data:
// class tables with a hierarchy, rows with project-wide ids, relationship types and relationships,
// row events, change accept/reject, and a plain XML file of the stand-in's own (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Autodesk.ProcessPower.DataObjects
{
    public class PnPRowIdArray : LinkedList<int>
    {
        public PnPRowIdArray() { }
        public PnPRowIdArray(IEnumerable<int> ids) : base(ids) { }
    }

    public enum PnPRowCacheStatus { Added, Modified, Deleting, Deleted }

    public class PnPRowCacheStatusChangedEventArgs : EventArgs
    {
        public PnPRowCacheStatusChangedEventArgs(PnPRow row, PnPRowCacheStatus status) { Row = row; RowId = row.RowId; TableName = row.Table.Name; Status = status; }
        public PnPRow Row { get; }
        public int RowId { get; }
        public string TableName { get; }
        public PnPRowCacheStatus Status { get; }
    }

    public enum PnPOperation { AcceptChanges, RejectChanges, Related, Unrelated }

    public class PnPOperationOccurredEventArgs : EventArgs
    {
        public PnPOperationOccurredEventArgs(PnPOperation operation, PnPRowIdArray rowIds) { Operation = operation; RowIds = rowIds ?? new PnPRowIdArray(); }
        public PnPOperation Operation { get; }
        public PnPRowIdArray RowIds { get; }
    }

    public delegate void PnPRowCacheStatusChangedEventHandler(object sender, PnPRowCacheStatusChangedEventArgs e);
    public delegate void PnPOperationOccurredEventHandler(object sender, PnPOperationOccurredEventArgs e);

    public class PnPColumn
    {
        internal PnPColumn(PnPTable table, string name, Type type, bool readOnly) { Table = table; Name = name; DataType = type; IsReadOnly = readOnly; }
        public PnPTable Table { get; }
        public string Name { get; }
        public Type DataType { get; }
        public bool IsReadOnly { get; }
    }

    public class PnPColumnCollection : IEnumerable<PnPColumn>
    {
        private readonly List<PnPColumn> m_columns = new List<PnPColumn>();
        internal void Add(PnPColumn c) { m_columns.Add(c); }
        public int Count { get { return m_columns.Count; } }
        public PnPColumn this[int i] { get { return m_columns[i]; } }
        public PnPColumn this[string name] { get { return m_columns.FirstOrDefault(c => PnPDatabase.CompareIdentifiers(c.Name, name) == 0); } }
        public bool Contains(string name) { return this[name] != null; }
        public IEnumerator<PnPColumn> GetEnumerator() { return m_columns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A class of the project: a DataTable holding its own and its base classes' columns.</summary>
    public class PnPTable
    {
        private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal PnPTable(PnPDatabase db, string name, string baseName)
        {
            Database = db;
            Name = name;
            BaseTableName = baseName ?? "";
            DataTable = new DataTable(name);
            DataColumn id = DataTable.Columns.Add(PnPDatabase.PnPID, typeof(int));
            DataTable.PrimaryKey = new[] { id };
            AllColumns.Add(new PnPColumn(this, PnPDatabase.PnPID, typeof(int), true));
            PnPTable baseTable = BaseTable;
            if (baseTable != null)
                foreach (PnPColumn c in baseTable.AllColumns.Skip(1))
                    AddColumnInternal(c.Name, c.DataType, c.IsReadOnly, false);
        }

        public PnPDatabase Database { get; }
        public string Name { get; }
        public string BaseTableName { get; }
        public PnPTable BaseTable { get { return BaseTableName.Length == 0 ? null : Database.Tables[BaseTableName]; } }
        public DataTable DataTable { get; }
        /// <summary>The table's own columns.</summary>
        public PnPColumnCollection Columns { get; } = new PnPColumnCollection();
        /// <summary>Own and inherited columns, the row id first.</summary>
        public PnPColumnCollection AllColumns { get; } = new PnPColumnCollection();

        public bool IsKindOf(string tableName)
        {
            for (PnPTable t = this; t != null; t = t.BaseTable)
                if (PnPDatabase.CompareIdentifiers(t.Name, tableName) == 0)
                    return true;
            return false;
        }

        public PnPColumn AddColumn(string name, Type type, bool readOnly)
        {
            PnPColumn c = AddColumnInternal(name, type, readOnly, true);
            foreach (PnPTable sub in Database.Tables.Where(t => t != this && t.IsKindOf(Name)))
                sub.AddColumnInternal(name, type, readOnly, false);
            return c;
        }

        private PnPColumn AddColumnInternal(string name, Type type, bool readOnly, bool own)
        {
            PnPColumn c = new PnPColumn(this, name, type, readOnly);
            DataTable.Columns.Add(name, type);
            AllColumns.Add(c);
            if (own)
                Columns.Add(c);
            return c;
        }

        public string GetTableAttributeValue(string name)
        {
            string v;
            return m_attributes.TryGetValue(name, out v) ? v : null;
        }

        public void SetTableAttributeValue(string name, string value) { m_attributes[name] = value; }

        internal IEnumerable<KeyValuePair<string, string>> Attributes { get { return m_attributes; } }

        /// <summary>The rows of this table alone (not of its subclasses).</summary>
        public IEnumerable<PnPRow> Rows
        {
            get { return DataTable.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).Select(r => new PnPRow(this, r)); }
        }

        /// <summary>Makes a new row with the next project-wide id; it is added by PnPDatabase.AddRow.</summary>
        public PnPRow NewRow()
        {
            DataRow r = DataTable.NewRow();
            r[PnPDatabase.PnPID] = Database.NextRowId();
            return new PnPRow(this, r);
        }

        public PnPRow Find(int rowId)
        {
            DataRow r = DataTable.Rows.Find(rowId);
            return r == null || r.RowState == DataRowState.Deleted ? null : new PnPRow(this, r);
        }
    }

    public class PnPTableCollection : IEnumerable<PnPTable>
    {
        private readonly List<PnPTable> m_tables = new List<PnPTable>();
        internal void Add(PnPTable t) { m_tables.Add(t); }
        public int Count { get { return m_tables.Count; } }
        public PnPTable this[string name] { get { return m_tables.FirstOrDefault(t => PnPDatabase.CompareIdentifiers(t.Name, name) == 0); } }
        public bool Contains(string name) { return this[name] != null; }
        public IEnumerator<PnPTable> GetEnumerator() { return m_tables.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A row of a class table; values are DBNull or of the column's type.</summary>
    public class PnPRow
    {
        internal PnPRow(PnPTable table, DataRow row) { Table = table; DataRow = row; }

        public PnPTable Table { get; }
        public DataRow DataRow { get; }
        public int RowId { get { return (int)DataRow[PnPDatabase.PnPID, DataRow.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default]; } }
        public bool IsDeleted { get { return DataRow.RowState == DataRowState.Deleted || DataRow.RowState == DataRowState.Detached; } }

        public object this[string column]
        {
            get { return DataRow[column]; }
            set
            {
                DataRow[column] = value ?? DBNull.Value;
                if (DataRow.RowState != DataRowState.Detached)
                    Table.Database.RaiseRowCacheStatusChanged(this, PnPRowCacheStatus.Modified);
            }
        }

        public object GetOriginalValue(string column)
        {
            return DataRow.HasVersion(DataRowVersion.Original) ? DataRow[column, DataRowVersion.Original] : DBNull.Value;
        }

        public void Delete() { Table.Database.DeleteRow(this); }

        public override bool Equals(object obj) { return obj is PnPRow r && r.DataRow == DataRow; }
        public override int GetHashCode() { return DataRow.GetHashCode(); }
    }

    /// <summary>A prepared look-up of the rows of a table (subclasses included) by one column's value.</summary>
    public class PnPSelectFilter : IDisposable
    {
        public PnPSelectFilter(PnPTable table, string columnName) { Table = table; ColumnName = columnName; }
        public PnPTable Table { get; private set; }
        public string ColumnName { get; }

        public PnPRow[] Select(object value)
        {
            if (Table == null)
                throw new ObjectDisposedException(nameof(PnPSelectFilter));
            return Table.Database.SelectRows(Table.Name).Where(r => Equals(r[ColumnName], value)).ToArray();
        }

        public void Dispose() { Table = null; }
    }

    /// <summary>A query over a table, with the tables joined to it.</summary>
    public class PnPQuerySpecification
    {
        public PnPQuerySpecification(string tableName) { TableName = tableName; }
        public string TableName { get; }
        public List<string> JoinedTables { get; } = new List<string>();
    }
}
