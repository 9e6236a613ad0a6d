// Stand-in for the native data-links engine behind DataLinksManager. The native engine cannot be had;
// this replacement keeps drawings, object-to-row links and folder items in tables of the project
// database itself (saved with it), and goes through that database for rows, properties and
// relationships, so row ids and class names are the database's.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using St = _EPpDataLinksStatus;

/// <summary>The engine state behind one manager.</summary>
internal class DataLinksState
{
    internal PnPDatabase Db;
    internal string Name;
    internal bool Automanage = true;
    internal bool EnableCaching = true;
    internal readonly List<EnlistedDrawing> Enlisted = new List<EnlistedDrawing>();
    internal DataLinksManager Listener;
    internal DrawingBlobMergeConflictResolver Resolver;
    internal readonly List<AcPpTagRegistry> Registries = new List<AcPpTagRegistry>();
    internal ManagedHelpers.AcPpEventAcceptor Acceptor;
    /// <summary>Per drawing: the cached map of object ids to row ids, rebuilt by RefreshLinkMap.</summary>
    internal readonly Dictionary<int, Dictionary<PpObjectId, int>> LinkMaps = new Dictionary<int, Dictionary<PpObjectId, int>>();
}

internal class EnlistedDrawing
{
    internal Database Db;
    internal int DwgId;
    internal bool ReadWrite;
}

internal class ListenerState
{
    internal DataLinksState State;
    internal DataLinksManager Manager;
}

internal static unsafe partial class DataLinksNative
{
    internal const string DrawingsTable = "PnPDrawings";
    internal const string LinksTable = "PnPDataLinks";
    internal const string ItemsTable = "PnPProjectItems";
    internal const string GenericRelationship = "PnPGenericRelationship";
    internal const string FolderType = "Folder";

    private static AcDbDatabase* s_forceSaveComplete;

    #region Manager life

    /// <summary>Makes a manager over a project database, as the project does when it opens a part.</summary>
    internal static DataLinksManager CreateManagedManager(PnPDatabase db, string name)
    {
        return new DataLinksManager(new IntPtr(CreateManager(db, name)));
    }

    internal static AcPpDataLinksManager* CreateManager(PnPDatabase db, string name)
    {
        DataLinksState s = new DataLinksState { Db = db, Name = name };
        EnsureSchema(db);
        AcPpDataLinksManager* p = (AcPpDataLinksManager*)NativeHandles.Alloc(s);
        AcPpDataLinksManagerImp* imp = (AcPpDataLinksManagerImp*)p;
        s.Acceptor = new ManagedHelpers.AcPpEventAcceptor(imp);
        foreach (string reg in RegistryNames(db))
            s.Registries.Add(AcPpTagRegistry.CreateInstance(imp, reg));
        return p;
    }

    internal static AcPpDataLinksManagerImp* GetImp(AcPpDataLinksManager* p)
    {
        return (AcPpDataLinksManagerImp*)p;
    }

    private static DataLinksState S(AcPpDataLinksManagerImp* imp)
    {
        DataLinksState s = NativeHandles.Get(imp) as DataLinksState;
        if (s == null)
            throw new ObjectDisposedException(typeof(DataLinksManager).Name);
        return s;
    }

    internal static PnPDatabase GetPnPDatabase(AcPpDataLinksManagerImp* imp) { return S(imp).Db; }

    internal static void Close(AcPpDataLinksManagerImp* imp)
    {
        DataLinksState s = S(imp);
        foreach (AcPpTagRegistry r in s.Registries)
            r.Dispose();
        s.Registries.Clear();
        s.Acceptor.Dispose();
        s.Enlisted.Clear();
        s.Listener = null;
        NativeHandles.Free(imp);
    }

    internal static St Upgrade(AcPpDataLinksManagerImp* imp)
    {
        EnsureSchema(S(imp).Db);
        return St.ePpDataLinksStatus_Success;
    }

    internal static string GetName(AcPpDataLinksManagerImp* imp) { return S(imp).Name; }
    internal static string ToManagedString(string s) { return s; }
    internal static bool GetAutomanage(AcPpDataLinksManagerImp* imp) { return S(imp).Automanage; }
    internal static void SetAutomanage(AcPpDataLinksManagerImp* imp, bool value) { S(imp).Automanage = value; }
    internal static bool GetEnableCaching(AcPpDataLinksManagerImp* imp) { return S(imp).EnableCaching; }
    internal static void SetEnableCaching(AcPpDataLinksManagerImp* imp, bool value) { S(imp).EnableCaching = value; if (!value) S(imp).LinkMaps.Clear(); }
    internal static AcDbDatabase* GetDatabaseToForceSaveComplete() { return s_forceSaveComplete; }

