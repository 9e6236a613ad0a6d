// Stand-in for the native data-links engine: object-to-row links, properties and relationships.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using St = _EPpDataLinksStatus;

internal static unsafe partial class DataLinksNative
{
    #region Link map

    private static PpObjectId LinkId(PnPRow link)
    {
        return new PpObjectId((int)link["DwgId"], (long)link["DwgHandle"], (int)link["DwgSubIndex"]);
    }

    /// <summary>The drawing's cached object-to-row map, built from the links table on first use.</summary>
    private static Dictionary<PpObjectId, int> LinkMap(DataLinksState s, int dwgId)
    {
        Dictionary<PpObjectId, int> map;
        if (s.EnableCaching && s.LinkMaps.TryGetValue(dwgId, out map))
            return map;
        map = new Dictionary<PpObjectId, int>();
        foreach (PnPRow link in s.Db.Tables[LinksTable].Rows)
            if ((int)link["DwgId"] == dwgId)
                map[LinkId(link)] = (int)link["RowId"];
        if (s.EnableCaching)
            s.LinkMaps[dwgId] = map;
        return map;
    }

    private static IEnumerable<PnPRow> LinksOfRow(DataLinksState s, int rowId)
    {
        return s.Db.Tables[LinksTable].Rows.Where(l => (int)l["RowId"] == rowId);
    }

    internal static St RefreshLinkMap(AcPpDataLinksManagerImp* imp, int dwgId)
    {
        DataLinksState s = S(imp);
        s.LinkMaps.Remove(dwgId);
        LinkMap(s, dwgId);
        return St.ePpDataLinksStatus_Success;
    }

    private static St CheckWritable(DataLinksState s, PpObjectId oid)
    {
        EnlistedDrawing e = s.Enlisted.FirstOrDefault(d => d.DwgId == oid.DwgId);
        if (e == null)
            return Fail(St.ePpDataLinksStatus_DrawingNotEnlisted, "drawing " + oid.DwgId + " is not enlisted");
        if (!e.ReadWrite)
            return Fail(St.ePpDataLinksStatus_ReadOnlyDrawing, "drawing " + oid.DwgId + " is enlisted read-only");
        return St.ePpDataLinksStatus_Success;
    }

    #endregion

    #region Links

