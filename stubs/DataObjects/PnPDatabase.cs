// Stand-in for the host's project database (Autodesk.ProcessPower.DataObjects): the database itself,
// its relationships and its file.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.ProcessPower.DataObjects
{
    public class PnPRoleType
    {
        internal PnPRoleType(string name) { Name = name; }
        public string Name { get; }
    }

    public class PnPRelationshipProperty
    {
        internal PnPRelationshipProperty(string name) { Name = name; }
        public string Name { get; }
    }

    public class PnPRelationshipType
    {
        internal PnPRelationshipType(string name, string role1, string role2)
        {
            Name = name;
            RoleTypes = new[] { new PnPRoleType(role1), new PnPRoleType(role2) };
        }
        public string Name { get; }
        public PnPRoleType[] RoleTypes { get; }
        public List<PnPRelationshipProperty> Properties { get; } = new List<PnPRelationshipProperty>();
    }

    /// <summary>A relationship between two rows; a row of the database's relationship table.</summary>
    public class PnPRelationship
    {
        private readonly DataRow m_row;
        internal PnPRelationship(PnPRelationshipType type, DataRow row) { RelationshipType = type; m_row = row; }
        public PnPRelationshipType RelationshipType { get; }
        public int RelationshipId { get { return (int)m_row["RelationshipId"]; } }
        public int this[int role] { get { return (int)m_row[role == 0 ? "RowId1" : "RowId2"]; } }
        public IDictionary<string, object> PropertyValues
        {
            get { return RelationshipType.Properties.ToDictionary(p => p.Name, p => m_row.Table.Columns.Contains(p.Name) ? m_row[p.Name] : DBNull.Value, StringComparer.OrdinalIgnoreCase); }
        }
    }

    public class PnPDatabase : IDisposable
    {
        public static string PnPID = "PnPID";
        private const string RelationshipTable = "PnPRelationships";
        private readonly List<PnPRelationshipType> m_relTypes = new List<PnPRelationshipType>();
        private readonly DataTable m_relationships;
        private int m_nextRowId = 1;

        public PnPDatabase()
        {
            DataSet = new DataSet("PnPDatabase");
            m_relationships = DataSet.Tables.Add(RelationshipTable);
            m_relationships.Columns.Add("RelationshipId", typeof(int));
            m_relationships.Columns.Add("RelationshipType", typeof(string));
            m_relationships.Columns.Add("RowId1", typeof(int));
            m_relationships.Columns.Add("RowId2", typeof(int));
        }

        public static int CompareIdentifiers(string a, string b) { return string.Compare(a, b, StringComparison.OrdinalIgnoreCase); }

        public DataSet DataSet { get; }
        public string FileName { get; private set; }
        public PnPTableCollection Tables { get; } = new PnPTableCollection();
        public IList<PnPRelationshipType> RelationshipTypes { get { return m_relTypes; } }

        public event PnPRowCacheStatusChangedEventHandler RowCacheStatusChanged;
        public event PnPRowCacheStatusChangedEventHandler DataLinkRowCacheStatusChanged;
        public event PnPOperationOccurredEventHandler OperationOccurred;

        internal int NextRowId() { return m_nextRowId++; }

        public PnPTable AddTable(string name, string baseTableName)
        {
            if (Tables.Contains(name))
                throw new ArgumentException("table exists: " + name);
            if (!string.IsNullOrEmpty(baseTableName) && !Tables.Contains(baseTableName))
                throw new ArgumentException("no base table: " + baseTableName);
            PnPTable t = new PnPTable(this, name, baseTableName);
            Tables.Add(t);
            DataSet.Tables.Add(t.DataTable);
            return t;
        }

        public PnPRelationshipType AddRelationshipType(string name, string role1, string role2)
        {
            PnPRelationshipType t = new PnPRelationshipType(name, role1, role2);
            m_relTypes.Add(t);
            return t;
        }

        public PnPRelationshipType GetRelationshipType(string name)
        {
            return m_relTypes.FirstOrDefault(t => CompareIdentifiers(t.Name, name) == 0);
        }

        /// <summary>Adds a row made by PnPTable.NewRow to its table; later new rows get ids past its id.</summary>
        public void AddRow(PnPRow row)
        {
            row.Table.DataTable.Rows.Add(row.DataRow);
            m_nextRowId = Math.Max(m_nextRowId, row.RowId + 1);
            RaiseRowCacheStatusChanged(row, PnPRowCacheStatus.Added);
        }

        public PnPRow GetRow(int rowId)
        {
            foreach (PnPTable t in Tables)
            {
                PnPRow r = t.Find(rowId);
                if (r != null)
                    return r;
            }
            return null;
        }

        /// <summary>The rows of a class and of all its subclasses.</summary>
        public IEnumerable<PnPRow> SelectRows(string tableName)
        {
            return Tables.Where(t => t.IsKindOf(tableName)).SelectMany(t => t.Rows);
        }

        public void DeleteRow(PnPRow row)
        {
            int id = row.RowId;
            RaiseRowCacheStatusChanged(row, PnPRowCacheStatus.Deleting);
            foreach (PnPRelationship rel in GetRelationships(null, id).ToList())
                DeleteRelationship(rel.RelationshipId);
            PnPRowCacheStatusChangedEventArgs deleted = new PnPRowCacheStatusChangedEventArgs(row, PnPRowCacheStatus.Deleted);
            row.DataRow.Delete();
            RowCacheStatusChanged?.Invoke(this, deleted);
        }

        public PnPRelationship Relate(string type, string role1, int rowId1, string role2, int rowId2)
        {
            PnPRelationshipType rt = GetRelationshipType(type);
            if (rt == null)
                throw new ArgumentException("no relationship type: " + type);
            if (GetRow(rowId1) == null || GetRow(rowId2) == null)
                throw new ArgumentException("no such row");
            bool swap = role1 != null && CompareIdentifiers(role1, rt.RoleTypes[1].Name) == 0 && CompareIdentifiers(role1, rt.RoleTypes[0].Name) != 0;
            DataRow r = m_relationships.NewRow();
            r["RelationshipId"] = NextRowId();
            r["RelationshipType"] = rt.Name;
            r["RowId1"] = swap ? rowId2 : rowId1;
            r["RowId2"] = swap ? rowId1 : rowId2;
            m_relationships.Rows.Add(r);
            OperationOccurred?.Invoke(this, new PnPOperationOccurredEventArgs(PnPOperation.Related, new PnPRowIdArray(new[] { rowId1, rowId2 })));
            return new PnPRelationship(rt, r);
        }

        public void DeleteRelationship(int relationshipId)
        {
            foreach (DataRow r in LiveRelationshipRows().Where(r => (int)r["RelationshipId"] == relationshipId).ToList())
            {
                PnPRowIdArray ids = new PnPRowIdArray(new[] { (int)r["RowId1"], (int)r["RowId2"] });
                r.Delete();
                OperationOccurred?.Invoke(this, new PnPOperationOccurredEventArgs(PnPOperation.Unrelated, ids));
            }
        }

        /// <summary>Relationships of a type (null: any) that hold the row in either role.</summary>
        public IEnumerable<PnPRelationship> GetRelationships(string type, int rowId)
        {
            foreach (DataRow r in LiveRelationshipRows())
            {
                if (type != null && CompareIdentifiers((string)r["RelationshipType"], type) != 0)
                    continue;
                if ((int)r["RowId1"] == rowId || (int)r["RowId2"] == rowId)
                    yield return new PnPRelationship(GetRelationshipType((string)r["RelationshipType"]), r);
            }
        }

        /// <summary>Row ids related to rowId, where rowId plays role1 and the others role2.</summary>
        public PnPRowIdArray GetRelatedRowIds(string type, string role1, int rowId, string role2)
        {
            PnPRowIdArray result = new PnPRowIdArray();
            foreach (PnPRelationship rel in GetRelationships(type, rowId))
            {
                string r0 = rel.RelationshipType.RoleTypes[0].Name, r1 = rel.RelationshipType.RoleTypes[1].Name;
                if (rel[0] == rowId && (role1 == null || CompareIdentifiers(role1, r0) == 0) && (role2 == null || CompareIdentifiers(role2, r1) == 0))
                    result.AddLast(rel[1]);
                else if (rel[1] == rowId && (role1 == null || CompareIdentifiers(role1, r1) == 0) && (role2 == null || CompareIdentifiers(role2, r0) == 0))
                    result.AddLast(rel[0]);
            }
            return result;
        }

        private IEnumerable<DataRow> LiveRelationshipRows()
        {
            return m_relationships.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList();
        }

        internal void RaiseRowCacheStatusChanged(PnPRow row, PnPRowCacheStatus status)
        {
            PnPRowCacheStatusChangedEventArgs e = new PnPRowCacheStatusChangedEventArgs(row, status);
            RowCacheStatusChanged?.Invoke(this, e);
            DataLinkRowCacheStatusChanged?.Invoke(this, e);
        }

        /// <summary>Ids of the rows added, changed or deleted since the last accept.</summary>
        public PnPRowIdArray GetChangedRowIds()
        {
            PnPRowIdArray ids = new PnPRowIdArray();
            foreach (PnPTable t in Tables)
                foreach (DataRow r in t.DataTable.Rows)
                    if (r.RowState != DataRowState.Unchanged)
                        ids.AddLast(new PnPRow(t, r).RowId);
            return ids;
        }

        public void AcceptChanges()
        {
            PnPRowIdArray ids = GetChangedRowIds();
            DataSet.AcceptChanges();
            OperationOccurred?.Invoke(this, new PnPOperationOccurredEventArgs(PnPOperation.AcceptChanges, ids));
        }

        public void RejectChanges()
        {
            PnPRowIdArray ids = GetChangedRowIds();
            DataSet.RejectChanges();
            OperationOccurred?.Invoke(this, new PnPOperationOccurredEventArgs(PnPOperation.RejectChanges, ids));
        }

        /// <summary>
        /// Reads a database file: &lt;PnPDatabase&gt; with &lt;Table Name Base&gt; (&lt;Column Name Type ReadOnly/&gt;,
        /// &lt;Attribute Name Value/&gt;), &lt;RelationshipType Name Role1 Role2/&gt;, &lt;Row Table PnPID column=value../&gt;
        /// and &lt;Relationship Type RelationshipId RowId1 RowId2/&gt;.
        /// </summary>
        public static PnPDatabase Open(string fileName)
        {
            PnPDatabase db = new PnPDatabase();
            db.FileName = Path.GetFullPath(fileName);
            XElement root = XDocument.Load(fileName).Root;
            foreach (XElement te in root.Elements("Table"))
            {
                PnPTable t = db.AddTable((string)te.Attribute("Name"), (string)te.Attribute("Base"));
                foreach (XElement ce in te.Elements("Column"))
                    t.AddColumn((string)ce.Attribute("Name"), ce.Attribute("Type") == null ? typeof(string) : Type.GetType((string)ce.Attribute("Type"), true), (bool?)ce.Attribute("ReadOnly") ?? false);
                foreach (XElement ae in te.Elements("Attribute"))
                    t.SetTableAttributeValue((string)ae.Attribute("Name"), (string)ae.Attribute("Value"));
            }
            foreach (XElement re in root.Elements("RelationshipType"))
            {
                PnPRelationshipType rt = db.AddRelationshipType((string)re.Attribute("Name"), (string)re.Attribute("Role1"), (string)re.Attribute("Role2"));
                foreach (XElement pe in re.Elements("Property"))
                    rt.Properties.Add(new PnPRelationshipProperty((string)pe.Attribute("Name")));
            }
            foreach (XElement pe in root.Elements("RelationshipType").Elements("Property"))
                if (!db.m_relationships.Columns.Contains((string)pe.Attribute("Name")))
                    db.m_relationships.Columns.Add((string)pe.Attribute("Name"), typeof(string));
            int maxId = 0;
            foreach (XElement re in root.Elements("Row"))
            {
                PnPTable t = db.Tables[(string)re.Attribute("Table")];
                DataRow r = t.DataTable.NewRow();
                foreach (XAttribute a in re.Attributes().Where(a => a.Name != "Table"))
                    r[a.Name.LocalName] = Convert.ChangeType(a.Value, t.DataTable.Columns[a.Name.LocalName].DataType);
                t.DataTable.Rows.Add(r);
                maxId = Math.Max(maxId, (int)r[PnPID]);
            }
            foreach (XElement re in root.Elements("Relationship"))
            {
                DataRow r = db.m_relationships.NewRow();
                foreach (XAttribute a in re.Attributes())
                    r[a.Name.LocalName == "Type" ? "RelationshipType" : a.Name.LocalName] = Convert.ChangeType(a.Value, db.m_relationships.Columns[a.Name.LocalName == "Type" ? "RelationshipType" : a.Name.LocalName].DataType);
                db.m_relationships.Rows.Add(r);
                maxId = Math.Max(maxId, (int)r["RelationshipId"]);
            }
            db.m_nextRowId = maxId + 1;
            db.DataSet.AcceptChanges();
            return db;
        }

        public void Save() { SaveAs(FileName); }

        /// <summary>Writes the database in the format Open reads; accepts the pending changes.</summary>
        public void SaveAs(string fileName)
        {
            XElement root = new XElement("PnPDatabase");
            foreach (PnPTable t in Tables)
                root.Add(new XElement("Table", new XAttribute("Name", t.Name), t.BaseTableName.Length > 0 ? new XAttribute("Base", t.BaseTableName) : null,
                    t.Columns.Select(c => new XElement("Column", new XAttribute("Name", c.Name),
                        c.DataType != typeof(string) ? new XAttribute("Type", c.DataType.FullName) : null,
                        c.IsReadOnly ? new XAttribute("ReadOnly", true) : null)),
                    t.Attributes.Select(a => new XElement("Attribute", new XAttribute("Name", a.Key), new XAttribute("Value", a.Value)))));
            foreach (PnPRelationshipType rt in m_relTypes)
                root.Add(new XElement("RelationshipType", new XAttribute("Name", rt.Name), new XAttribute("Role1", rt.RoleTypes[0].Name), new XAttribute("Role2", rt.RoleTypes[1].Name),
                    rt.Properties.Select(p => new XElement("Property", new XAttribute("Name", p.Name)))));
            foreach (PnPTable t in Tables)
                foreach (PnPRow r in t.Rows)
                    root.Add(new XElement("Row", new XAttribute("Table", t.Name),
                        t.DataTable.Columns.Cast<DataColumn>().Where(c => r.DataRow[c] != DBNull.Value).Select(c => new XAttribute(c.ColumnName, Convert.ToString(r.DataRow[c], System.Globalization.CultureInfo.InvariantCulture)))));
            foreach (DataRow r in LiveRelationshipRows())
                root.Add(new XElement("Relationship", m_relationships.Columns.Cast<DataColumn>().Where(c => r[c] != DBNull.Value)
                    .Select(c => new XAttribute(c.ColumnName == "RelationshipType" ? "Type" : c.ColumnName, Convert.ToString(r[c], System.Globalization.CultureInfo.InvariantCulture)))));
            new XDocument(root).Save(fileName);
            FileName = Path.GetFullPath(fileName);
            DataSet.AcceptChanges();
        }

        public void Dispose() { DataSet.Dispose(); }
    }
}