    internal static DataLinksOperationListener* AddListener(AcPpDataLinksManagerImp* imp, DataLinksManager dlm)
    {
        DataLinksState s = S(imp);
        s.Listener = dlm;
        return (DataLinksOperationListener*)NativeHandles.Alloc(new ListenerState { State = s, Manager = dlm });
    }

    internal static void RemoveListener(DataLinksOperationListener* listener)
    {
        ListenerState l = NativeHandles.Get(listener) as ListenerState;
        if (l != null && l.State.Listener == l.Manager)
            l.State.Listener = null;
        NativeHandles.Free(listener);
    }

    /// <summary>Raises ErrorOccurred with the code, the exception's message and the exception.</summary>
    internal static void ReportException(AcPpDataLinksManagerImp* imp, int code, Exception ex)
    {
        DataLinksManager dlm = (NativeHandles.Get(imp) as DataLinksState)?.Listener;
        if (dlm != null)
            dlm.OnErrorOccurred(new ErrorOccurredEventArgs(code, ex?.Message, ex));
    }

    private static void Raise(DataLinksState s, Action<DataLinksManager> raise)
    {
        if (s.Listener != null)
            raise(s.Listener);
    }

    private static St Fail(St status, string message)
    {
        DLException.InternalException = new InvalidOperationException(message);
        return status;
    }

    #endregion

    #region Schema

    /// <summary>Adds the engine's own tables to the project database when they are missing.</summary>
    private static void EnsureSchema(PnPDatabase db)
    {
        if (!db.Tables.Contains(DrawingsTable))
        {
            PnPTable t = db.AddTable(DrawingsTable, null);
            foreach (string c in new[] { "Guid", "Path", "Title", "SaveStamp", "ChangeTime" })
                t.AddColumn(c, typeof(string), false);
        }
        if (!db.Tables.Contains(LinksTable))
        {
            PnPTable t = db.AddTable(LinksTable, null);
            t.AddColumn("RowId", typeof(int), false);
            t.AddColumn("DwgId", typeof(int), false);
            t.AddColumn("DwgHandle", typeof(long), false);
            t.AddColumn("DwgSubIndex", typeof(int), false);
        }
        if (!db.Tables.Contains(ItemsTable))
        {
            PnPTable t = db.AddTable(ItemsTable, null);
            foreach (string c in new[] { "PnPGuid", "Name", "ItemType", "ParentGuid" })
                t.AddColumn(c, typeof(string), false);
        }
        if (db.GetRelationshipType(GenericRelationship) == null)
            db.AddRelationshipType(GenericRelationship, "Object1", "Object2");
        EnsureTagSchema(db);
    }

    #endregion

    #region Drawings

    private static Database ToDatabase(AcDbDatabase* p)
    {
        return p == null ? null : (Database)Autodesk.AutoCAD.Runtime.DisposableWrapper.Create(typeof(Database), new IntPtr(p), false);
    }

    private static EnlistedDrawing FindEnlisted(DataLinksState s, Database db)
    {
        return s.Enlisted.FirstOrDefault(e => e.Db == db);
    }

    private static PnPRow FindDrawingRow(DataLinksState s, int dwgId)
    {
        return s.Db.Tables[DrawingsTable].Find(dwgId);
    }

    private static PnPRow FindDrawingRow(DataLinksState s, Database db)
    {
        return s.Db.Tables[DrawingsTable].Rows.FirstOrDefault(r => string.Equals(r["Guid"] as string, db.FingerprintGuid, StringComparison.OrdinalIgnoreCase));
    }

    internal static bool DrawingHasBlob(AcDbDatabase* p)
    {
        return PnPDataLinksBlob.Find(ToDatabase(p)) != null;
    }

    internal static St AddDrawing(AcPpDataLinksManagerImp* imp, AcDbDatabase* p, string fileName, bool readWrite)
    {
        DataLinksState s = S(imp);
        Database db = ToDatabase(p);
        if (db == null)
            return St.ePpDataLinksStatus_NullPointer;
        PnPRow row = FindDrawingRow(s, db);
        bool added = row == null;
        if (added)
        {
            row = s.Db.Tables[DrawingsTable].NewRow();
            row["Guid"] = db.FingerprintGuid;
            row["Path"] = fileName ?? db.Filename;
            row["Title"] = db.Title;
            s.Db.AddRow(row);
        }
        EnlistedDrawing e = FindEnlisted(s, db);
        if (e == null)
            s.Enlisted.Add(e = new EnlistedDrawing { Db = db, DwgId = row.RowId });
        e.ReadWrite = readWrite;
        if (added)
            Raise(s, dlm => dlm.OnDrawingEventOccurred(new DrawingEventArgs(DrawingEventType.ePpDwgAdded, row.RowId, new Dictionary<int, int>())));
        return St.ePpDataLinksStatus_Success;
    }

