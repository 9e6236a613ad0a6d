// TEMPORARY stand-in for the CAD host's application services until branch p002ui's version is merged.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message) { Console.Write(message); }
        public void WriteMessage(string format, params object[] args) { Console.Write(format, args); }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    using Autodesk.AutoCAD.EditorInput;

    public class Document
    {
        internal Document(Database db) { Database = db; Editor = new Editor(); }
        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get { return Database.Filename; } }
    }

    public class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> m_docs = new List<Document>();
        public Document MdiActiveDocument { get; set; }
        public int Count { get { return m_docs.Count; } }
        public Document Open(string fileName, bool forReadOnly)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(fileName, FileShare.ReadWrite, false, null);
            Document d = new Document(db);
            m_docs.Add(d);
            MdiActiveDocument = d;
            return d;
        }
        public Document GetDocument(Database db) { return m_docs.Find(d => d.Database == db); }
        public IEnumerator<Document> GetEnumerator() { return m_docs.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager { get { return Core.Application.DocumentManager; } }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.Windows { internal static class TmpMarker { } }

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum FindFileHint { Default = 0 }

    public partial class HostApplicationServices
    {
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (!File.Exists(p))
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.FileNotFound, fileName);
            return p;
        }
    }
}
