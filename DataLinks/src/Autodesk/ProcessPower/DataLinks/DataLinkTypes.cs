/*
 * Holds the value types passed around by data links and drawing-blob merges. PpCommonRelationship
 * either wraps a live PnPRelationship and reads every property through it, or stores a detached
 * copy of type, roles, row ids and property values; Detach turns the first form into the second.
 * MergeTarget and DrawingBlobMergeEventArgs let event handlers map source blob rows to project
 * rows and override property values. DrawingBlobMergeConflictResolver consults that map before its
 * own map during synchronization. The MapEntry classes pair an entry id and a class id with either
 * a database row id and subindex or a PpObjectId.
 */
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.DataLinks;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.ProcessPower.DataLinks
{
    /// <summary>
    /// A struct, so the indexer setter, Detach and even indexer reads change fields of the copy
    /// they run on; calling them on a temporary copy leaves the original untouched.
    /// </summary>
    public struct PpCommonRelationship
    {
        private PnPRelationship m_rel;
        private int m_relId;
        private string m_rtype;
        private string m_role1;
        private int m_rowid1;
        private string m_role2;
        private int m_rowid2;
        /// <summary>
        /// Property name to value, compared case-insensitively; null until first filled by
        /// InitPropertyValues or the indexer setter.
        /// </summary>
        private Dictionary<string, Object> m_properties;
        /// <summary>
        /// Detached form, with row ids and relationship id left at -1.
        /// </summary>
        public PpCommonRelationship(string rt, string r1, string r2)
        {
            m_rel = null;
            m_relId = -1;
            m_rtype = rt;
            m_role1 = r1;
            m_rowid1 = -1;
            m_role2 = r2;
            m_rowid2 = -1;
            m_properties = null;
        }
        public PpCommonRelationship(string rt, string r1, int rowid1, string r2, int rowid2)
        {
            m_rel = null;
            m_relId = -1;
            m_rtype = rt;
            m_role1 = r1;
            m_rowid1 = rowid1;
            m_role2 = r2;
            m_rowid2 = rowid2;
            m_properties = null;
        }

        public PpCommonRelationship(int relId, string rt, string r1, int rowid1, string r2, int rowid2)
        {
            m_rel = null;
            m_relId = relId;
            m_rtype = rt;
            m_role1 = r1;
            m_rowid1 = rowid1;
            m_role2 = r2;
            m_rowid2 = rowid2;
            m_properties = null;
        }

        /// <summary>
        /// Attached form: the stored fields are placeholders, and every getter reads through rel
        /// instead.
        /// </summary>
        internal PpCommonRelationship(PnPRelationship rel)
        {
            m_rel = rel;
            m_relId = -1;
            m_rtype = string.Empty;
            m_role1 = string.Empty;
            m_rowid1 = -1;
            m_role2 = string.Empty;
            m_rowid2 = -1;
            m_properties = null;
        }

        public string Type
        {
            get
            {
                if (m_rel == null)
                {
                    return m_rtype;
                }
                return m_rel.RelationshipType.Name;
            }
        }

        public int RelationshipId
        {
            get
            {
                if (m_rel == null)
                {
                    return m_relId;
                }
                return m_rel.RelationshipId;
            }
        }

        public string Role1
        {
            get
            {
                if (m_rel == null)
                {
                    return m_role1;
                }
                // Role order follows the relationship type, so index 0 is role 1 and its row id is
                // rel[0].
                return m_rel.RelationshipType.RoleTypes[0].Name;
            }
        }
        public int RowId1
        {
            get
            {
                if (m_rel == null)
                {
                    return m_rowid1;
                }
                return m_rel[0];
            }
        }
        public string Role2
        {
            get
            {
                if (m_rel == null)
                {
                    return m_role2;
                }
                return m_rel.RelationshipType.RoleTypes[1].Name;
            }
        }
        public int RowId2
        {
            get
            {
                if (m_rel == null)
                {
                    return m_rowid2;
                }
                return m_rel[1];
            }
        }
        /// <summary>
        /// Returns the row id that fills the named role. The name is matched with
        /// CompareIdentifiers against Role1 first, then Role2, and the result is -1 if neither
        /// matches. Example: with roles "Pipe" and "Valve" and row ids 12 and 40, "Valve" gives 40;
        /// if both roles share one name, role 1's row id wins.
        /// </summary>
        public int GetRole(string rname)
        {
            if (PnPDatabase.CompareIdentifiers(rname, Role1) == 0)
            {
                if (m_rel == null)
                {
                    return m_rowid1;
                }
                else
                {
                    return m_rel[0];
                }
            }
            if (PnPDatabase.CompareIdentifiers(rname, this.Role2) == 0)
            {
                if (m_rel == null)
                {
                    return m_rowid2;
                }
                else
                {
                    return m_rel[1];
                }
            }
            return -1;
        }
        /// <summary>
        /// Always returns two entries, role 1 then role 2, taken from the type when attached and
        /// from the stored names when detached.
        /// </summary>
        public StringCollection GetRoleNames()
        {
            StringCollection results = new StringCollection();
            string r2;
            string r1;
            if (m_rel == null)
            {
                r1 = m_role1;
            }
            else
            {
                r1 = m_rel.RelationshipType.RoleTypes[0].Name;
            }
            results.Add(r1);
            if (m_rel == null)
            {
                r2 = m_role2;
            }
            else
            {
                r2 = m_rel.RelationshipType.RoleTypes[1].Name;
            }
            results.Add(r2);
            return results;
        }
        public StringCollection GetPropertyNames()
        {
            PnPRelationshipProperty prop;
            StringCollection results = new StringCollection();
            // Names are listed only once m_properties exists; then they come from the relationship
            // type while attached, or from the stored keys when detached.
            if (m_properties != null)
            {
                if (m_rel == null)
                {
                    Dictionary<string, Object>.Enumerator pi = m_properties.GetEnumerator();
                    if (pi.MoveNext())
                    {
                        do
                        {
                            KeyValuePair<string, Object> key = pi.Current;
                            results.Add(key.Key);
                        }
                        while (pi.MoveNext());
                    }
                }
                else
                {
                    IEnumerator<PnPRelationshipProperty> pi2 = m_rel.RelationshipType.Properties.GetEnumerator();
                    try
                    {
                        while (pi2.MoveNext())
                        {
                            prop = pi2.Current;
                            results.Add(prop.Name);
                        }
                    }
                    finally
                    {
                        if (pi2 != null)
                        {
                            pi2.Dispose();
                        }
                    }
                }
            }
            return results;
        }
        /// <summary>
        /// A read first refreshes m_properties from the live relationship, so while attached it
        /// returns the relationship's current value; a missing name gives null.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object val = null;
                InitPropertyValues();
                if (m_properties != null)
                {
                    m_properties.TryGetValue(name, out val);
                }
                return val;
            }
            set
            {
                // A new dictionary is seeded from the relationship before the assignment, so the
                // other properties are present and the new value replaces only its own entry.
                if (m_properties == null)
                {
                    m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    InitPropertyValues();
                }
                m_properties[name] = value;
            }
        }
        /// <summary>
        /// Copies the live type, roles, row ids and property values into the fields, then drops the
        /// relationship, so later getters return the copy and no longer reach the relationship
        /// object; does nothing when already detached.
        /// </summary>
        public void Detach()
        {
            if (m_rel != null)
            {
                m_relId = m_rel.RelationshipId;
                if (m_rel == null)
                {
                    m_rtype = m_rtype;
                }
                else
                {
                    m_rtype = m_rel.RelationshipType.Name;
                }
                m_role1 = Role1;
                if (m_rel == null)
                {
                    m_rowid1 = m_rowid1;
                }
                else
                {
                    m_rowid1 = m_rel[0];
                }
                m_role2 = this.Role2;
                if (m_rel == null)
                {
                    m_rowid2 = m_rowid2;
                }
                else
                {
                    m_rowid2 = m_rel[1];
                }
                InitPropertyValues();
                m_rel = null;
            }
        }
        /// <summary>
        /// Does nothing when detached. When attached, it copies each property of the relationship
        /// type into m_properties, creating the case-insensitive dictionary the first time it is
        /// needed and overwriting existing entries.
        /// </summary>
        private void InitPropertyValues()
        {
            IEnumerator<PnPRelationshipProperty> enumProps;
            PnPRelationshipProperty aprop;
            if (m_rel != null)
            {
                enumProps = m_rel.RelationshipType.Properties.GetEnumerator();
                try
                {
                    while (enumProps.MoveNext())
                    {
                        aprop = enumProps.Current;
                        if (m_properties == null)
                        {
                            m_properties = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
                        }
                        m_properties[aprop.Name] = m_rel.PropertyValues[aprop.Name];
                    }
                }
                finally
                {
                    if (enumProps != null)
                    {
                        enumProps.Dispose();
                    }
                }
            }
        }

    }


    /// <summary>
    /// One destination row id with per-property override values; names compare case-insensitively,
    /// and a repeated AddValueOverride for the same name keeps the last value.
    /// </summary>
    public class MergeTarget
    {
        private int m_rowid;
        Dictionary<string, Object> m_valoverride;
        public MergeTarget(int rowid)
        {
            m_rowid = rowid;
            m_valoverride = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        }
        public void AddValueOverride(string name, Object val)
        {
            m_valoverride[name] = val;
        }
        /// <summary>
        /// Builds a new collection of the override names on each call, so changes to it do not
        /// affect the overrides.
        /// </summary>
        public StringCollection OverridenProperties
        {
            get
            {
                StringCollection results = new StringCollection();
                string name;
                Dictionary<string, Object>.KeyCollection.Enumerator koEnum = m_valoverride.Keys.GetEnumerator();
                if (koEnum.MoveNext())
                {
                    do
                    {
                        name = koEnum.Current;
                        results.Add(name);
                    }
                    while (koEnum.MoveNext());
                }
                return results;
            }
        }
        /// <summary>
        /// On a miss, returns false and sets val to null.
        /// </summary>
        public bool TryGetOverrideValue(string name, ref Object val)
        {
            return m_valoverride.TryGetValue(name, out val);
        }

        public int RowId
        {
            get 
            {
                return m_rowid;
            }
        }
    }

    /// <summary>
    /// Passed to merge handlers for one drawing: handlers add source-row-to-MergeTarget entries,
    /// may set Cancel, and can read BlobDatabase.
    /// </summary>
    public class DrawingBlobMergeEventArgs
    {
        PnPDatabase m_db;
        Dictionary<int, MergeTarget> m_map;
        bool m_cancel;
        int m_dwgId;
        internal DrawingBlobMergeEventArgs(PnPDatabase db, int dwgId)
        {
            m_db = db;
            m_map = new Dictionary<int, MergeTarget>();
            m_cancel = false;
            m_dwgId = dwgId;
        }
        public PnPDatabase BlobDatabase
        {
            get 
            {
                return m_db;
            }
        }
        public int DwgId
        {
            get
            {
                return m_dwgId;
            }
        }
        /// <summary>
        /// A later entry for the same source row id replaces the earlier one.
        /// </summary>
        public void AddMapEntry(int srcrid, MergeTarget target)
        {
            m_map[srcrid] = target;
        }
        public bool TryGetMapEntry(int srcrid, ref MergeTarget target)
        {
            return m_map.TryGetValue(srcrid, out target);
        }
        /// <summary>
        /// Returns a new array of the mapped source row ids, in dictionary enumeration order.
        /// </summary>
        public PnPRowIdArray MappedRowIds
        {
            get
            {
                int rowid;
                PnPRowIdArray results = new PnPRowIdArray();
                Dictionary<int, MergeTarget>.KeyCollection.Enumerator kvEnum = m_map.Keys.GetEnumerator();
                if (kvEnum.MoveNext())
                {
                    do
                    {
                        rowid = kvEnum.Current;
                        results.AddLast(rowid);
                    }
                    while (kvEnum.MoveNext());
                }
                return results;
            }
        }

        public bool Cancel
        {
            get 
            {
                return m_cancel;
            }
            set 
            {
                m_cancel = value;
            }
        }
    }

    partial class XlateProvider : IPnPSyncXlateProvider
    {
        public XlateProvider()
            : base()
        {
        }
    }

    public partial class DrawingBlobMergeConflictResolver : PnPSyncFilteredConflictResolver
    {
        /// <summary>
        /// Supplied through BlobMergeOverrides and checked before m_rowidmap; Start and End reset
        /// it to null.
        /// </summary>
        private DrawingBlobMergeEventArgs m_overrides;
        private Dictionary<int, int> m_rowidmap;
        /// <summary>
        /// Configured for blob-to-project sync, where the blob side wins any conflict that the base
        /// resolver settles.
        /// </summary>
        public DrawingBlobMergeConflictResolver()
            : base(PnPSyncDirection.BlobToPrj, PnPSyncConflictResolution.BlobAlwaysWins)
        {
            m_overrides = null;
            m_rowidmap = new Dictionary<int, int>();
        }
        public DrawingBlobMergeEventArgs BlobMergeOverrides
        {
            get
            {
                return m_overrides;
            }
            set
            {
                m_overrides = value;
            }
        }

        public override void Resolve(PnPSyncConflict conflict)
        {
            // Project-row conflicts first get a chance through the row mapping; any conflict still
            // unresolved afterwards, and every other kind of conflict, falls through to the base
            // rule, under which the blob wins.
            if (PnPSyncObjectType.PrjPnPRow == conflict.ConflictObjectType)
            {
               HandledMappedRow(conflict); 
            }
            if (!conflict.Resolved)
            {
               base.Resolve(conflict); 
            }
        }

        public override void OnError(PnPSyncConflict conflict, Exception ex)
        {
            base.OnError(conflict, ex);
        }
        public void AddRowMapping(int blobid, int prjid)
        {
            m_rowidmap[blobid] = prjid;
        }
        public void RemoveMappingForRow(int blobid)
        {
            m_rowidmap.Remove(blobid);
        }
        /// <summary>
        /// Override entries take precedence over mappings added with AddRowMapping. Example: if the
        /// overrides map blob row 5 to MergeTarget(40) and AddRowMapping(5, 12) was called, 40
        /// comes back; without the override entry the result is 12; with neither, prjid becomes 0
        /// and false is returned.
        /// </summary>
        public bool TryGetRowMapping(int blobid, ref int prjid)
        {
            bool found;
            DrawingBlobMergeEventArgs overrides = m_overrides;
            MergeTarget target;
            if (overrides != null)
            {
                target = null;
                found = overrides.TryGetMapEntry(blobid, ref target);
                if (found)
                {
                    prjid = target.RowId;
                    return found;
                }
            }
            found = m_rowidmap.TryGetValue(blobid, out prjid);
            return found;
        }
        public bool IsRowMapped(int blobid)
        {
            int mid = default(int);
            return TryGetRowMapping(blobid, ref mid);
        }
        /// <summary>
        /// Start and End both clear the overrides and the row map, so mappings from one merge do
        /// not carry into the next.
        /// </summary>
        public virtual void Start()
        {
            m_overrides = null;
            m_rowidmap.Clear();
        }
        public virtual void End()
        {
            m_overrides = null;
            m_rowidmap.Clear();
        }
    }
}

