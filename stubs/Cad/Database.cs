// Stand-in for the CAD host's drawing database (Autodesk.AutoCAD.DatabaseServices): objects by handle,
// a fingerprint guid, transactions, and a plain XML drawing file of the stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public enum DwgVersion { Current = 0 }

    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(Handle other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is Handle h && Equals(h); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString("X"); }
        public static bool operator ==(Handle a, Handle b) { return a.Value == b.Value; }
        public static bool operator !=(Handle a, Handle b) { return a.Value != b.Value; }
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        public static readonly ObjectId Null = new ObjectId();

        internal ObjectId(Database db, Handle handle) { Database = db; Handle = handle; }

        public Database Database { get; }
        public Handle Handle { get; }
        public bool IsNull { get { return Database == null; } }
        public bool IsValid { get { return Database != null && Database.FindObject(Handle) != null; } }
        public bool IsErased { get { DBObject o = Database?.FindObject(Handle); return o == null || o.IsErased; } }
        public Type ObjectType { get { return Database?.FindObject(Handle)?.GetType(); } }

        /// <summary>
        /// This stub opens the object straight from its database, with no transaction needed,
        /// unlike AutoCAD, which throws when there is no top transaction.
        /// </summary>
        public DBObject GetObject(OpenMode mode) { return Database.GetObject(this, mode, false); }

        public bool Equals(ObjectId other) { return Database == other.Database && Handle == other.Handle; }
        public override bool Equals(object obj) { return obj is ObjectId o && Equals(o); }
        public override int GetHashCode() { return Handle.GetHashCode(); }
        public override string ToString() { return IsNull ? "(0)" : "(" + Handle + ")"; }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }
    }

    public class DBObject : DisposableWrapper
    {
        public Database Database { get; internal set; }
        public Handle Handle { get; internal set; }
        public ObjectId ObjectId { get { return Database == null ? ObjectId.Null : new ObjectId(Database, Handle); } }
        public ObjectId Id { get { return ObjectId; } }
        public bool IsErased { get; internal set; }
        public bool IsWriteEnabled { get; internal set; }

        public void UpgradeOpen() { IsWriteEnabled = true; }
        public void DowngradeOpen() { IsWriteEnabled = false; }
        public void Erase() { Erase(true); }
        public virtual void Erase(bool erasing) { IsErased = erasing; }

        /// <summary>Reads the object's own attributes from its element in the drawing file.</summary>
        protected internal virtual void ReadXml(XElement e) { }
        /// <summary>Writes the object's own attributes to its element in the drawing file.</summary>
        protected internal virtual void WriteXml(XElement e) { }
    }

    public class Transaction : IDisposable
    {
        private readonly TransactionManager m_manager;
        internal Transaction(TransactionManager manager) { m_manager = manager; }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return m_manager.Database.GetObject(id, mode, openErased); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) { return GetObject(id, mode, openErased); }
        /// <summary>
        /// This stub ignores both arguments and does nothing, unlike AutoCAD, which adds the new
        /// object to the transaction so that committing or aborting the transaction also covers
        /// that object.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { m_manager.End(this); }
        /// <summary>
        /// Abort only ends the transaction in this stub, and so does Dispose without Commit, so no
        /// changes are rolled back; in AutoCAD both undo the transaction's changes.
        /// </summary>
        public void Abort() { m_manager.End(this); }
        public void Dispose() { m_manager.End(this); }
    }

    public class TransactionManager
    {
        private readonly Stack<Transaction> m_open = new Stack<Transaction>();
        internal TransactionManager(Database db) { Database = db; }
        internal Database Database { get; }
        public Transaction TopTransaction { get { return m_open.Count > 0 ? m_open.Peek() : null; } }
        public int NumberOfActiveTransactions { get { return m_open.Count; } }
        public Transaction StartTransaction() { Transaction t = new Transaction(this); m_open.Push(t); return t; }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return Database.GetObject(id, mode, openErased); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        internal void End(Transaction t) { if (m_open.Count > 0 && m_open.Peek() == t) m_open.Pop(); }
    }

    public partial class Database : DisposableWrapper
    {
        private readonly Dictionary<long, DBObject> m_objects = new Dictionary<long, DBObject>();
        private long m_nextHandle = 1;

        /// <summary>
        /// This stub ignores buildDefaultDrawing and builds no default tables, unlike AutoCAD,
        /// where true creates the standard symbol tables; here the block table and model space are
        /// only made when they are first asked for.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            FingerprintGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
        }

        public string FingerprintGuid { get; set; }
        /// <summary>The drawing's title (its summary information).</summary>
        public string Title { get; set; } = "";
        public string Filename { get; private set; } = "";
        public TransactionManager TransactionManager { get; }

        /// <summary>Every live object of the drawing, in handle order.</summary>
        public IEnumerable<DBObject> Objects { get { return m_objects.Values.Where(o => !o.IsErased); } }

        /// <summary>Adds an object to the drawing, giving it the next handle.</summary>
        public ObjectId AddDBObject(DBObject obj)
        {
            if (obj.Handle.Value == 0)
                obj.Handle = new Handle(m_nextHandle++);
            else
                m_nextHandle = Math.Max(m_nextHandle, obj.Handle.Value + 1);
            obj.Database = this;
            m_objects[obj.Handle.Value] = obj;
            return obj.ObjectId;
        }

        /// <summary>
        /// This stub ignores createIfNotFound and identifier and throws KeyNotFound for an unknown
        /// handle, unlike AutoCAD, where createIfNotFound set to true makes an id instead.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (FindObject(objHandle) == null)
                throw new Exception(ErrorStatus.KeyNotFound);
            return new ObjectId(this, objHandle);
        }

        public bool TryGetObjectId(Handle objHandle, out ObjectId id)
        {
            id = FindObject(objHandle) == null ? ObjectId.Null : new ObjectId(this, objHandle);
            return !id.IsNull;
        }

        internal DBObject FindObject(Handle h)
        {
            DBObject o;
            return m_objects.TryGetValue(h.Value, out o) ? o : null;
        }

        internal DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull)
                throw new Exception(ErrorStatus.NullObjectId);
            if (id.Database != this)
                return id.Database.GetObject(id, mode, openErased);
            DBObject o = FindObject(id.Handle);
            if (o == null || (o.IsErased && !openErased))
                throw new Exception(ErrorStatus.WasErased);
            OnOpening(o, mode);
            if (mode == OpenMode.ForWrite)
                o.IsWriteEnabled = true;
            return o;
        }

        /// <summary>Reads a drawing file: &lt;Drawing FingerprintGuid=".."&gt; with one element per object, named by its class.</summary>
        public void ReadDwgFile(string fileName, FileShare shareOption, bool allowCPConversion, string password)
        {
            // This stub reads its own XML format rather than a DWG file and ignores shareOption,
            // allowCPConversion and password. SaveAs likewise writes XML and ignores the version
            // argument.
            if (!File.Exists(fileName))
                throw new Exception(ErrorStatus.FileNotFound, fileName);
            XElement root = XDocument.Load(fileName).Root;
            FingerprintGuid = (string)root.Attribute("FingerprintGuid") ?? FingerprintGuid;
            Title = (string)root.Attribute("Title") ?? "";
            Filename = Path.GetFullPath(fileName);
            foreach (XElement e in root.Elements())
            {
                Type t = FindObjectType(e.Name.LocalName);
                if (t == null)
                    throw new Exception(ErrorStatus.WrongObjectType, e.Name.LocalName);
                DBObject o = (DBObject)Activator.CreateInstance(t, true);
                o.Handle = new Handle(Convert.ToInt64((string)e.Attribute("Handle") ?? "0", 16));
                o.ReadXml(e);
                AddDBObject(o);
            }
            OnLoaded();
        }

        /// <summary>Writes the drawing file in the format ReadDwgFile reads.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            XElement root = new XElement("Drawing", new XAttribute("FingerprintGuid", FingerprintGuid), new XAttribute("Title", Title));
            foreach (DBObject o in Objects)
            {
                XElement e = new XElement(o.GetType().Name, new XAttribute("Handle", o.Handle.ToString()));
                o.WriteXml(e);
                root.Add(e);
            }
            new XDocument(root).Save(fileName);
            Filename = Path.GetFullPath(fileName);
        }

        partial void OnLoaded();
        partial void OnOpening(DBObject o, OpenMode mode);

        private static Type FindObjectType(string name)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                foreach (Type t in types)
                    if (t.Name == name && typeof(DBObject).IsAssignableFrom(t) && !t.IsAbstract)
                        return t;
            }
            return null;
        }
    }

    public partial class Entity : DBObject
    {
        public string Layer { get; set; } = "0";

        protected internal override void ReadXml(XElement e) { Layer = (string)e.Attribute("Layer") ?? "0"; ReadExtensionData(e); }
        protected internal override void WriteXml(XElement e) { e.SetAttributeValue("Layer", Layer); WriteExtensionData(e); }
    }
}
