/*
 * Keeps an in-memory index for one named tag registry that pairs tag values and row ids with
 * registry row ids, and answers lookups from that index before going to the database.
 * CreateInstance builds the object and loads the watched table-to-column map before handing it
 * out. InsertToRegistry and DeleteFromRegistry keep three dictionaries in step, so that a row id
 * is held either in the row-id map or in the no-tag set, not in both. Prepared filters are
 * released on Disconnecting, and they can be released again without harm because they are set to
 * null after disposal.
 */
using Autodesk.ProcessPower.DataObjects;
using System;
using System.Collections.Generic;

unsafe partial class AcPpTagRegistry : IDisposable
{
    protected AcPpDataLinksManagerImp* m_dlman;
    protected string m_name;
    /// <summary>
    /// Maps a table name to the one column watched in it; IsColumnEnlistedCheck matches that column
    /// with PnPDatabase.CompareIdentifiers.
    /// </summary>
    protected Dictionary<string, string> m_tagsWatched;
    protected Dictionary<string, int> m_tagToRowid;
    protected Dictionary<int, int> m_rowIdToRowid;
    /// <summary>
    /// Used as a set of row ids known to have no tag; the int value stored is always 0.
    /// </summary>
    protected Dictionary<int, int> m_rowIdNoTag;
    protected PnPSelectFilter m_findRowByTag;
    protected PnPSelectFilter m_findRowByRowId;
    public static AcPpTagRegistry CreateInstance(AcPpDataLinksManagerImp* dlman, string name)
    {
        AcPpTagRegistry results = new AcPpTagRegistry(dlman, name);
        results.LoadEnlistedColumns();
        return results;
    }
    public void Disconnecting()
    {
        ReleasePreparedFilters();
    }
    public string Name 
    {
        get 
        {
            return m_name;
        }
    }
    public bool DeleteTagByRowId(int* rowid)
    {
        PnPRow row = null;
        try
        {
            // A null row means nothing is registered for this row id, and that counts as success;
            // false comes back only from an exception, after it has been reported.
            row = FindTagRegRowByRowIdInDatabase(* rowid);
            if (row != null)
            {
                return DeleteTag(row);
            }
            return true;
        }
        catch (Exception ex)
        {
            DataLinksNative.ReportException(m_dlman, 0x1e, ex);
        }
        return false;
    }
    internal Dictionary<string, string> GetEnlistedColumns()
    {
        return m_tagsWatched;
    }
    internal bool IsColumnEnlisted(string tabname, string colname)
    {
        return m_tagsWatched.ContainsKey(tabname);
    }
    internal bool IsColumnEnlistedCheck(string tabname, string colname)
    {
        string savedColName;
        if (m_tagsWatched.TryGetValue(tabname, out savedColName))
        {
            return 0 == PnPDatabase.CompareIdentifiers(savedColName, colname);
        }
        return false;
    }
    internal static bool IsValidTag(string tag)
    {
        if (string.IsNullOrEmpty(tag))
        {
            return false;
        }
        // Example: "P-101" is valid, while null, "" and "P-?1" are not.
        return !tag.Contains("?");
    }
    internal PnPRow FindRegistryRowByTag(string tag)
    {
        // The cache is tried first; an exception from the database fallback is reported and
        // becomes a null result.
        PnPRow regrow = FindRegistryRowByTagInCache(tag);
        if (regrow != null)
        {
            return regrow;
        }
        try
        {
            return FindTagRegRowByTagValueInDatabase(tag);
        }
        catch (Exception ex)
        {
            DataLinksNative.ReportException(m_dlman, 1, ex);
        }
        return null;
    }
    internal void InsertToRegistry(string tag, int rowid, int regrowid)
    {
        // Existing entries are kept, so a second insert for the same tag or row id does not move
        // it to a new registry row.
        if (!m_tagToRowid.ContainsKey(tag))
        {
            m_tagToRowid.Add(tag, regrowid);
        }
        if (!m_rowIdToRowid.ContainsKey(rowid))
        {
            m_rowIdToRowid.Add(rowid, regrowid);
        }
        if (m_rowIdNoTag.ContainsKey(rowid))
        {
            m_rowIdNoTag.Remove(rowid);
        }
    }
    internal void DeleteFromRegistry(string tag, int rowid)
    {
        if (m_tagToRowid.ContainsKey(tag))
        {
            m_tagToRowid.Remove(tag);
        }
        if (m_rowIdToRowid.ContainsKey(rowid))
        {
            m_rowIdToRowid.Remove(rowid);
        }
        if (!m_rowIdNoTag.ContainsKey(rowid))
        {
            m_rowIdNoTag.Add(rowid, 0);
        }
    }
    internal string GetCandidateTagValue(string tab, string col, string tag, int rowid)
    {
        bool foundValue = false;
        string candidateTag = null;
        bool bcancel = false;
        // Handlers may supply a replacement through candidateTag, and foundValue tells whether
        // they did; if not, the tag passed in comes back unchanged.
        DataLinksNative.RaiseTagRegistryEvent(m_dlman, _EPpTagRegistryAction.ePpTagRegistryAction_AssignButCandidateTag, m_name, tab, col, rowid, tag, ref candidateTag, ref foundValue, ref bcancel);
        if (foundValue)
        {
            return candidateTag;
        }
        return tag;
    }
    internal void ReleasePreparedFilters()
    {
        if (m_findRowByTag != null)
        {
            ((IDisposable)m_findRowByTag).Dispose();
        }
        if (m_findRowByRowId != null)
        {
            ((IDisposable)m_findRowByRowId).Dispose();
        }
        m_findRowByTag = null;
        m_findRowByRowId = null;
    }
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseNative();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