/// <summary>
/// Pairs an entry id with a 16-bit class id; the subclasses add what the entry refers to.
/// </summary>
class MapEntry
{
    private int m_meId;
    private UInt16 m_clsid;
    public MapEntry(int meId, UInt16 clsid)
    {
        m_meId = meId;
        m_clsid = clsid;
    }
    public int MeId
    {
        get 
        {
            return m_meId;
        }
    }
    public UInt16 ClassId
    {
        get 
        {
            return m_clsid;
        }
    }
}
/// <summary>
/// An entry that refers to a database row id plus a subindex; the constructor takes rid before
/// subindex.
/// </summary>
class DbIdMapEntry : MapEntry
{
    private int m_subindex;
    private int m_dbid;
    public DbIdMapEntry(int meId, int rid, int subindex, UInt16 clsid)
        : base(meId, clsid)
    {
        m_dbid = rid;
        m_subindex = subindex;
    }
    
    public int DbId
    {
        get 
        {
            return m_dbid;
        }
    }
    public int Subindex
    {
        get 
        {
            return m_subindex;
        }
    }
}

/// <summary>
/// An entry that refers to a PpObjectId instead of a row id.
/// </summary>
class PpObjectIdMapEntry : MapEntry
{
    private PpObjectId m_oid;
    public PpObjectIdMapEntry(int meId, PpObjectId oid, UInt16 clsid)
        : base(meId, clsid)
    {
        m_oid = oid;
    }

    public PpObjectId ObjectId
    {
        get
        {
            return m_oid;
        }
    }
}
