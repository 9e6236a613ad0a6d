// Stand-in for the host's project-database data views (Autodesk.ProcessPower.DataObjects): a sortable,
// filterable view of the rows of a class (subclasses included), with row views and the information
// schema's column names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Autodesk.ProcessPower.DataObjects
{
    /// <summary>Names of the columns the schema gives every class.</summary>
    public static class PnPInformationSchema
    {
        public static class PNPBASE_TABLE
        {
            public const string PNPGUID = "PnPGuid";
        }
    }

    /// <summary>One row of a data view: its row id and its values by view column position.</summary>
    public class PnPRowView
    {
        internal PnPRowView(DataRowView row) { RowView = row; }
        public DataRowView RowView { get; }
        public int RowId { get { return (int)RowView[PnPDatabase.PnPID]; } }
        public object this[int column] { get { return RowView[column]; } }
    }

    /// <summary>
    /// The rows of a class and its subclasses as they are when the view is made, one column per column
    /// of the class. Binding sees the rows of a System.Data DataView (sort and filter go to it); the
    /// typed indexer gives PnPRowView.
    /// </summary>
    public class PnPDataView : IBindingListView, ITypedList, IDisposable
    {
        private readonly List<KeyValuePair<PnPTable, PnPColumn>> m_columns = new List<KeyValuePair<PnPTable, PnPColumn>>();
        private readonly DataTable m_table;
        private readonly DataView m_view;

        public PnPDataView(PnPDatabase db, string className)
        {
            PnPTable table = db.Tables[className];
            if (table == null)
                throw new ArgumentException("no class: " + className);
            m_table = table.DataTable.Clone();
            m_table.PrimaryKey = null;
            foreach (PnPColumn c in table.AllColumns)
                m_columns.Add(new KeyValuePair<PnPTable, PnPColumn>(table, c));
            foreach (PnPRow r in db.SelectRows(className))
                m_table.Rows.Add(table.AllColumns.Select(c => r.DataRow[c.Name]).ToArray());
            m_table.AcceptChanges();
            m_view = new DataView(m_table);
            m_view.ListChanged += (s, e) => ListChanged?.Invoke(this, e);
        }

        /// <summary>The class and column behind each view column, in view order.</summary>
        public List<KeyValuePair<PnPTable, PnPColumn>> DescribeResults() { return new List<KeyValuePair<PnPTable, PnPColumn>>(m_columns); }

        public int Count { get { return m_view.Count; } }
        public PnPRowView this[int index] { get { return new PnPRowView(m_view[index]); } }

        /// <summary>A row filter in DataView.RowFilter syntax; "" shows every row.</summary>
        public string Filter { get { return m_view.RowFilter; } set { m_view.RowFilter = value ?? ""; } }

        public void Dispose()
        {
            m_view.Dispose();
            m_table.Dispose();
        }

        private IBindingListView Inner { get { return m_view; } }

        // IBindingListView, IBindingList, IList: the DataView's.
        public event ListChangedEventHandler ListChanged;
        void IBindingListView.ApplySort(ListSortDescriptionCollection sorts) { Inner.ApplySort(sorts); }
        void IBindingListView.RemoveFilter() { Inner.RemoveFilter(); }
        ListSortDescriptionCollection IBindingListView.SortDescriptions { get { return Inner.SortDescriptions; } }
        bool IBindingListView.SupportsAdvancedSorting { get { return Inner.SupportsAdvancedSorting; } }
        bool IBindingListView.SupportsFiltering { get { return true; } }
        void IBindingList.AddIndex(PropertyDescriptor property) { Inner.AddIndex(property); }
        object IBindingList.AddNew() { throw new NotSupportedException(); }
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) { Inner.ApplySort(property, direction); }
        int IBindingList.Find(PropertyDescriptor property, object key) { return Inner.Find(property, key); }
        void IBindingList.RemoveIndex(PropertyDescriptor property) { Inner.RemoveIndex(property); }
        void IBindingList.RemoveSort() { Inner.RemoveSort(); }
        bool IBindingList.AllowEdit { get { return true; } }
        bool IBindingList.AllowNew { get { return false; } }
        bool IBindingList.AllowRemove { get { return false; } }
        bool IBindingList.IsSorted { get { return Inner.IsSorted; } }
        ListSortDirection IBindingList.SortDirection { get { return Inner.SortDirection; } }
        PropertyDescriptor IBindingList.SortProperty { get { return Inner.SortProperty; } }
        bool IBindingList.SupportsChangeNotification { get { return true; } }
        bool IBindingList.SupportsSearching { get { return true; } }
        bool IBindingList.SupportsSorting { get { return true; } }
        object IList.this[int index] { get { return m_view[index]; } set { throw new NotSupportedException(); } }
        bool IList.IsFixedSize { get { return true; } }
        bool IList.IsReadOnly { get { return false; } }
        int IList.Add(object value) { throw new NotSupportedException(); }
        void IList.Clear() { throw new NotSupportedException(); }
        bool IList.Contains(object value) { return ((IList)m_view).Contains(value); }
        int IList.IndexOf(object value) { return ((IList)m_view).IndexOf(value); }
        void IList.Insert(int index, object value) { throw new NotSupportedException(); }
        void IList.Remove(object value) { throw new NotSupportedException(); }
        void IList.RemoveAt(int index) { throw new NotSupportedException(); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)m_view).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
        IEnumerator IEnumerable.GetEnumerator() { return m_view.GetEnumerator(); }
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors) { return ((ITypedList)m_view).GetItemProperties(listAccessors); }
        string ITypedList.GetListName(PropertyDescriptor[] listAccessors) { return ((ITypedList)m_view).GetListName(listAccessors); }
    }
}
