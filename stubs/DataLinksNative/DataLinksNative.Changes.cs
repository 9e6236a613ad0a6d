// Stand-in for the native data-links engine: folders and items, change accept/reject, the drawing's
// data blob and its merge, tag registries, and notifications from the project database.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using St = _EPpDataLinksStatus;

/// <summary>
/// The data blob a drawing carries: the save stamp and a copy of the rows linked in it, written when
/// the drawing's changes are accepted.
/// </summary>
internal class PnPDataLinksBlob : DBObject
{
    internal Guid SaveStamp;
    internal List<XElement> Rows = new List<XElement>();

    internal static PnPDataLinksBlob Find(Database db)
    {
        return db?.Objects.OfType<PnPDataLinksBlob>().FirstOrDefault();
    }

    protected override void ReadXml(XElement e)
    {
        SaveStamp = new Guid((string)e.Attribute("SaveStamp"));
        Rows = e.Elements("Row").ToList();
    }

    protected override void WriteXml(XElement e)
    {
        e.SetAttributeValue("SaveStamp", SaveStamp.ToString("B"));
        e.Add(Rows);
    }
}

internal static unsafe partial class DataLinksNative
{
    internal const string TagRegistryTable = "PnPTagRegistry";

    #region Folders and items

    private static PnPRow FindItem(DataLinksState s, string guid)
    {
        return s.Db.Tables[ItemsTable].Rows.FirstOrDefault(r => string.Equals(r["PnPGuid"] as string, guid, StringComparison.OrdinalIgnoreCase));
    }

    private static int NewItem(DataLinksState s, string type, string name, string parentGuid)
    {
        PnPRow row = s.Db.Tables[ItemsTable].NewRow();
        row["PnPGuid"] = Guid.NewGuid().ToString("B").ToUpperInvariant();
        row["Name"] = name;
        row["ItemType"] = type;
        row["ParentGuid"] = parentGuid ?? "";
        s.Db.AddRow(row);
        return row.RowId;
    }

    internal static int CreateFolder(AcPpDataLinksManagerImp* imp, string parentGuid, string name)
    {
        DataLinksState s = S(imp);
        if (!string.IsNullOrEmpty(parentGuid) && FindItem(s, parentGuid) == null)
            return -1;
        return NewItem(s, FolderType, name, parentGuid);
    }

    internal static int CreateItem(AcPpDataLinksManagerImp* imp, string type, string name)
    {
        return NewItem(S(imp), type, name, null);
    }

    internal static St RemoveItem(AcPpDataLinksManagerImp* imp, string guid)
    {
        PnPRow row = FindItem(S(imp), guid);
        return row == null ? Fail(St.ePpDataLinksStatus_NotFound, "no item " + guid) : RemoveItem(imp, row.RowId);
    }

