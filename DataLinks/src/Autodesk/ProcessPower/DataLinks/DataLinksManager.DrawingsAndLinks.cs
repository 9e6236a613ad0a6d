/*
 * Wraps the native data-links implementation pointer m_imp with the drawing and link calls of the
 * public manager. Each call that reaches native code copies m_imp, throws ObjectDisposedException
 * once Destroy has cleared it, and passes any native status to DLException.ThrowError. Object ids
 * are converted between AutoCAD ObjectIds and PpObjectIds built from a drawing id and a handle.
 * Destroy removes the unmanaged listener before closing the implementation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.DataLinks
{
    public partial class DataLinksManager
    {
        //The project database the links point into
        public unsafe PnPDatabase GetPnPDatabase()
        {
            // The pointer is read into a local once, so the null check and the call use the same
            // value.
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return DataLinksNative.GetPnPDatabase(imp);
        }

        //Adds a drawing to the manager, merging the data blob it carries when bMergeBlob is set
        public void AddDrawing(Autodesk.AutoCAD.DatabaseServices.Database db, string fileName, [MarshalAs(UnmanagedType.I1)] bool bReadWrite, [MarshalAs(UnmanagedType.I1)] bool bMergeBlob, ref PnPSyncConflicts conflicts)
        {
            unsafe
            {
                // A null database is reported as a NullPointer status before its unmanaged pointer
                // is taken.
                if (null == db)
                    DLException.ThrowError(DLStatus.NullPointer);
                // The raw native database pointer is taken from the managed wrapper, so db must
                // stay alive for the length of the call.
                AcDbDatabase* pDb = (AcDbDatabase*)(db.UnmanagedObject.ToPointer());
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // The conflicts collection is passed by reference so the native merge can fill it.
                DLException.ThrowError(DataLinksNative.AddDrawing(imp, pDb, fileName, bReadWrite, bMergeBlob, ref conflicts));
            }
        }

        //Enlists a drawing with this data link manager
        public void EnlistDrawing(Autodesk.AutoCAD.DatabaseServices.Database db, string fileName, [MarshalAs(UnmanagedType.I1)] bool bReadWrite)
        {
            unsafe
            {
                if (null == db)
                    DLException.ThrowError(DLStatus.NullPointer);
                AcDbDatabase* pDb = (AcDbDatabase*)(db.UnmanagedObject.ToPointer());
                AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
                // The same native AddDrawing is called without the merge arguments.
                DLException.ThrowError(DataLinksNative.AddDrawing(imp, pDb, fileName, bReadWrite));
            }
        }

        //Gets the database of an enlisted drawing; drawing id 0 is the working database
        public unsafe Database GetDrawing(int dwgId)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return DataLinksNative.GetDrawing(imp, dwgId);
        }

        public unsafe List<Database> GetDrawings(int dwgId)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return DataLinksNative.GetDrawings(imp, dwgId);
        }

        //Drawing id 0 means the drawing the object belongs to
        public PpObjectId MakeAcPpObjectId(Autodesk.AutoCAD.DatabaseServices.ObjectId id, int dwgId)
        {
            // A null id maps to PpObjectId.Null before any drawing lookup.
            if (id.IsNull)
                return PpObjectId.Null;
            if (dwgId == 0)
                dwgId = Math.Max(GetDrawingId(id.Database), 0);
            // The sub-index is always 0 here.
            return new PpObjectId(dwgId, id.Handle.Value, 0);
        }

        public ObjectId MakeAcDbObjectId(PpObjectId id)
        {
            // A null id skips the drawing lookup; an unknown drawing or a handle not found in it
            // both give ObjectId.Null.
            Database db = id.IsNull ? null : GetDrawing(id.DwgId);
            ObjectId oid;
            if (db == null || !db.TryGetObjectId(new Handle(id.dbHandle), out oid))
                return ObjectId.Null;
            return oid;
        }

        public unsafe void Link(PpObjectId oid, int rowid)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            DLException.ThrowError(DataLinksNative.Link(imp, oid, rowid));
        }

        public int FindAcPpRowId(Autodesk.AutoCAD.DatabaseServices.ObjectId oid)
        {
            // The drawing id is resolved from the object's own database through MakeAcPpObjectId.
            return FindAcPpRowId(MakeAcPpObjectId(oid, 0));
        }

        //Row ids of a class, its subclasses included, linked to objects of the drawing
        public unsafe PnPRowIdArray SelectAcPpRowIds(Database db, string className)
        {
            // The drawing id is passed on unchanged, even when it is negative for a drawing that
            // is not enlisted.
            return SelectAcPpRowIds(GetDrawingId(db), className);
        }

        public unsafe PnPRowIdArray SelectAcPpRowIds(int dwgId, string className)
        {
            AcPpDataLinksManagerImp* imp = m_imp; if (imp == null) { throw new ObjectDisposedException(typeof(DataLinksManager).Name); }
            return DataLinksNative.SelectAcPpRowIds(imp, dwgId, className);
        }

        internal unsafe void Destroy()
        {
            // The listener is removed first, so the native side stops calling back into this
            // object before it is closed.
            removeUnmanagedListener();
            if (m_imp != null)
            {
                DataLinksNative.Close(m_imp);
                // Clearing the pointer makes later calls throw ObjectDisposedException and makes a
                // second Destroy do nothing.
                m_imp = null;
            }
        }

        private unsafe void addUnmanagedListener()
        {
            // A listener is added at most once, and only while the native implementation is open.
            if (m_imp != null && m_listener == null)
                m_listener = DataLinksNative.AddListener(m_imp, this);
        }

        private unsafe void removeUnmanagedListener()
        {
            if (m_listener != null)
            {
                DataLinksNative.RemoveListener(m_listener);
                // Cleared so that a second removal does nothing.
                m_listener = null;
            }
        }
    }
}