    /// <summary>Enlists a drawing and, when asked and the drawing carries a data blob, merges the blob into the project.</summary>
    internal static St AddDrawing(AcPpDataLinksManagerImp* imp, AcDbDatabase* p, string fileName, bool readWrite, bool mergeBlob, ref Autodesk.ProcessPower.DataObjects.Synchronization.PnPSyncConflicts conflicts)
    {
        St st = AddDrawing(imp, p, fileName, readWrite);
        if (st != St.ePpDataLinksStatus_Success || !mergeBlob)
            return st;
        return MergeBlob(S(imp), ToDatabase(p), ref conflicts);
    }

    internal static St UnenlistDrawing(AcPpDataLinksManagerImp* imp, AcDbDatabase* p)
    {
        DataLinksState s = S(imp);
        EnlistedDrawing e = FindEnlisted(s, ToDatabase(p));
        if (e == null)
            return Fail(St.ePpDataLinksStatus_DrawingNotEnlisted, "drawing is not enlisted");
        s.Enlisted.Remove(e);
        return St.ePpDataLinksStatus_Success;
    }

    internal static St RemoveDrawing(AcPpDataLinksManagerImp* imp, int dwgId)
    {
        DataLinksState s = S(imp);
        PnPRow row = FindDrawingRow(s, dwgId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no drawing " + dwgId);
        foreach (PnPRow link in s.Db.Tables[LinksTable].Rows.Where(l => (int)l["DwgId"] == dwgId).ToList())
            link.Delete();
        row.Delete();
        s.Enlisted.RemoveAll(e => e.DwgId == dwgId);
        s.LinkMaps.Remove(dwgId);
        Raise(s, dlm => dlm.OnDrawingEventOccurred(new DrawingEventArgs(DrawingEventType.ePpDwgRemoved, dwgId, new Dictionary<int, int>())));
        return St.ePpDataLinksStatus_Success;
    }

    internal static St RemoveDrawing(AcPpDataLinksManagerImp* imp, AcDbDatabase* p)
    {
        int id = GetDrawingId(imp, p);
        if (id < 0)
            return Fail(St.ePpDataLinksStatus_DrawingNotEnlisted, "drawing is not enlisted");
        return RemoveDrawing(imp, id);
    }

    internal static bool IsDrawingEnlistedAsReadWrite(AcPpDataLinksManagerImp* imp, AcDbDatabase* p)
    {
        EnlistedDrawing e = FindEnlisted(S(imp), ToDatabase(p));
        return e != null && e.ReadWrite;
    }

    internal static int GetDrawingId(AcPpDataLinksManagerImp* imp, AcDbDatabase* p)
    {
        EnlistedDrawing e = FindEnlisted(S(imp), ToDatabase(p));
        return e == null ? -1 : e.DwgId;
    }

    /// <summary>The drawing's database: drawing id 0 is the working database.</summary>
    internal static Database GetDrawing(AcPpDataLinksManagerImp* imp, int dwgId)
    {
        return GetDrawings(imp, dwgId).FirstOrDefault();
    }

    internal static List<Database> GetDrawings(AcPpDataLinksManagerImp* imp, int dwgId)
    {
        DataLinksState s = S(imp);
        if (dwgId == 0)
            return HostApplicationServices.WorkingDatabase == null ? new List<Database>() : new List<Database> { HostApplicationServices.WorkingDatabase };
        return s.Enlisted.Where(e => e.DwgId == dwgId).Select(e => e.Db).ToList();
    }

    internal static St GetDrawingProperties(AcPpDataLinksManagerImp* imp, int dwgId, ref StringCollection names, ref StringCollection values)
    {
        names = new StringCollection();
        values = new StringCollection();
        PnPRow row = FindDrawingRow(S(imp), dwgId);
        if (row == null)
            return Fail(St.ePpDataLinksStatus_NotFound, "no drawing " + dwgId);
        foreach (PnPColumn c in row.Table.AllColumns)
        {
            names.Add(c.Name);
            values.Add(Convert.ToString(row[c.Name]));
        }
        return St.ePpDataLinksStatus_Success;
    }

    internal static ValueType GetDwgSaveTimestampGuidFromDrawing(AcDbDatabase* p)
    {
        PnPDataLinksBlob blob = PnPDataLinksBlob.Find(ToDatabase(p));
        return blob == null ? null : blob.SaveStamp;
    }

    internal static ValueType GetDwgSaveTimestampGuidFromCache(AcPpDataLinksManagerImp* imp, int dwgId)
    {
        PnPRow row = FindDrawingRow(S(imp), dwgId);
        string stamp = row == null ? null : row["SaveStamp"] as string;
        return string.IsNullOrEmpty(stamp) ? null : new Guid(stamp);
    }

    internal static string GetTitleFromDrawing(AcDbDatabase* p)
    {
        return ToDatabase(p).Title;
    }

    #endregion
}
