// Stand-in for the CAD host's application services (Autodesk.AutoCAD.ApplicationServices, .Core,
// Autodesk.AutoCAD.DatabaseServices.HostApplicationServices, Autodesk.AutoCAD.Windows): system
// variables, the open documents and the active one, document locks, the roamable root folder.
// Temporary: the members the data grid calls, to be joined with the host stand-in's own file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> s_sysvars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "PLANTP360AUTOCHECKIN", (short)0 },
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object GetSystemVariable(string name)
        {
            object v;
            if (!s_sysvars.TryGetValue(name, out v))
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput, name);
            return v;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get { return Core.Application.DocumentManager; } }
        public static object GetSystemVariable(string name) { return Core.Application.GetSystemVariable(name); }
    }

    /// <summary>A configuration section of the host's settings.</summary>
    public interface IConfigurationSection
    {
    }

    /// <summary>The open documents; one is active.</summary>
    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> m_docs = new List<Document>();

        public Document MdiActiveDocument { get; set; }

        /// <summary>Opens a drawing file as a document and makes it the active one.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(fileName, FileShare.ReadWrite, false, null);
            Document doc = new Document(this, db, forReadOnly);
            m_docs.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Remove(Document doc)
        {
            m_docs.Remove(doc);
            if (MdiActiveDocument == doc)
                MdiActiveDocument = m_docs.LastOrDefault();
        }

        public IEnumerator GetEnumerator() { return m_docs.ToList().GetEnumerator(); }
    }

    public class Document
    {
        private readonly DocumentCollection m_owner;
        private readonly List<string> m_input = new List<string>();

        internal Document(DocumentCollection owner, Database db, bool readOnly) { m_owner = owner; Database = db; IsReadOnly = readOnly; }

        public Database Database { get; }
        /// <summary>The drawing's file name.</summary>
        public string Name { get { return Database.Filename; } }
        public bool IsReadOnly { get; private set; }
        public int LockCount { get; internal set; }
        /// <summary>Text sent to the command line, not yet read by it.</summary>
        public IList<string> PendingInput { get { return m_input; } }

        public DocumentLock LockDocument() { return new DocumentLock(this); }

        /// <summary>Reopens a read-only document for writing.</summary>
        public void UpgradeDocOpen()
        {
            if (LockCount == 0)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.NotApplicable, "document not locked");
            IsReadOnly = false;
        }

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            m_input.Add(command);
        }

        /// <summary>Saves the drawing to a file and closes the document.</summary>
        public void CloseAndSave(string fileName)
        {
            if (IsReadOnly)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.NotApplicable, "document is read-only");
            Database.SaveAs(fileName, DwgVersion.Current);
            CloseAndDiscard();
        }

        public void CloseAndDiscard()
        {
            m_owner.Remove(this);
            Database.Dispose();
        }
    }

    public class DocumentLock : IDisposable
    {
        private Document m_doc;
        internal DocumentLock(Document doc) { m_doc = doc; doc.LockCount++; }

        public void Dispose()
        {
            if (m_doc != null)
                m_doc.LockCount--;
            m_doc = null;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class HostApplicationServices
    {
        /// <summary>The user's roamable settings folder, ending with a separator.</summary>
        public string RoamableRootFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PlantHost") + Path.DirectorySeparatorChar;
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A palette set: a tool window of the host (the data grid only imports this namespace).</summary>
    public class PaletteSet : System.Windows.Forms.Form
    {
    }
}
