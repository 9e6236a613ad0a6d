/*
 * Wraps a native data-links manager in a managed class that links AutoCAD drawings and objects to
 * data rows. The constructor gets the native implementation pointer m_imp and attaches a native
 * listener. Most instance members copy m_imp into a local, throw ObjectDisposedException when it
 * is null, and then forward to DataLinksNative; status results go through DLException.ThrowError.
 * Close detaches the listener and nulls m_imp, which ends the instance's use. Native code calls
 * the internal On* methods, which raise six events whose handler lists live in the m_on fields;
 * the static members need no manager instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.DataLinks
{
    public partial class DataLinksManager : IDisposable
    {
        //The error codes
        public static int DLM_SYNC_ERROR_BASE = global::Autodesk.ProcessPower.DataObjects.Synchronization.PnPSyncConflict.SYNC_CUSTOME_ERROR_BASE + 100;
        /// <summary>
        /// Static initializers run in textual order, so DLM_SYNC_ERROR_BASE is already set when
        /// this line reads it. If PnPSyncConflict.SYNC_CUSTOME_ERROR_BASE were B, the base is B +
        /// 100 and DLM_DUPLICATED_TAG is B + 101. If this line were moved above the base, it would
        /// read the default 0 and become 1. Both fields are public and not readonly, so any code
        /// can reassign them at run time.
        /// </summary>
        public static int DLM_DUPLICATED_TAG = DLM_SYNC_ERROR_BASE + 1;
 
        #region Member Objects
        //The member pointer
        protected unsafe AcPpDataLinksManagerImp* m_imp;
        /// <summary>
        /// Native listener pointer, set by addUnmanagedListener and released by
        /// removeUnmanagedListener. It is separate from m_imp, so clearing m_imp in Close does not
        /// touch it.
        /// </summary>
        unsafe private DataLinksOperationListener* m_listener;

        //The event handlers
        internal DataLinkEventHandler m_OnDataLinkOperationOccurred;
        /// <summary>
        /// These fields and the one above hold the delegate lists for the public events; null means
        /// no subscribers. The custom event accessors below change them with Delegate.Combine and
        /// Delegate.Remove, and the internal On* methods read them when native code dispatches.
        /// </summary>
        internal TagRegistryEventHandler m_OnTagRegistryEventOccurred;
        internal AuditionEventHandler m_onAuditionEventOccurred;
        internal DrawingEventHandler m_onDrawingEventOccurred;
        internal BlobMergingEventHandler m_onBlobMergingEvent;
        internal ErrorOccurredEventHandler m_onErrorOccurredEvent;
        #endregion

        #region Constructors, destructors
        //The constructor
        internal unsafe DataLinksManager(System.IntPtr unmanagedPointer)
        {
            // The IntPtr is taken as the native manager object. Only the implementation pointer
            // that GetImp derives from it is kept, and the object pointer itself is not stored.
            AcPpDataLinksManager* pObject = (AcPpDataLinksManager*)unmanagedPointer.ToPointer();
            m_imp = DataLinksNative.GetImp(pObject);

            // A class field already starts out null, so this only makes the starting state
            // explicit before addUnmanagedListener runs.
            m_listener = null;

            // The listener is attached only in this constructor, so only managers built from a
            // native pointer raise events from native code.
            addUnmanagedListener();
        }

        //for create DataLinksManager* object
        internal unsafe DataLinksManager()
        {
            // Both pointers stay null, so every member that checks m_imp throws
            // ObjectDisposedException and no listener exists until m_imp is given a value.
            m_imp = null;
            m_listener = null;
        }
        #endregion Constructors

        #region Public Methods
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DrawingHasBlob(Database db)
        {
            // The null check comes first because reading db.UnmanagedObject on a null reference
            // would throw NullReferenceException instead of the DLStatus.NullPointer error.
            if (db == null)
                DLException.ThrowError(DLStatus.NullPointer);
            unsafe
            {
                // Static, so it works on any database without a manager, passing its native
                // pointer straight to the native check.
                System.IntPtr pDrawing = db.UnmanagedObject;
                return DataLinksNative.DrawingHasBlob((AcDbDatabase*)(pDrawing.ToPointer()));
            }
        }

        //Close, Dispose
        public unsafe void Close()
        {
            // The listener is detached before the disposed check. A second Close therefore still
            // calls removeUnmanagedListener and only then throws ObjectDisposedException.
            removeUnmanagedListener();
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DataLinksNative.Close(imp);
            // With m_imp null, every later guarded call on this instance throws
            // ObjectDisposedException.
            m_imp = null;
        }

        public unsafe void Upgrade()
        {
            // This guard recurs in nearly every member. m_imp is read once into a local, so the
            // null test and the native call use the same pointer value even if the field changes
            // afterwards.
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // The native call's status is not returned. It goes to DLException.ThrowError, which
            // turns a failure status into an exception for the caller.
            DLException.ThrowError(DataLinksNative.Upgrade(imp));
        }

        //properties for operating state and optimizations
        public unsafe string Name
        {
            get
            { AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); } return DataLinksNative.ToManagedString(DataLinksNative.GetName(imp)); }
        }

        /// <summary>
        /// Automanage and EnableCaching keep no managed copy. Each get and set goes straight to the
        /// native manager, so the value read is always the native one.
        /// </summary>
        public unsafe bool Automanage
        {
            get
            { AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); } return DataLinksNative.GetAutomanage(imp); }
            set
            { AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); } DataLinksNative.SetAutomanage(imp, value); }
        }

        public unsafe bool EnableCaching
        {
            get
            { AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); } return DataLinksNative.GetEnableCaching(imp); }
            set
            { AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); } DataLinksNative.SetEnableCaching(imp, value); }
        }

        /// <summary>
        /// Return this database that has completed notifying remote DL's that it is saved. 
        /// </summary>
        public static Database DatabaseToForceSaveComplete
        {
            get
            {
                unsafe
                {
                    AcDbDatabase* pDatabase = DataLinksNative.GetDatabaseToForceSaveComplete();
                    // A null native pointer becomes a null Database. Otherwise the pointer is
                    // wrapped with autoDelete false, so disposing the wrapper does not delete the
                    // native database.
                    return pDatabase == null ? null  : (Database)(DisposableWrapper.Create(typeof(Database), new IntPtr(pDatabase), false));
                }
            }
        }

        //Adds a drawing to the manager
        public void AddDrawing(Autodesk.AutoCAD.DatabaseServices.Database db, string fileName, [MarshalAs(UnmanagedType.I1)] bool bReadWrite)
        {
            unsafe
            {
                // The conflicts local is thrown away after the call, so anything the five-argument
                // overload writes into it is lost. Callers that need conflict details must call
                // that overload themselves.
                PnPSyncConflicts conflicts = null;
                // The drawing is enlisted in the mode asked for, with its blob merged.
                AddDrawing(db, fileName, bReadWrite, true, ref conflicts);
            }
        }

        //Adds a drawing to the manager
        public void AddDrawing(Autodesk.AutoCAD.DatabaseServices.Database db, string fileName)
        {
            unsafe
            {
                PnPSyncConflicts conflicts = null;
                // Without a read/write flag the drawing is added read-only (false), with the same
                // true fourth argument as the overload above.
                AddDrawing(db, fileName, false, true, ref conflicts);
            }
        }

        //Adds a drawing to the manager
        public void AddDrawing(Autodesk.AutoCAD.DatabaseServices.Database db, [MarshalAs(UnmanagedType.I1)] bool bReadWrite)
        {
            unsafe
            {
                // The null check comes before reading UnmanagedObject, so a null db is reported as
                // DLStatus.NullPointer and not as NullReferenceException.
                if (null == db)
                    DLException.ThrowError(DLStatus.NullPointer);

                System.IntPtr pDrawing = db.UnmanagedObject;
                AcDbDatabase* pDb = (AcDbDatabase*)(pDrawing.ToPointer());

                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // The native add is given null for the file name, unlike the overloads above that
                // pass fileName on.
                DLException.ThrowError(DataLinksNative.AddDrawing(imp, pDb, null, bReadWrite));
            }
        }

        //Adds a drawing to the manager
        public void AddDrawing(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Defaults to read-only by passing false to the overload above.
            AddDrawing(db, false);
        }

        //Enlists a read write drawing with this data link maanager. 
        public void EnlistDrawing(Autodesk.AutoCAD.DatabaseServices.Database db, [MarshalAs(UnmanagedType.I1)] bool bReadWrite)
        {
            // Passes null as the middle argument of the three-argument EnlistDrawing, keeping only
            // the read/write choice.
            EnlistDrawing(db, null, bReadWrite);
        }

        //Enlists a read only drawing with this data link manager
        public void EnlistDrawing(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Read-only enlisting: both the middle argument and the read/write flag are left at
            // null and false.
            EnlistDrawing(db, null, false);
        }

        //Removes the the specified drawing from the manager
        public void UnenlistDrawing(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            unsafe
            {
                if (null == db)
                    DLException.ThrowError(DLStatus.NullPointer);

                System.IntPtr pDrawing = db.UnmanagedObject;
                AcDbDatabase* pDb = (AcDbDatabase*)(pDrawing.ToPointer());

                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Only the database pointer identifies the drawing here; any failure status is
                // raised by DLException.ThrowError.
                DLException.ThrowError(DataLinksNative.UnenlistDrawing(imp, pDb));
            }
        }

        //Closes the existing drawing in the manager
        public void RemoveDrawing(int dwgId)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Removes by the manager's integer drawing id, the same kind of value that
                // GetDrawingId returns for a Database.
                DLException.ThrowError(DataLinksNative.RemoveDrawing(imp, dwgId));
            }
        }

        //Closes the existing drawing in the manager
        public void RemoveDrawing(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            unsafe
            {
                if (null == db)
                    DLException.ThrowError(DLStatus.NullPointer);

                System.IntPtr pDrawing = db.UnmanagedObject;
                AcDbDatabase* pDb = (AcDbDatabase*)(pDrawing.ToPointer());

                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Same null check and pointer conversion as UnenlistDrawing, but forwards to the
                // native RemoveDrawing overload that takes a database pointer.
                DLException.ThrowError(DataLinksNative.RemoveDrawing(imp, pDb));
            }
        }

        //Folder and item methods-can be used to fast track folder and item access
        public int CreateFolder(string parentFolderId, string foldername)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // The native int is returned as is, with no call to DLException.ThrowError, so how
                // failure shows up depends on the value that comes back.
                return DataLinksNative.CreateFolder(imp, parentFolderId, foldername);
            }
        }

        //Folder and item methods-can be used to fast track folder and item access
        public int CreateItem(string itemtype, string itemname)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Like CreateFolder, the native int result is returned without a status check.
                return DataLinksNative.CreateItem(imp, itemtype, itemname);
            }
        }
        //Removes an item from the repository
        public void RemoveItem(string guid)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Items can be removed either by this GUID string or by the integer row id in the
                // overload below. Both report failure through DLException.ThrowError.
                DLException.ThrowError(DataLinksNative.RemoveItem(imp, guid));
            }
        }

        public void RemoveItem(int itemId)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                DLException.ThrowError(DataLinksNative.RemoveItem(imp, itemId));
            }
        }

        //Gets the row id of a folder
        public int GetFolderId(string folderGuid)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Turns a folder GUID into its integer row id; the native value is returned
                // without a status check.
                return DataLinksNative.GetFolderId(imp, folderGuid);
            }
        }

        //Gets the row id of an item
        public int GetItemId(string itemGuid)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Item counterpart of GetFolderId: GUID in, integer row id out, straight from
                // native code.
                return DataLinksNative.GetItemId(imp, itemGuid);
            }
        }

        //Gets the children ids for  a folder or  item
        public Autodesk.ProcessPower.DataObjects.PnPRowIdArray GetChildrenItemIds(string parentGuid)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // The parent is given by GUID string, and the child ids come back as a
                // PnPRowIdArray.
                return DataLinksNative.GetChildrenItemIds(imp, parentGuid);
            }
        }

        //Gets the item ids for children based on item type provided
        public Autodesk.ProcessPower.DataObjects.PnPRowIdArray GetItemIdsByType(string type)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Selects items by type string instead of by parent.
                return DataLinksNative.GetItemIdsByType(imp, type);
            }
        }

        //Sets the parent id for item
        public void SetItemParent(int itemid, string parentid)
        {
            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // The item is given by integer row id and the parent by string, so both id forms
                // appear in one call.
                DLException.ThrowError(DataLinksNative.SetItemParent(imp, itemid, parentid));
            }
        }

        //Gets the blob-merge conflict resolver of the DLM
        public unsafe DrawingBlobMergeConflictResolver ConflictResolver
        {
            get
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // Getter and setter both go straight to the native manager. No resolver is kept on
                // the managed object.
                return DataLinksNative.GetConflictResolver(imp);
            }
            set
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                DataLinksNative.SetConflictResolver(imp, value);
            }
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool IsDrawingEnlistedAsReadWrite(Database db)
        {
            // A null database returns false before the disposed check, so even a closed manager
            // answers false here instead of throwing.
            if (null == db)
                return (false);

            System.IntPtr pDrawing = db.UnmanagedObject;
            AcDbDatabase* pDb = (AcDbDatabase*)(pDrawing.ToPointer());

            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                return DataLinksNative.IsDrawingEnlistedAsReadWrite(imp, pDb);
            }
        }

        public unsafe int GetDrawingId(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // A null database returns -1 before the disposed check, so a closed manager still
            // gives -1 for null input.
            if (null == db)
                return -1;

            System.IntPtr pDrawing = db.UnmanagedObject;
            AcDbDatabase* pDb = (AcDbDatabase*)(pDrawing.ToPointer());

            unsafe
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                return DataLinksNative.GetDrawingId(imp, pDb);
            }
        }

        public Autodesk.AutoCAD.DatabaseServices.Database GetDrawing(PpObjectId id)
        {
            // Only the drawing part (DwgId) of the compound id is used; the object part is
            // ignored.
            return GetDrawing(id.DwgId);
        }

        public System.Collections.Generic.List<Database> GetDrawings(PpObjectId id)
        {
            // Same as GetDrawing(PpObjectId): forwards the DwgId to the integer overload, which
            // returns a list.
            return GetDrawings(id.DwgId);
        }

        public unsafe List<KeyValuePair<string, string>> GetDrawingProperties(int dwgId)
        {
            StringCollection names  = null;
            StringCollection values = null;
            // Unlike the one-line guards elsewhere, this method spells the disposed check out over
            // several lines, but it behaves the same way.
            AcPpDataLinksManagerImp *imp = m_imp; 
            
            if (imp == null) 
            { 
                throw new ObjectDisposedException(typeof(DataLinksManager).Name); 
            }
            
            // The native call fills two parallel collections through ref: one of names and one of
            // values.
            DLException.ThrowError(DataLinksNative.GetDrawingProperties(imp, dwgId, ref names, ref values));
            List<KeyValuePair<string, string>> retArray = new List<KeyValuePair<string,string>>();
            
            // Pairs entries by position. Names {"A","B"} with values {"1","2"} give [("A","1"),
            // ("B","2")], and the list order follows the native order.
            for (int i=0;i<names.Count;++i)
            {
                KeyValuePair<string, string> keyPair = new KeyValuePair<string, string>(names[i], values[i]);
                retArray.Add(keyPair);
            }
            return retArray;
        }

        //Obtains the dlink-stored timestamp GUID from the drawing
        static public unsafe ValueType GetDwgSaveTimestampGuidFromDrawing(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Static and needs no manager. A null database returns null instead of raising an
            // error.
            if (null == db)
                return (null);
            System.IntPtr pDrawing = db.UnmanagedObject;
            // The GUID comes back boxed as ValueType, so callers cast or unbox it to read it.
            return DataLinksNative.GetDwgSaveTimestampGuidFromDrawing((AcDbDatabase*)(pDrawing.ToPointer()));
        }

        //Obtains the dlink-stored timestamp GUID from the DL-Drawing Cache
        public unsafe ValueType GetDwgSaveTimestampGuidFromCache(int dwgId)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Reads the same kind of timestamp as GetDwgSaveTimestampGuidFromDrawing, but from the
            // manager's cache by drawing id, so the two can be compared.
            return DataLinksNative.GetDwgSaveTimestampGuidFromCache(imp, dwgId);
        }

        //Obtains the title given a drawing object
        static public unsafe string GetTitleFromDrawing(Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
            // Static. A null drawing returns null before any native call.
            if (null == dwg)
                return (null);
            System.IntPtr pDrawing = dwg.UnmanagedObject;
            return DataLinksNative.GetTitleFromDrawing((AcDbDatabase*)(pDrawing.ToPointer()));
        }

        //Creates an unmanaged AcPpObjectId a wrapper for AcDbObjectid to DwgId 0 (current database)
        //Only current database
        public PpObjectId MakeAcPpObjectId(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            // Drawing id 0 means the drawing the object belongs to, so the id gets that drawing's
            // id (0 while the drawing is not enlisted).
            return MakeAcPpObjectId(id, 0);
        }

        //accepts changes in this transaction
        public unsafe void AcceptChanges(int dwgid)
        {
            // Accepts changes for one drawing id. The parameterless overload below calls a
            // different native overload that takes no drawing id.
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.AcceptChanges(imp, dwgid));
        }

        //accepts changes in the current database
        public unsafe void AcceptChanges()
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // No drawing id is passed here; the native overload decides which drawing is affected.
            DLException.ThrowError(DataLinksNative.AcceptChanges(imp));
        }

        //Rolls back changer in this transaction
        public unsafe void RejectChanges(int dwgid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Counterpart of AcceptChanges(int) that rolls back for the given drawing id.
            DLException.ThrowError(DataLinksNative.RejectChanges(imp, dwgid));
        }

        //Rolls back changer in the current database
        public unsafe void RejectChanges()
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.RejectChanges(imp));
        }

        //Sets the changed date/time to current time and then commits all changed rows in all drawings
        public unsafe void AcceptMetadataChanges()
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Metadata changes have their own accept and reject pair, separate from the
            // per-drawing AcceptChanges and RejectChanges.
            DLException.ThrowError(DataLinksNative.AcceptMetadataChanges(imp));
        }

        //Rolls back changes
        public unsafe void RejectMetadataChanges()
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.RejectMetadataChanges(imp));
        }

        //Links this objectied to an existing rowid
        public void Link(Autodesk.AutoCAD.DatabaseServices.ObjectId oid, int rowid)
        {
            // Drawing id 0: the object id is bound to the drawing the object belongs to.
            PpObjectId pOid = MakeAcPpObjectId(oid, 0);
            Link(pOid, rowid);
        }

        //Creates a new row, sets id to a new GUID and links the defined object to thsi row
        public int CreateLink(Autodesk.AutoCAD.DatabaseServices.ObjectId oid, string classname)
        {
            // Binds the object id with drawing id 0 and forwards to the PpObjectId overload, which
            // makes the row.
            PpObjectId pOid = MakeAcPpObjectId(oid, 0);
            return (CreateLink(pOid, classname));
        }

        //Creates a new row, sets id to a new GUID and links the defined object to thsi row
        public unsafe int CreateLink(PpObjectId oid, string classname)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // rowid starts at -1 and native code fills it through ref. If the native call leaves
            // it alone and ThrowError does not throw, -1 is returned.
            int rowid = -1;
            DLException.ThrowError(DataLinksNative.CreateLink(imp, oid, classname, ref rowid));
            return (rowid);
        }

        //Creates a new row, sets id to a new GUID and links the defined object to thsi row
        public int CreateLinkSetProperties(Autodesk.AutoCAD.DatabaseServices.ObjectId oid, string classname, StringCollection pnames, StringCollection pvals)
        {
            PpObjectId pOid = MakeAcPpObjectId(oid, 0);
            return (CreateLinkSetProperties(pOid, classname, pnames, pvals));
        }

        //Creates a new row, sets id to a new GUID and links the defined object to thsi row
        public unsafe int CreateLinkSetProperties(PpObjectId oid, string classname, StringCollection pnames, StringCollection pvals)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            int rowid = -1;
            // The names and values collections go to native code unchanged in one call, together
            // with the class name. The new row id comes back through ref, starting at -1.
            DLException.ThrowError(DataLinksNative.CreateLinkSetProperties(imp, oid, classname, pnames, pvals, ref rowid));
            return (rowid);
        }


        //Sets properties for a specified object id
        public unsafe void SetProperties(PpObjectId oid, StringCollection pnames, StringCollection pvals)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Writes the given names and values for the row linked to this compound object id. The
            // overload below addresses the row by its integer id.
            DLException.ThrowError(DataLinksNative.SetProperties(imp, oid, pnames, pvals));
        }

        //Sets properties for a specified row id
        public unsafe void SetProperties(int rowid, StringCollection pnames, StringCollection pvals)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.SetProperties(imp, rowid, pnames, pvals));
        }

        //Gets properties for a specified object id
        public unsafe StringCollection GetProperties(PpObjectId oid, StringCollection pnames, [MarshalAs(UnmanagedType.I1)] bool bCurrentVersion)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // pVals starts null and is filled by native code. The bCurrentVersion flag goes
            // through unchanged to select which version of the values is read.
            StringCollection pVals = null;
            DLException.ThrowError(DataLinksNative.GetProperties(imp, oid, pnames, ref pVals, bCurrentVersion));
            return (pVals);
        }

        //Gets properties for a specified row id
        public unsafe StringCollection GetProperties(int rowid, StringCollection pnames, [MarshalAs(UnmanagedType.I1)] bool bCurrentVersion)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            StringCollection pVals = null;
            DLException.ThrowError(DataLinksNative.GetProperties(imp, rowid, pnames, ref pVals, bCurrentVersion));
            return (pVals);
        }

        //Gets all properties given the row id
        public unsafe System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> GetAllProperties(int rowid, [MarshalAs(UnmanagedType.I1)] bool bCurrentVersion)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            StringCollection pNames = null;
            StringCollection pVals = null;
            // Names and values come back as two collections through ref and are joined by position
            // below.
            DLException.ThrowError(DataLinksNative.GetAllProperties(imp, rowid, ref pNames, ref pVals, bCurrentVersion));

            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> retVal = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

            // Pairs by index just as GetDrawingProperties does: the i-th name goes with the i-th
            // value.
            for (int i = 0; i < pNames.Count; ++i)
            {
                System.Collections.Generic.KeyValuePair<string, string> keyValue = new System.Collections.Generic.KeyValuePair<string, string>(pNames[i], pVals[i]);
                retVal.Add(keyValue);
            }
            return retVal;
        }

        //Gets all properties given the object id
        public unsafe System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> GetAllProperties(PpObjectId oid, [MarshalAs(UnmanagedType.I1)] bool bCurrentVersion)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            StringCollection pNames = null;
            StringCollection pVals = null;
            // Same as the row-id overload, but native code finds the row from the compound object
            // id.
            DLException.ThrowError(DataLinksNative.GetAllProperties(imp, oid, ref pNames, ref pVals, bCurrentVersion));

            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> retVal = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

            for (int i = 0; i < pNames.Count; ++i)
            {
                System.Collections.Generic.KeyValuePair<string, string> keyValue = new System.Collections.Generic.KeyValuePair<string, string>(pNames[i], pVals[i]);
                retVal.Add(keyValue);
            }
            return retVal;
        }

        //determines if the object has a given property
        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool HasProperty(int rowId, string iPropertyName)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Returns the native bool directly with no status check, so a missing row gives
            // whatever native code reports.
            return DataLinksNative.HasProperty(imp, rowId, iPropertyName);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool HasProperty(PpObjectId oid, string iPropertyName)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return DataLinksNative.HasProperty(imp, oid, iPropertyName);
        }

        //Gets the class name of the object specified
        public unsafe string GetObjectClassname(int rowid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // pname starts null and is set by native code through ref.
            string pname = null;
            DLException.ThrowError(DataLinksNative.GetObjectClassname(imp, rowid, ref pname));
            return (pname);
        }

        //Gets the class name of the object specified
        public unsafe string GetObjectClassname(PpObjectId oid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            string pname = null;
            DLException.ThrowError(DataLinksNative.GetObjectClassname(imp, oid, ref pname));
            return (pname);
        }

        //Unlinks this objectied to an existing rowid
        public unsafe void Unlink(PpObjectId oid, [MarshalAs(UnmanagedType.I1)] bool bDelete)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // bDelete is passed through to the native Unlink.
            DLException.ThrowError(DataLinksNative.Unlink(imp, oid, bDelete));
        }

        //Gets the AcPp compound object id for this object (assuming sub-object, if objid is main entitiy)
        public unsafe PpObjectIdArray FindAcPpObjectIds(int dbid, [MarshalAs(UnmanagedType.I1)] bool bInMemoryOnly)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            PpObjectIdArray pOidArray = null;
            DLException.ThrowError(DataLinksNative.FindAcPpObjectIds(imp, dbid, ref pOidArray, bInMemoryOnly));
            return pOidArray;
        }

        //Gets the AcPp compound object id for this object (assuming sub-object, if objid is main entitiy)
        public PpObjectIdArray FindAcPpObjectIds(int dbid)
        {
            // Defaults bInMemoryOnly to true, so only the in-memory lookup is asked for.
            return (FindAcPpObjectIds(dbid, true));
        }

        //Gets the AcPp row id given a compound object
        public unsafe int FindAcPpRowId(PpObjectId oid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Starts at -1 and is filled through ref.
            int rid = -1;
            DLException.ThrowError(DataLinksNative.FindAcPpRowId(imp, oid, ref rid));
            return (rid);
        }

        //Selects the oids of the subobjects associated with this extended object- by rowid
        public unsafe PpObjectIdArray SelectObjectSubIds(PpObjectId oid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            PpObjectIdArray pOidArray = null;
            DLException.ThrowError(DataLinksNative.SelectObjectSubIds(imp, oid, ref pOidArray));
            return pOidArray;
        }

        //gets the class types manages in the given dwgid; if dwgids==null, for all dwgids
        public unsafe Dictionary<string, bool> GetClassesWithContent(Autodesk.ProcessPower.DataObjects.PnPRowIdArray dwgids, [MarshalAs(UnmanagedType.I1)] bool bConcreteOnly)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // The bConcreteOnly flag and the drawing-id array are passed to native code unchanged,
            // and the result is returned without a status check.
            return DataLinksNative.GetClassesWithContent(imp, dwgids, bConcreteOnly);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool HasLinks(int rowid, [MarshalAs(UnmanagedType.I1)] bool bInMemoryOnly)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // HasLinks answers as a bool with no status check. This overload passes bInMemoryOnly
            // on, while the one below calls a native overload that takes no flag.
            return (DataLinksNative.HasLinks(imp, rowid, bInMemoryOnly));
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool HasLinks(int rowid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return (DataLinksNative.HasLinks(imp, rowid));
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool HasLinks(PpObjectId oid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return (DataLinksNative.HasLinks(imp, oid));
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool HasLinksInDwg(int rowid, int dwgid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Narrows the link check to one drawing id instead of every drawing.
            return (DataLinksNative.HasLinksInDwg(imp, rowid, dwgid));
        }

        public unsafe void RefreshLinkMap(int dwgid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // The native call's result is not passed to DLException.ThrowError, so only the
            // disposed check can throw from this method.
            DataLinksNative.RefreshLinkMap(imp, dwgid);
        }
        //------------------------ Relate and Unrelate 

        public unsafe void Relate(int rid1, int rid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Relates two rows by integer id without a relationship type or roles.
            DLException.ThrowError(DataLinksNative.Relate(imp, rid1, rid));
        }

        //Creates a relation
        public unsafe void Relate(PpObjectId oid1, PpObjectId oid2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Relate(imp, oid1, oid2));
        }

        //Creates a relation
        public unsafe void Relate(string relationshipType, string role1, int rowid1, string role2, int rowid2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Relate(imp, relationshipType, role1, rowid1, role2, rowid2));
        }

        public unsafe void Relate(string relationshipType, string role1, PpObjectId oid1, string role2, PpObjectId oid2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Relate(imp, relationshipType, role1, oid1, role2, oid2));
        }

        public void Relate(string relationshipType, string role1, Autodesk.AutoCAD.DatabaseServices.ObjectId oid1, string role2, Autodesk.AutoCAD.DatabaseServices.ObjectId oid2)
        {
            // Both object ids are turned into row ids before anything is related, so an exception
            // from either lookup happens before Relate runs.
            int rowid1 = FindAcPpRowId(oid1);
            int rowid2 = FindAcPpRowId(oid2);
            Relate(relationshipType, role1, rowid1, role2, rowid2);
        }

        public unsafe void Unrelate(int rid1, int rid2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Unrelate(imp, rid1, rid2));
        }

        //Removes a relation
        public unsafe void Unrelate(PpObjectId oid1, PpObjectId oid2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Unrelate(imp, oid1, oid2));
        }


        //Removes a relation
        public unsafe void Unrelate(string relationshipType, string role1, int rowid1, string role2, int rowid2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Unrelate(imp, relationshipType, role1, rowid1, role2, rowid2));
        }

        public unsafe void Unrelate(string relationshipType, string role1, PpObjectId oid1, string role2, PpObjectId oid2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Unrelate(imp, relationshipType, role1, oid1, role2, oid2));
        }

        //Removes a relation
        public void Unrelate(string relationshipType, string role1, Autodesk.AutoCAD.DatabaseServices.ObjectId oid1, string role2, Autodesk.AutoCAD.DatabaseServices.ObjectId oid2)
        {
            // Turns both object ids into row ids and then removes the relation through the row-id
            // overload, just as the matching Relate does.
            int rowid1 = FindAcPpRowId(oid1);
            int rowid2 = FindAcPpRowId(oid2);
            Unrelate(relationshipType, role1, rowid1, role2, rowid2);
        }

        public unsafe PpObjectIdArray GetRelatedAcPpObjectIds(PpObjectId oid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            PpObjectIdArray retArray = null;
            // retArray starts null and is filled by native code through ref.
            DLException.ThrowError(DataLinksNative.GetRelatedAcPpObjectIds(imp, oid, ref retArray));
            return retArray;
        }

        public unsafe PpObjectIdArray GetRelatedAcPpObjectIds(string relationshipType, string role1, PpObjectId oid, string role2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            PpObjectIdArray retArray = null;
            DLException.ThrowError(DataLinksNative.GetRelatedAcPpObjectIds(imp, relationshipType, role1, oid, role2, ref retArray));
            return retArray;
        }

        public unsafe Autodesk.ProcessPower.DataObjects.PnPRowIdArray GetRelatedRowIds(int rid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            Autodesk.ProcessPower.DataObjects.PnPRowIdArray retArray = null;
            // Row-id counterpart of GetRelatedAcPpObjectIds; the array is filled through ref.
            DLException.ThrowError(DataLinksNative.GetRelatedRowIds(imp, rid, ref retArray));
            return retArray;
        }

        public unsafe Autodesk.ProcessPower.DataObjects.PnPRowIdArray GetRelatedRowIds(string relationshipType, string role1, int rid, string role2)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            Autodesk.ProcessPower.DataObjects.PnPRowIdArray retArray = null;
            DLException.ThrowError(DataLinksNative.GetRelatedRowIds(imp, relationshipType, role1, rid, role2, ref retArray));
            return retArray;
        }

        public unsafe void EnsureRowsLoaded(Autodesk.ProcessPower.DataObjects.PnPRowIdArray rowids)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            // Passes the whole array in one native call, so all the rows are asked for together.
            DLException.ThrowError(DataLinksNative.EnsureRowsLoaded(imp, rowids));
        }

        public static Autodesk.ProcessPower.DataObjects.PnPQuerySpecification JoinWithDrawingInfo(Autodesk.ProcessPower.DataObjects.PnPQuerySpecification qspec)
        {
            // Static with no disposed check; the query specification goes to native code and the
            // result is returned.
            return DataLinksNative.JoinWithDrawingInfo(qspec);
        }



        // The Events
        #region DataLink and TagRegistry events
        //The events
        //Notifies the caller fo this table of a new data-link operation
        public event DataLinkEventHandler DataLinkOperationOccurred
        {
            // Custom accessors store handlers in the internal fields. Combine adds a handler again
            // even if it is already there, so it is then called twice. Remove drops the last
            // matching handler and returns null once the list is empty.
            add { m_OnDataLinkOperationOccurred = (DataLinkEventHandler)Delegate.Combine(m_OnDataLinkOperationOccurred, value); }
            remove { m_OnDataLinkOperationOccurred = (DataLinkEventHandler)Delegate.Remove(m_OnDataLinkOperationOccurred, value); }
        }
        
        //Raised on Tag Registry event occurring
        public event TagRegistryEventHandler TagRegistryEventOccurred
        {
            add { m_OnTagRegistryEventOccurred = (TagRegistryEventHandler)Delegate.Combine(m_OnTagRegistryEventOccurred, value); }
            remove { m_OnTagRegistryEventOccurred = (TagRegistryEventHandler)Delegate.Remove(m_OnTagRegistryEventOccurred, value); }
        }
        #endregion

        //Raised on audition event occurred
        public event AuditionEventHandler AuditionEventOccurred
        {
            add { m_onAuditionEventOccurred = (AuditionEventHandler)Delegate.Combine(m_onAuditionEventOccurred, value); }
            remove { m_onAuditionEventOccurred = (AuditionEventHandler)Delegate.Remove(m_onAuditionEventOccurred, value); }
        }

        //Raised on a drawing event occuring
        public event DrawingEventHandler DrawingEventOccurred
        {
            add { m_onDrawingEventOccurred = (DrawingEventHandler)Delegate.Combine(m_onDrawingEventOccurred, value); }
            remove { m_onDrawingEventOccurred = (DrawingEventHandler)Delegate.Remove(m_onDrawingEventOccurred, value); }
        }

        //Raised when drawing blobs are merged
        public event BlobMergingEventHandler BlobMerging
        {
            add { m_onBlobMergingEvent = (BlobMergingEventHandler)Delegate.Combine(m_onBlobMergingEvent, value); }
            remove { m_onBlobMergingEvent = (BlobMergingEventHandler)Delegate.Remove(m_onBlobMergingEvent, value); }
        }

        //Raised on any error in the dlm
        public event ErrorOccurredEventHandler ErrorOccurred
        {
            add { m_onErrorOccurredEvent = (ErrorOccurredEventHandler)Delegate.Combine(m_onErrorOccurredEvent, value); }
            remove { m_onErrorOccurredEvent = (ErrorOccurredEventHandler)Delegate.Remove(m_onErrorOccurredEvent, value); }
        }

        public unsafe System.Collections.Specialized.StringCollection TagRegistryNames
        {
            get
            {
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                return DataLinksNative.GetTagRegistryNames(imp);
            }
        }


        #region DataLink and TagRegistry event dispatch
        //Raised when DLManager wants to dispatch an event to all subscribers
        //Gets called from Native code
        internal void OnDataLinkOperationOccurred(DataLinkEventArgs a)
        {
            // The cast to object makes this a plain reference test. The handlers are called with
            // this manager as sender and the args object passed in from native code.
            if (null != (object)m_OnDataLinkOperationOccurred)
            {
                m_OnDataLinkOperationOccurred(this, a);
            }
        }

        //Raised when DLManager wants to dispatch a tag registry event to all subscribers
        //Gets called from Native code
        internal void OnTagRegistryEventOccurred(TagRegistryEventArgs a)
        {
            if (null != (object)m_OnTagRegistryEventOccurred)
            {
                m_OnTagRegistryEventOccurred(this, a);
            }
        }
        #endregion
        #region AuditionEvent
        //Raised when DLManager wants to dispatch an audition event to all subscribers
        //Gets called from Native code
        internal void OnAuditionEventOccurred(AuditionEventArgs args)
        {
            if (null != (object)m_onAuditionEventOccurred)
            {
                m_onAuditionEventOccurred(this, args);
            }
        }
        #endregion
        #region DrawingEvent
        //Raised when DLManager wants to dispatch an render event to all subscribers
        //Gets called from Native code
        internal void OnDrawingEventOccurred(DrawingEventArgs args)
        {
            if (null != (object)m_onDrawingEventOccurred)
            {
                m_onDrawingEventOccurred(this, args);
            }
        }
        #endregion

        //Gets called from Native code
        internal void OnBlobMerging(DrawingBlobMergeEventArgs args)
        {
            if (null != (object)m_onBlobMergingEvent)
            {
                m_onBlobMergingEvent(this, args);
            }
        }

        //Gets called from Native code
        internal void OnErrorOccurred(ErrorOccurredEventArgs args)
        {
            if (null != (object)m_onErrorOccurredEvent)
            {
                m_onErrorOccurredEvent(this, args);
            }
        }
        #region Misc
        //Checks for object disposed
        internal unsafe AcPpDataLinksManagerImp* CheckDisposed()
        {
            // Same guard as the inline checks, but it returns the pointer so internal callers can
            // check and fetch it in one step.
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return imp;
        }

        //Safe descrtuor protected
        protected virtual void Dispose([MarshalAs(UnmanagedType.I1)] bool disposing)
        {
            // Destroy runs only for an explicit Dispose (disposing true); a call with false does
            // nothing here.
            if (disposing)
                Destroy();
        }

        //Digpose
        public void Dispose()
        {
            Dispose(true);
            // GC.SuppressFinalize tells the runtime not to run a finalizer for this instance after
            // Dispose has cleaned up.
            GC.SuppressFinalize(this);
        }

        #endregion Misc
        #endregion Public Methods
    }
}