    internal static St Link(AcPpDataLinksManagerImp* imp, PpObjectId oid, int rowId)
    {
        DataLinksState s = S(imp);
        St st = CheckWritable(s, oid);
        if (st != St.ePpDataLinksStatus_Success)
            return st;
        if (s.Db.GetRow(rowId) == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no row " + rowId);
        int linked;
        if (LinkMap(s, oid.DwgId).TryGetValue(oid, out linked))
            return linked == rowId ? St.ePpDataLinksStatus_Success : Fail(St.ePpDataLinksStatus_AlreadyLinked, oid + " is linked to row " + linked);
        PnPRow link = s.Db.Tables[LinksTable].NewRow();
        link["RowId"] = rowId;
        link["DwgId"] = oid.DwgId;
        link["DwgHandle"] = oid.dbHandle;
        link["DwgSubIndex"] = oid.SubIndex;
        s.Db.AddRow(link);
        s.LinkMaps.Remove(oid.DwgId);
        Raise(s, dlm => dlm.OnDataLinkOperationOccurred(new DataLinkEventArgs(DataLinkAction.LinkCreated, oid, rowId)));
        return St.ePpDataLinksStatus_Success;
    }

    internal static St CreateLink(AcPpDataLinksManagerImp* imp, PpObjectId oid, string cls, ref int rowId)
    {
        return CreateLinkSetProperties(imp, oid, cls, null, null, ref rowId);
    }

    /// <summary>Makes a new row of the class, with a new guid and the given values, and links the object to it; on a failure the row is deleted again.</summary>
    internal static St CreateLinkSetProperties(AcPpDataLinksManagerImp* imp, PpObjectId oid, string cls, StringCollection names, StringCollection vals, ref int rowId)
    {
        DataLinksState s = S(imp);
        St st = CheckWritable(s, oid);
        if (st != St.ePpDataLinksStatus_Success)
            return st;
        PnPTable table = s.Db.Tables[cls ?? ""];
        if (table == null)
            return Fail(St.ePpDataLinksStatus_InvalidArgument, "no class " + cls);
        PnPRow row = table.NewRow();
        if (table.AllColumns.Contains("PnPGuid"))
            row["PnPGuid"] = Guid.NewGuid().ToString("B").ToUpperInvariant();
        if (table.AllColumns.Contains("PnPClassName"))
            row["PnPClassName"] = table.Name;
        s.Db.AddRow(row);
        rowId = row.RowId;
        if (names != null)
            st = SetProperties(imp, rowId, names, vals);
        if (st == St.ePpDataLinksStatus_Success)
            st = Link(imp, oid, rowId);
        if (st != St.ePpDataLinksStatus_Success)
            row.Delete();
        return st;
    }

    internal static St Unlink(AcPpDataLinksManagerImp* imp, PpObjectId oid, bool deleteRow)
    {
        DataLinksState s = S(imp);
        PnPRow link = s.Db.Tables[LinksTable].Rows.FirstOrDefault(l => LinkId(l).Equals(oid));
        if (link == null)
            return Fail(St.ePpDataLinksStatus_NotFound, oid + " is not linked");
        int rowId = (int)link["RowId"];
        link.Delete();
        s.LinkMaps.Remove(oid.DwgId);
        Raise(s, dlm => dlm.OnDataLinkOperationOccurred(new DataLinkEventArgs(DataLinkAction.LinkRemoved, oid, rowId)));
        PnPRow row = s.Db.GetRow(rowId);
        if (deleteRow && row != null)
            row.Delete();
        return St.ePpDataLinksStatus_Success;
    }

    /// <summary>
    /// The row's objects in every drawing. The links of all the project's drawings are held in memory
    /// (the project database is loaded whole), enlisted or not, so inMemoryOnly leaves none out.
    /// </summary>
    internal static St FindAcPpObjectIds(AcPpDataLinksManagerImp* imp, int rowId, ref PpObjectIdArray ids, bool inMemoryOnly)
    {
        ids = new PpObjectIdArray();
        foreach (PnPRow link in LinksOfRow(S(imp), rowId))
            ids.AddLast(LinkId(link));
        return St.ePpDataLinksStatus_Success;
    }

    internal static St FindAcPpRowId(AcPpDataLinksManagerImp* imp, PpObjectId oid, ref int rowId)
    {
        if (!LinkMap(S(imp), oid.DwgId).TryGetValue(oid, out rowId))
        {
            rowId = -1;
            return Fail(St.ePpDataLinksStatus_NotFound, oid + " is not linked");
        }
        return St.ePpDataLinksStatus_Success;
    }

    /// <summary>The linked sub-objects of an object: same drawing and handle, sub-index above 0.</summary>
    internal static St SelectObjectSubIds(AcPpDataLinksManagerImp* imp, PpObjectId oid, ref PpObjectIdArray ids)
    {
        ids = new PpObjectIdArray();
        foreach (PpObjectId id in LinkMap(S(imp), oid.DwgId).Keys.OrderBy(k => k.SubIndex))
            if (id.dbHandle == oid.dbHandle && id.SubIndex > 0)
                ids.AddLast(id);
        return St.ePpDataLinksStatus_Success;
    }

    /// <summary>Row ids of the class (subclasses included) linked to objects of the drawing.</summary>
    internal static PnPRowIdArray SelectAcPpRowIds(AcPpDataLinksManagerImp* imp, int dwgId, string cls)
    {
        DataLinksState s = S(imp);
        PnPRowIdArray result = new PnPRowIdArray();
        HashSet<int> seen = new HashSet<int>();
        foreach (KeyValuePair<PpObjectId, int> kv in LinkMap(s, dwgId).OrderBy(k => k.Key))
        {
            PnPRow row = s.Db.GetRow(kv.Value);
            if (row != null && row.Table.IsKindOf(cls) && seen.Add(kv.Value))
                result.AddLast(kv.Value);
        }
        return result;
    }

    /// <summary>Class name to whether it is a class of a linked row itself (false: only a base class of one).</summary>
    internal static Dictionary<string, bool> GetClassesWithContent(AcPpDataLinksManagerImp* imp, PnPRowIdArray dwgIds, bool concreteOnly)
    {
        DataLinksState s = S(imp);
        Dictionary<string, bool> result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        foreach (PnPRow link in s.Db.Tables[LinksTable].Rows)
        {
            if (dwgIds != null && !dwgIds.Contains((int)link["DwgId"]))
                continue;
            PnPRow row = s.Db.GetRow((int)link["RowId"]);
            if (row == null)
                continue;
            result[row.Table.Name] = true;
            if (!concreteOnly)
                for (PnPTable t = row.Table.BaseTable; t != null; t = t.BaseTable)
                    if (!result.ContainsKey(t.Name))
                        result[t.Name] = false;
        }
        return result;
    }

    /// <summary>Whether the row is linked in any drawing; as in FindAcPpObjectIds, every link is in memory.</summary>
    internal static bool HasLinks(AcPpDataLinksManagerImp* imp, int rowId, bool inMemoryOnly) { return LinksOfRow(S(imp), rowId).Any(); }

    internal static bool HasLinks(AcPpDataLinksManagerImp* imp, int rowId) { return HasLinks(imp, rowId, false); }

    internal static bool HasLinks(AcPpDataLinksManagerImp* imp, PpObjectId oid) { return LinkMap(S(imp), oid.DwgId).ContainsKey(oid); }

    internal static bool HasLinksInDwg(AcPpDataLinksManagerImp* imp, int rowId, int dwgId)
    {
        return LinksOfRow(S(imp), rowId).Any(l => (int)l["DwgId"] == dwgId);
    }

    internal static St EnsureRowsLoaded(AcPpDataLinksManagerImp* imp, PnPRowIdArray rowIds)
    {
        DataLinksState s = S(imp);
        foreach (int id in rowIds ?? new PnPRowIdArray())
            if (s.Db.GetRow(id) == null)
                return Fail(St.ePpDataLinksStatus_NotFound, "no row " + id);
        return St.ePpDataLinksStatus_Success;
    }

    /// <summary>Joins the query with the link and drawing tables, so each row carries its drawings.</summary>
    internal static PnPQuerySpecification JoinWithDrawingInfo(PnPQuerySpecification qspec)
    {
        foreach (string t in new[] { LinksTable, DrawingsTable })
            if (!qspec.JoinedTables.Contains(t))
                qspec.JoinedTables.Add(t);
        return qspec;
    }

    #endregion

    #region Properties

    private static int RowIdOf(DataLinksState s, PpObjectId oid)
    {
        int rowId;
        return LinkMap(s, oid.DwgId).TryGetValue(oid, out rowId) ? rowId : -1;
    }

    internal static St SetProperties(AcPpDataLinksManagerImp* imp, PpObjectId oid, StringCollection names, StringCollection vals)
    {
        int rowId = RowIdOf(S(imp), oid);
        return rowId < 0 ? Fail(St.ePpDataLinksStatus_NotFound, oid + " is not linked") : SetProperties(imp, rowId, names, vals);
    }

    internal static St SetProperties(AcPpDataLinksManagerImp* imp, int rowId, StringCollection names, StringCollection vals)
    {
        DataLinksState s = S(imp);
        PnPRow row = s.Db.GetRow(rowId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no row " + rowId);
        if (names == null || vals == null || names.Count != vals.Count)
            return Fail(St.ePpDataLinksStatus_InvalidArgument, "names and values differ in number");
        for (int i = 0; i < names.Count; i++)
        {
            PnPColumn col = row.Table.AllColumns[names[i]];
            if (col == null)
                return Fail(St.ePpDataLinksStatus_InvalidArgument, "no property " + names[i] + " in " + row.Table.Name);
            string value = vals[i];
            St st = AssignTag(s, row, col.Name, ref value);
            if (st != St.ePpDataLinksStatus_Success)
                return st;
            try
            {
                row[col.Name] = string.IsNullOrEmpty(value) ? DBNull.Value : Convert.ChangeType(value, col.DataType, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return Fail(St.ePpDataLinksStatus_InvalidArgument, "value " + value + " of " + names[i] + " is not a " + col.DataType.Name);
            }
        }
        return St.ePpDataLinksStatus_Success;
    }

    private static string ValueOf(PnPRow row, string name, bool currentVersion)
    {
        return Convert.ToString(currentVersion ? row[name] : row.GetOriginalValue(name), System.Globalization.CultureInfo.InvariantCulture);
    }

    internal static St GetProperties(AcPpDataLinksManagerImp* imp, PpObjectId oid, StringCollection names, ref StringCollection vals, bool currentVersion)
    {
        int rowId = RowIdOf(S(imp), oid);
        return rowId < 0 ? Fail(St.ePpDataLinksStatus_NotFound, oid + " is not linked") : GetProperties(imp, rowId, names, ref vals, currentVersion);
    }

    /// <summary>One value per name asked, in the same order; an empty string for a null value.</summary>
    internal static St GetProperties(AcPpDataLinksManagerImp* imp, int rowId, StringCollection names, ref StringCollection vals, bool currentVersion)
    {
        PnPRow row = S(imp).Db.GetRow(rowId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no row " + rowId);
        vals = new StringCollection();
        foreach (string name in names)
        {
            if (!row.Table.AllColumns.Contains(name))
                return Fail(St.ePpDataLinksStatus_InvalidArgument, "no property " + name + " in " + row.Table.Name);
            vals.Add(ValueOf(row, name, currentVersion));
        }
        return St.ePpDataLinksStatus_Success;
    }

    internal static St GetAllProperties(AcPpDataLinksManagerImp* imp, int rowId, ref StringCollection names, ref StringCollection vals, bool currentVersion)
    {
        names = new StringCollection();
        vals = new StringCollection();
        PnPRow row = S(imp).Db.GetRow(rowId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no row " + rowId);
        foreach (PnPColumn c in row.Table.AllColumns)
        {
            names.Add(c.Name);
            vals.Add(ValueOf(row, c.Name, currentVersion));
        }
        return St.ePpDataLinksStatus_Success;
    }

    internal static St GetAllProperties(AcPpDataLinksManagerImp* imp, PpObjectId oid, ref StringCollection names, ref StringCollection vals, bool currentVersion)
    {
        names = new StringCollection();
        vals = new StringCollection();
        int rowId = RowIdOf(S(imp), oid);
        return rowId < 0 ? Fail(St.ePpDataLinksStatus_NotFound, oid + " is not linked") : GetAllProperties(imp, rowId, ref names, ref vals, currentVersion);
    }

    internal static bool HasProperty(AcPpDataLinksManagerImp* imp, int rowId, string name)
    {
        PnPRow row = S(imp).Db.GetRow(rowId);
        return row != null && row.Table.AllColumns.Contains(name);
    }

    internal static bool HasProperty(AcPpDataLinksManagerImp* imp, PpObjectId oid, string name)
    {
        return HasProperty(imp, RowIdOf(S(imp), oid), name);
    }

    internal static St GetObjectClassname(AcPpDataLinksManagerImp* imp, int rowId, ref string name)
    {
        PnPRow row = S(imp).Db.GetRow(rowId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no row " + rowId);
        name = row.Table.Name;
        return St.ePpDataLinksStatus_Success;
    }

    internal static St GetObjectClassname(AcPpDataLinksManagerImp* imp, PpObjectId oid, ref string name)
    {
        int rowId = RowIdOf(S(imp), oid);
        return rowId < 0 ? Fail(St.ePpDataLinksStatus_NotFound, oid + " is not linked") : GetObjectClassname(imp, rowId, ref name);
    }

    #endregion

    #region Relationships

    internal static St Relate(AcPpDataLinksManagerImp* imp, int rowId1, int rowId2)
    {
        return Relate(imp, GenericRelationship, "Object1", rowId1, "Object2", rowId2);
    }

    internal static St Relate(AcPpDataLinksManagerImp* imp, PpObjectId oid1, PpObjectId oid2)
    {
        return Relate(imp, GenericRelationship, "Object1", oid1, "Object2", oid2);
    }

    internal static St Relate(AcPpDataLinksManagerImp* imp, string type, string role1, int rowId1, string role2, int rowId2)
    {
        DataLinksState s = S(imp);
        PnPRelationshipType rt = s.Db.GetRelationshipType(type ?? "");
        if (rt == null)
            return Fail(St.ePpDataLinksStatus_InvalidArgument, "no relationship type " + type);
        if (!rt.RoleTypes.Any(r => PnPDatabase.CompareIdentifiers(r.Name, role1) == 0) || !rt.RoleTypes.Any(r => PnPDatabase.CompareIdentifiers(r.Name, role2) == 0))
            return Fail(St.ePpDataLinksStatus_InvalidArgument, "no such roles in " + type);
        if (s.Db.GetRow(rowId1) == null || s.Db.GetRow(rowId2) == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no row " + (s.Db.GetRow(rowId1) == null ? rowId1 : rowId2));
        PnPRelationship rel = s.Db.Relate(type, role1, rowId1, role2, rowId2);
        Raise(s, dlm => dlm.OnDataLinkOperationOccurred(new DataLinkEventArgs(DataLinkAction.RelationshipCreated, new PpCommonRelationship(rel))));
        return St.ePpDataLinksStatus_Success;
    }

    internal static St Relate(AcPpDataLinksManagerImp* imp, string type, string role1, PpObjectId oid1, string role2, PpObjectId oid2)
    {
        DataLinksState s = S(imp);
        int r1 = RowIdOf(s, oid1), r2 = RowIdOf(s, oid2);
        if (r1 < 0 || r2 < 0)
            return Fail(St.ePpDataLinksStatus_NotFound, (r1 < 0 ? oid1 : oid2) + " is not linked");
        return Relate(imp, type, role1, r1, role2, r2);
    }

    internal static St Unrelate(AcPpDataLinksManagerImp* imp, int rowId1, int rowId2)
    {
        return Unrelate(imp, null, null, rowId1, null, rowId2);
    }

    internal static St Unrelate(AcPpDataLinksManagerImp* imp, PpObjectId oid1, PpObjectId oid2)
    {
        return Unrelate(imp, null, null, oid1, null, oid2);
    }

    /// <summary>Removes the relationships of the type (null: any) in which rowId1 plays role1 and rowId2 role2.</summary>
    internal static St Unrelate(AcPpDataLinksManagerImp* imp, string type, string role1, int rowId1, string role2, int rowId2)
    {
        DataLinksState s = S(imp);
        List<PnPRelationship> rels = s.Db.GetRelationships(type, rowId1).Where(r =>
            (r[0] == rowId1 && r[1] == rowId2 && RoleFits(r, 0, role1) && RoleFits(r, 1, role2)) ||
            (r[1] == rowId1 && r[0] == rowId2 && RoleFits(r, 1, role1) && RoleFits(r, 0, role2))).ToList();
        if (rels.Count == 0)
            return Fail(St.ePpDataLinksStatus_NotFound, "rows " + rowId1 + " and " + rowId2 + " are not related");
        foreach (PnPRelationship rel in rels)
        {
            PpCommonRelationship detached = new PpCommonRelationship(rel.RelationshipId, rel.RelationshipType.Name, rel.RelationshipType.RoleTypes[0].Name, rel[0], rel.RelationshipType.RoleTypes[1].Name, rel[1]);
            s.Db.DeleteRelationship(rel.RelationshipId);
            Raise(s, dlm => dlm.OnDataLinkOperationOccurred(new DataLinkEventArgs(DataLinkAction.RelationshipRemoved, detached)));
        }
        return St.ePpDataLinksStatus_Success;
    }

    private static bool RoleFits(PnPRelationship rel, int index, string role)
    {
        return role == null || PnPDatabase.CompareIdentifiers(rel.RelationshipType.RoleTypes[index].Name, role) == 0;
    }

    internal static St Unrelate(AcPpDataLinksManagerImp* imp, string type, string role1, PpObjectId oid1, string role2, PpObjectId oid2)
    {
        DataLinksState s = S(imp);
        int r1 = RowIdOf(s, oid1), r2 = RowIdOf(s, oid2);
        if (r1 < 0 || r2 < 0)
            return Fail(St.ePpDataLinksStatus_NotFound, (r1 < 0 ? oid1 : oid2) + " is not linked");
        return Unrelate(imp, type, role1, r1, role2, r2);
    }

    internal static St GetRelatedRowIds(AcPpDataLinksManagerImp* imp, int rowId, ref PnPRowIdArray ids)
    {
        ids = S(imp).Db.GetRelatedRowIds(null, null, rowId, null);
        return St.ePpDataLinksStatus_Success;
    }

    internal static St GetRelatedRowIds(AcPpDataLinksManagerImp* imp, string type, string role1, int rowId, string role2, ref PnPRowIdArray ids)
    {
        ids = S(imp).Db.GetRelatedRowIds(type, role1, rowId, role2);
        return St.ePpDataLinksStatus_Success;
    }

    private static PpObjectIdArray ObjectsOf(DataLinksState s, PnPRowIdArray rowIds)
    {
        PpObjectIdArray result = new PpObjectIdArray();
        foreach (int id in rowIds)
            foreach (PnPRow link in LinksOfRow(s, id))
                result.AddLast(LinkId(link));
        return result;
    }

    internal static St GetRelatedAcPpObjectIds(AcPpDataLinksManagerImp* imp, PpObjectId oid, ref PpObjectIdArray ids)
    {
        return GetRelatedAcPpObjectIds(imp, null, null, oid, null, ref ids);
    }

    internal static St GetRelatedAcPpObjectIds(AcPpDataLinksManagerImp* imp, string type, string role1, PpObjectId oid, string role2, ref PpObjectIdArray ids)
    {
        DataLinksState s = S(imp);
        ids = new PpObjectIdArray();
        int rowId = RowIdOf(s, oid);
        if (rowId < 0)
            return Fail(St.ePpDataLinksStatus_NotFound, oid + " is not linked");
        ids = ObjectsOf(s, s.Db.GetRelatedRowIds(type, role1, rowId, role2));
        return St.ePpDataLinksStatus_Success;
    }

    #endregion
}