    /// <summary>Removes the item, and a folder's children with it.</summary>
    internal static St RemoveItem(AcPpDataLinksManagerImp* imp, int itemId)
    {
        DataLinksState s = S(imp);
        PnPRow row = s.Db.Tables[ItemsTable].Find(itemId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no item " + itemId);
        foreach (int child in GetChildrenItemIds(imp, (string)row["PnPGuid"]))
            RemoveItem(imp, child);
        row.Delete();
        return St.ePpDataLinksStatus_Success;
    }

    internal static int GetFolderId(AcPpDataLinksManagerImp* imp, string guid)
    {
        PnPRow row = FindItem(S(imp), guid);
        return row != null && (string)row["ItemType"] == FolderType ? row.RowId : -1;
    }

    internal static int GetItemId(AcPpDataLinksManagerImp* imp, string guid)
    {
        PnPRow row = FindItem(S(imp), guid);
        return row == null ? -1 : row.RowId;
    }

    internal static PnPRowIdArray GetChildrenItemIds(AcPpDataLinksManagerImp* imp, string parentGuid)
    {
        return new PnPRowIdArray(S(imp).Db.Tables[ItemsTable].Rows.Where(r => string.Equals(r["ParentGuid"] as string, parentGuid ?? "", StringComparison.OrdinalIgnoreCase)).Select(r => r.RowId));
    }

    internal static PnPRowIdArray GetItemIdsByType(AcPpDataLinksManagerImp* imp, string type)
    {
        return new PnPRowIdArray(S(imp).Db.Tables[ItemsTable].Rows.Where(r => string.Equals(r["ItemType"] as string, type, StringComparison.OrdinalIgnoreCase)).Select(r => r.RowId));
    }

    internal static St SetItemParent(AcPpDataLinksManagerImp* imp, int itemId, string parentGuid)
    {
        DataLinksState s = S(imp);
        PnPRow row = s.Db.Tables[ItemsTable].Find(itemId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no item " + itemId);
        if (!string.IsNullOrEmpty(parentGuid) && GetFolderId(imp, parentGuid) < 0)
            return Fail(St.ePpDataLinksStatus_NotFound, "no folder " + parentGuid);
        row["ParentGuid"] = parentGuid ?? "";
        return St.ePpDataLinksStatus_Success;
    }

    #endregion

    #region Change accept/reject

    private static int IdOf(DataRow r, string column)
    {
        return (int)r[column, r.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default];
    }

    /// <summary>The changed rows that belong to the drawing: its own row, its links, the rows linked in it and their tags' registry rows.</summary>
    private static List<DataRow> ChangedRowsOfDrawing(DataLinksState s, int dwgId)
    {
        HashSet<int> linked = new HashSet<int>();
        foreach (DataRow l in s.Db.Tables[LinksTable].DataTable.Rows)
        {
            if (l.RowState != DataRowState.Deleted && (int)l["DwgId"] == dwgId)
                linked.Add((int)l["RowId"]);
            if (l.HasVersion(DataRowVersion.Original) && (int)l["DwgId", DataRowVersion.Original] == dwgId)
                linked.Add((int)l["RowId", DataRowVersion.Original]);
        }
        List<DataRow> rows = new List<DataRow>();
        foreach (PnPTable t in s.Db.Tables)
            foreach (DataRow r in t.DataTable.Rows)
            {
                if (r.RowState == DataRowState.Unchanged)
                    continue;
                int id = IdOf(r, PnPDatabase.PnPID);
                if (t.Name == LinksTable ? IdOf(r, "DwgId") == dwgId : t.Name == DrawingsTable ? id == dwgId :
                    linked.Contains(t.Name == TagRegistryTable ? IdOf(r, "TaggedRowId") : id))
                    rows.Add(r);
            }
        return rows;
    }

    private static Dictionary<int, int> RowIdSet(IEnumerable<DataRow> rows)
    {
        Dictionary<int, int> set = new Dictionary<int, int>();
        foreach (DataRow r in rows)
            set[IdOf(r, PnPDatabase.PnPID)] = 0;
        return set;
    }

    /// <summary>Commits the drawing's changes and writes its data blob with a new save stamp.</summary>
    internal static St AcceptChanges(AcPpDataLinksManagerImp* imp, int dwgId)
    {
        DataLinksState s = S(imp);
        PnPRow dwgRow = FindDrawingRow(s, dwgId);
        if (dwgRow == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no drawing " + dwgId);
        List<DataRow> rows = ChangedRowsOfDrawing(s, dwgId);
        Raise(s, dlm => dlm.OnDrawingEventOccurred(new DrawingEventArgs(DrawingEventType.ePpDwgAcceptingChanges, dwgId, RowIdSet(rows))));
        Database db = GetDrawings(imp, dwgId).FirstOrDefault();
        if (db != null)
        {
            PnPDataLinksBlob blob = PnPDataLinksBlob.Find(db);
            if (blob == null)
                db.AddDBObject(blob = new PnPDataLinksBlob());
            blob.SaveStamp = Guid.NewGuid();
            blob.Rows = LinkMap(s, dwgId).Values.Distinct().Select(id => s.Db.GetRow(id)).Where(r => r != null).Select(RowToXml).ToList();
            dwgRow["SaveStamp"] = blob.SaveStamp.ToString("B");
            rows.Add(dwgRow.DataRow);
            s_forceSaveComplete = (AcDbDatabase*)db.UnmanagedObject.ToPointer();
        }
        foreach (DataRow r in rows.Distinct())
            r.AcceptChanges();
        return St.ePpDataLinksStatus_Success;
    }

    internal static St AcceptChanges(AcPpDataLinksManagerImp* imp)
    {
        int id = CurrentDrawingId(imp);
        return id < 0 ? Fail(St.ePpDataLinksStatus_DrawingNotEnlisted, "the current drawing is not enlisted") : AcceptChanges(imp, id);
    }

    /// <summary>Rolls back the drawing's changes to rows, links and properties.</summary>
    internal static St RejectChanges(AcPpDataLinksManagerImp* imp, int dwgId)
    {
        DataLinksState s = S(imp);
        List<DataRow> rows = ChangedRowsOfDrawing(s, dwgId);
        if (FindDrawingRow(s, dwgId) == null && rows.Count == 0)
            return Fail(St.ePpDataLinksStatus_NotFound, "no drawing " + dwgId);
        Raise(s, dlm => dlm.OnDrawingEventOccurred(new DrawingEventArgs(DrawingEventType.ePpDwgRejectingChanges, dwgId, RowIdSet(rows))));
        foreach (DataRow r in rows)
            r.RejectChanges();
        s.LinkMaps.Clear();
        ReloadRegistries(s);
        return St.ePpDataLinksStatus_Success;
    }

    internal static St RejectChanges(AcPpDataLinksManagerImp* imp)
    {
        int id = CurrentDrawingId(imp);
        return id < 0 ? Fail(St.ePpDataLinksStatus_DrawingNotEnlisted, "the current drawing is not enlisted") : RejectChanges(imp, id);
    }

    private static int CurrentDrawingId(AcPpDataLinksManagerImp* imp)
    {
        Database db = HostApplicationServices.WorkingDatabase;
        return db == null ? -1 : GetDrawingId(imp, (AcDbDatabase*)db.UnmanagedObject.ToPointer());
    }

    /// <summary>Stamps the change time on the enlisted drawings, then commits the changed rows of all drawings.</summary>
    internal static St AcceptMetadataChanges(AcPpDataLinksManagerImp* imp)
    {
        DataLinksState s = S(imp);
        string now = DateTime.UtcNow.ToString("o");
        foreach (int id in s.Enlisted.Select(e => e.DwgId).Distinct())
            FindDrawingRow(s, id)["ChangeTime"] = now;
        s.Db.AcceptChanges();
        return St.ePpDataLinksStatus_Success;
    }

    /// <summary>Rolls back all changes; the database's RejectChanges notification drops the stale link maps and tag caches.</summary>
    internal static St RejectMetadataChanges(AcPpDataLinksManagerImp* imp)
    {
        S(imp).Db.RejectChanges();
        return St.ePpDataLinksStatus_Success;
    }

    #endregion

    #region Blob merge

    private static XElement RowToXml(PnPRow row)
    {
        return new XElement("Row", new XAttribute("Table", row.Table.Name),
            row.Table.AllColumns.Where(c => row[c.Name] != DBNull.Value).Select(c => new XAttribute(c.Name, Convert.ToString(row[c.Name], System.Globalization.CultureInfo.InvariantCulture))));
    }

    internal static DrawingBlobMergeConflictResolver GetConflictResolver(AcPpDataLinksManagerImp* imp) { return S(imp).Resolver; }
    internal static void SetConflictResolver(AcPpDataLinksManagerImp* imp, DrawingBlobMergeConflictResolver resolver) { S(imp).Resolver = resolver; }

    /// <summary>Builds a database holding the blob's rows, with the classes of the project.</summary>
    private static PnPDatabase BlobDatabase(PnPDatabase project, PnPDataLinksBlob blob)
    {
        PnPDatabase db = new PnPDatabase();
        foreach (XElement e in blob.Rows)
        {
            PnPTable src = project.Tables[(string)e.Attribute("Table")];
            if (src == null)
                continue;
            CopyTable(project, db, src);
            PnPTable t = db.Tables[src.Name];
            PnPRow r = t.NewRow();
            foreach (XAttribute a in e.Attributes().Where(a => a.Name != "Table" && t.AllColumns.Contains(a.Name.LocalName)))
                r[a.Name.LocalName] = Convert.ChangeType(a.Value, t.AllColumns[a.Name.LocalName].DataType, System.Globalization.CultureInfo.InvariantCulture);
            db.AddRow(r);
        }
        db.DataSet.AcceptChanges();
        return db;
    }

    private static void CopyTable(PnPDatabase from, PnPDatabase to, PnPTable t)
    {
        if (to.Tables.Contains(t.Name))
            return;
        if (t.BaseTable != null)
            CopyTable(from, to, t.BaseTable);
        PnPTable copy = to.AddTable(t.Name, t.BaseTableName);
        foreach (PnPColumn c in t.Columns)
            copy.AddColumn(c.Name, c.DataType, c.IsReadOnly);
    }

    /// <summary>
    /// Merges a drawing's blob into the project when it was saved apart from it (its save stamp
    /// differs from the project's): handlers of BlobMerging may map blob rows to project rows or
    /// cancel; each row is a conflict for the conflict resolver; resolved rows are written with the
    /// blob's values (and the mapping's overrides).
    /// </summary>
    private static St MergeBlob(DataLinksState s, Database drawing, ref PnPSyncConflicts conflicts)
    {
        PnPDataLinksBlob blob = PnPDataLinksBlob.Find(drawing);
        EnlistedDrawing e = FindEnlisted(s, drawing);
        PnPRow dwgRow = FindDrawingRow(s, e.DwgId);
        if (blob == null || string.Equals(dwgRow["SaveStamp"] as string, blob.SaveStamp.ToString("B"), StringComparison.OrdinalIgnoreCase))
            return St.ePpDataLinksStatus_Success;
        PnPDatabase blobDb = BlobDatabase(s.Db, blob);
        DrawingBlobMergeEventArgs args = new DrawingBlobMergeEventArgs(blobDb, e.DwgId);
        Raise(s, dlm => dlm.OnBlobMerging(args));
        if (args.Cancel)
            return St.ePpDataLinksStatus_Success;
        DrawingBlobMergeConflictResolver resolver = s.Resolver ?? new DrawingBlobMergeConflictResolver();
        resolver.Start();
        resolver.BlobMergeOverrides = args;
        XlateProvider xlate = new XlateProvider { Resolver = resolver };
        if (conflicts == null)
            conflicts = new PnPSyncConflicts();
        foreach (PnPTable t in blobDb.Tables)
            foreach (PnPRow src in t.Rows)
            {
                PnPSyncConflict conflict = new PnPSyncConflict(PnPSyncObjectType.PrjPnPRow, src.RowId);
                try
                {
                    resolver.Resolve(conflict);
                    int target;
                    if (!xlate.TryTranslateRowId(src.RowId, out target))
                        target = src.RowId;
                    conflict.TargetRowId = target;
                    if (conflict.Resolved && conflict.Resolution != PnPSyncConflictResolution.PrjAlwaysWins)
                        WriteMergedRow(s, src, target, args);
                }
                catch (Exception ex)
                {
                    resolver.OnError(conflict, ex);
                }
                conflicts.Add(conflict);
            }
        resolver.End();
        dwgRow["SaveStamp"] = blob.SaveStamp.ToString("B");
        return St.ePpDataLinksStatus_Success;
    }

    /// <summary>
    /// Writes the blob row's values (and the mapping's overrides) into the project row, a new row when
    /// there is none. The tag goes first and through its registry, as when it is set: a tag another row
    /// holds fails the row's merge and leaves the row as it was (a new row is deleted again).
    /// </summary>
    private static void WriteMergedRow(DataLinksState s, PnPRow src, int target, DrawingBlobMergeEventArgs args)
    {
        PnPDatabase project = s.Db;
        PnPRow row = project.GetRow(target);
        bool added = row == null;
        if (added)
        {
            row = project.Tables[src.Table.Name].NewRow();
            row[PnPDatabase.PnPID] = target;
            project.AddRow(row);
        }
        try
        {
            WriteMergedValues(s, src, row, args);
        }
        catch when (added)
        {
            row.Delete();
            throw;
        }
    }

    private static void WriteMergedValues(DataLinksState s, PnPRow src, PnPRow row, DrawingBlobMergeEventArgs args)
    {
        MergeTarget mt = null;
        args.TryGetMapEntry(src.RowId, ref mt);
        foreach (PnPColumn c in src.Table.AllColumns.Skip(1).OrderBy(c => !IsTagColumn(s, row.Table.Name, c.Name)))
        {
            object v = src[c.Name], overridden = null;
            if (mt != null && mt.TryGetOverrideValue(c.Name, ref overridden))
                v = overridden;
            if (!row.Table.AllColumns.Contains(c.Name) || Equals(row[c.Name], v ?? DBNull.Value))
                continue;
            if (IsTagColumn(s, row.Table.Name, c.Name))
            {
                string tag = Convert.ToString(v);
                St st = AssignTag(s, row, c.Name, ref tag);
                if (st != St.ePpDataLinksStatus_Success)
                    throw new DLException((DLStatus)st, "tag " + tag + " of row " + row.RowId + " is not registered");
                v = string.IsNullOrEmpty(tag) ? DBNull.Value : tag;
            }
            row[c.Name] = v;
        }
    }

    private static bool IsTagColumn(DataLinksState s, string table, string column)
    {
        return s.Registries.Any(reg => reg.IsColumnEnlistedCheck(table, column));
    }

    #endregion

    #region Tag registries

    /// <summary>A class table enlists a column in a tag registry by its attributes TagRegistry (the registry's name) and TagColumn.</summary>
    private static void EnsureTagSchema(PnPDatabase db)
    {
        if (db.Tables.Contains(TagRegistryTable))
            return;
        PnPTable t = db.AddTable(TagRegistryTable, null);
        t.AddColumn("RegistryName", typeof(string), false);
        t.AddColumn("Tag", typeof(string), false);
        t.AddColumn("TaggedRowId", typeof(int), false);
    }

    private static IEnumerable<string> RegistryNames(PnPDatabase db)
    {
        return db.Tables.Select(t => t.GetTableAttributeValue("TagRegistry")).Where(n => !string.IsNullOrEmpty(n)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    internal static StringCollection GetTagRegistryNames(AcPpDataLinksManagerImp* imp)
    {
        StringCollection names = new StringCollection();
        foreach (AcPpTagRegistry r in S(imp).Registries)
            names.Add(r.Name);
        return names;
    }

    private static void ReloadRegistries(DataLinksState s)
    {
        foreach (AcPpTagRegistry r in s.Registries)
            r.LoadEnlistedColumns();
    }

    /// <summary>
    /// Assigning a value to a column enlisted in a tag registry goes through the registry: handlers of
    /// TagRegistryEventOccurred may give a candidate tag, a valid tag is registered for the row, an
    /// empty one releases the row's tag, and a tag held by another row is reported as DLM_DUPLICATED_TAG.
    /// </summary>
    private static St AssignTag(DataLinksState s, PnPRow row, string column, ref string value)
    {
        foreach (AcPpTagRegistry reg in s.Registries)
        {
            if (!reg.IsColumnEnlistedCheck(row.Table.Name, column))
                continue;
            int rowId = row.RowId;
            if (string.IsNullOrEmpty(value))
                return reg.DeleteTagByRowId(&rowId) ? St.ePpDataLinksStatus_Success : St.ePpDataLinksStatus_Failed;
            value = reg.GetCandidateTagValue(row.Table.Name, column, value, rowId);
            if (!AcPpTagRegistry.IsValidTag(value))
                return St.ePpDataLinksStatus_Success;
            return reg.AssignTag(value, rowId) ? St.ePpDataLinksStatus_Success : St.ePpDataLinksStatus_DuplicatedTag;
        }
        return St.ePpDataLinksStatus_Success;
    }

    internal static void RaiseTagRegistryEvent(AcPpDataLinksManagerImp* imp, _EPpTagRegistryAction action, string registry, string table, string column, int rowId, string tag, ref string candidate, ref bool candidateSet, ref bool cancel)
    {
        TagRegistryEventArgs args = new TagRegistryEventArgs
        {
            Action = (TagRegistryAction)action,
            TagRegistryName = registry,
            TableName = table,
            ColumnName = column,
            RowId = rowId,
            TagValue = tag,
        };
        Raise(S(imp), dlm => dlm.OnTagRegistryEventOccurred(args));
        candidate = args.CandidateTagValue;
        candidateSet = args.CandidateTagValueSet;
        cancel = args.Cancel;
    }

    #endregion

    #region Notifications from the project database

    /// <summary>A deleted row loses its links and its registered tag.</summary>
    internal static void NotifyRowCacheStatusChanged(AcPpDataLinksManagerImp* imp, PnPRowCacheStatusChangedEventArgs e)
    {
        DataLinksState s = S(imp);
        if (e.Status != PnPRowCacheStatus.Deleted || e.TableName == LinksTable)
            return;
        int rowId = e.RowId;
        foreach (PnPRow link in LinksOfRow(s, rowId).ToList())
        {
            PpObjectId oid = LinkId(link);
            link.Delete();
            s.LinkMaps.Remove(oid.DwgId);
            Raise(s, dlm => dlm.OnDataLinkOperationOccurred(new DataLinkEventArgs(DataLinkAction.RowDeleted, oid, rowId)));
        }
        int taggedRowId = rowId;
        foreach (AcPpTagRegistry reg in s.Registries)
            reg.DeleteTagByRowId(&taggedRowId);
    }

    /// <summary>A change to the links table makes the cached link maps stale.</summary>
    internal static void NotifyDataLinkRowCacheStatusChanged(AcPpDataLinksManagerImp* imp, PnPRowCacheStatusChangedEventArgs e)
    {
        if (e.TableName == LinksTable)
            S(imp).LinkMaps.Clear();
    }

    internal static void NotifyOperationOccurred(AcPpDataLinksManagerImp* imp, PnPOperationOccurredEventArgs e)
    {
        DataLinksState s = S(imp);
        if (e.Operation == PnPOperation.RejectChanges)
        {
            s.LinkMaps.Clear();
            ReloadRegistries(s);
        }
    }

    #endregion
}
