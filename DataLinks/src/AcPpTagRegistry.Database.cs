/*
 * Keeps one named tag registry in step with the project database's shared tag registry table,
 * whose rows carry a registry name, a tag and the id of the tagged row. LoadEnlistedColumns must
 * run first: it works out which tables this registry watches, builds the prepared select filters
 * the database lookups use, and refills the in-memory dictionaries from this registry's own rows.
 * Tag lookups either read those dictionaries or query the table, and AssignTag and DeleteTag
 * change the table rows and the dictionaries together. After ReleaseNative, LoadEnlistedColumns
 * must run again before any lookup.
 */
using Autodesk.ProcessPower.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

unsafe partial class AcPpTagRegistry
{
    protected AcPpTagRegistry(AcPpDataLinksManagerImp* dlman, string name)
    {
        m_dlman = dlman;
        m_name = name;
        // Keyed by table name and holding the watched column's name; both this map and the tag map
        // ignore case, so "P-101" and "p-101" are one key.
        m_tagsWatched = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        m_tagToRowid = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        m_rowIdToRowid = new Dictionary<int, int>();
        m_rowIdNoTag = new Dictionary<int, int>();
    }

    private PnPDatabase Database
    {
        // Fetched from the native manager on every access rather than kept in a field.
        get { return DataLinksNative.GetPnPDatabase(m_dlman); }
    }

    /// <summary>
    /// A table is enlisted when it, or a class it derives from, names this registry in its
    /// TagRegistry attribute; the watched column is that class's TagColumn (Tag by default).
    /// Reloading also refills the cache from the registry rows.
    /// </summary>
    internal void LoadEnlistedColumns()
    {
        PnPDatabase db = Database;
        m_tagsWatched.Clear();
        // Each table's chain is walked from the table itself up through its base tables, so a
        // derived table is enlisted through any ancestor that names this registry.
        foreach (PnPTable t in db.Tables)
            for (PnPTable b = t; b != null; b = b.BaseTable)
                if (0 == PnPDatabase.CompareIdentifiers(b.GetTableAttributeValue("TagRegistry") ?? "", m_name))
                {
                    // The table is recorded under its own name, but the column comes from the
                    // class that matched; for example, if Pump derives from Equipment and only
                    // Equipment names the registry, Pump is watched with Equipment's TagColumn.
                    m_tagsWatched[t.Name] = b.GetTableAttributeValue("TagColumn") ?? "Tag";
                    // The nearest matching class wins, so a derived class's TagColumn overrides
                    // one set further up the chain.
                    break;
                }
        // The filters are rebuilt on every reload, so the previous ones are released first.
        ReleasePreparedFilters();
        PnPTable reg = db.Tables[DataLinksNative.TagRegistryTable];
        m_findRowByTag = new PnPSelectFilter(reg, "Tag");
        m_findRowByRowId = new PnPSelectFilter(reg, "TaggedRowId");
        // The dictionaries are emptied and refilled only from rows whose RegistryName matches this
        // registry; rows of other registries in the shared table are skipped.
        m_tagToRowid.Clear();
        m_rowIdToRowid.Clear();
        m_rowIdNoTag.Clear();
        foreach (PnPRow r in reg.Rows.Where(IsOwnRow))
            InsertToRegistry((string)r["Tag"], (int)r["TaggedRowId"], r.RowId);
    }

    private bool IsOwnRow(PnPRow regrow)
    {
        // A missing registry name is compared as an empty string instead of failing the cast.
        return 0 == PnPDatabase.CompareIdentifiers(regrow["RegistryName"] as string ?? "", m_name);
    }

    internal PnPRow FindTagRegRowByRowIdInDatabase(int rowid)
    {
        // Several registries can tag the same row, so the filter's results are narrowed to this
        // registry's row; gives null when there is none.
        return m_findRowByRowId.Select(rowid).FirstOrDefault(IsOwnRow);
    }

    internal PnPRow FindRegistryRowByTagInCache(string tag)
    {
        int regrowid;
        // A tag missing from the dictionary gives null without querying the database.
        if (!m_tagToRowid.TryGetValue(tag, out regrowid))
            return null;
        PnPRow row = Database.GetRow(regrowid);
        // The cached id is checked against the live row: if the row is gone or its Tag no longer
        // matches, the result is null rather than a stale row, though the entry stays in the
        // dictionary.
        return row != null && 0 == PnPDatabase.CompareIdentifiers(row["Tag"] as string, tag) ? row : null;
    }

    internal PnPRow FindTagRegRowByTagValueInDatabase(string tag)
    {
        PnPRow row = m_findRowByTag.Select(tag).FirstOrDefault(IsOwnRow);
        if (row != null)
            InsertToRegistry(tag, (int)row["TaggedRowId"], row.RowId);
        return row;
    }

    /// <summary>
    /// Removes the registry row and its cache entries.
    /// </summary>
    internal bool DeleteTag(PnPRow regrow)
    {
        // Tag and row id are read from the row before it is deleted; the method always returns
        // true.
        DeleteFromRegistry((string)regrow["Tag"], (int)regrow["TaggedRowId"]);
        regrow.Delete();
        return true;
    }

    /// <summary>
    /// Registers the tag for the row, replacing the row's earlier tag. A tag held by another row is
    /// reported under DLM_DUPLICATED_TAG and gives false.
    /// </summary>
    internal bool AssignTag(string tag, int rowid)
    {
        PnPRow holder = FindRegistryRowByTag(tag);
        // For example, if tag "P-1" is held by row 12, assigning it to row 15 reports the
        // duplicate and returns false, while assigning it to row 12 again returns true with
        // nothing changed.
        if (holder != null && (int)holder["TaggedRowId"] != rowid)
        {
            DataLinksNative.ReportException(m_dlman, Autodesk.ProcessPower.DataLinks.DataLinksManager.DLM_DUPLICATED_TAG,
                new Autodesk.ProcessPower.DataLinks.DLException(Autodesk.ProcessPower.DataLinks.DLStatus.DuplicatedTag, string.Format("Tag {0} is already used by row {1}", tag, holder["TaggedRowId"])));
            return false;
        }
        if (holder != null)
            return true;
        PnPRow regrow = FindTagRegRowByRowIdInDatabase(rowid);
        // If the row already has a tag, its registry row is reused and renamed, and the old tag's
        // entries are dropped first.
        if (regrow != null)
        {
            DeleteFromRegistry((string)regrow["Tag"], rowid);
            regrow["Tag"] = tag;
        }
        else
        {
            regrow = Database.Tables[DataLinksNative.TagRegistryTable].NewRow();
            regrow["RegistryName"] = m_name;
            regrow["Tag"] = tag;
            regrow["TaggedRowId"] = rowid;
            Database.AddRow(regrow);
        }
        // Reached from both branches, so the dictionaries always record the new tag against the
        // registry row.
        InsertToRegistry(tag, rowid, regrow.RowId);
        return true;
    }

    internal void ReleaseNative()
    {
        // Leaves the registry without filters and with empty dictionaries.
        ReleasePreparedFilters();
        m_tagsWatched.Clear();
        m_tagToRowid.Clear();
        m_rowIdToRowid.Clear();
        m_rowIdNoTag.Clear();
    }
}
