// Stand-in for the CAD host's application services (Autodesk.AutoCAD.ApplicationServices and .Core):
// the application with its documents, system variables, dialogs and user configuration; documents with
// their database, editor, lock and command line. A command typed or sent to a document runs when the
// host processes input (DocumentCollection.ExecutePendingInput): ZOOM and QSAVE are built in, other names go to
// the host's command dispatcher.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    using Autodesk.AutoCAD.Windows;

    public static partial class Application
    {
        private static readonly Dictionary<string, object> s_variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "BLOCKEDITOR", (short)0 },
            { "VALIDATESUMMARYSTATE", (short)0 },
            { "CMDACTIVE", (short)0 },
            { "PLANTP360AUTOCHECKIN", (short)0 },
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();

        /// <summary>The host's main window; the start program sets its form here.</summary>
        public static HostWindow MainWindow { get; } = new HostWindow();

        /// <summary>True while no command runs in any document.</summary>
        public static bool IsQuiescent { get { return DocumentManager.All(d => d.Editor.IsQuiescent); } }

        /// <summary>Reads a system variable. DBMOD is 1 while the active drawing differs from its file; an unknown name throws InvalidInput.</summary>
        public static object GetSystemVariable(string name)
        {
            if (string.Equals(name, "DBMOD", StringComparison.OrdinalIgnoreCase))
                return (short)(DocumentManager.MdiActiveDocument != null && DocumentManager.MdiActiveDocument.IsModified ? 1 : 0);
            if (string.Equals(name, "CMDACTIVE", StringComparison.OrdinalIgnoreCase))
                return (short)(IsQuiescent ? 0 : 1);
            object value;
            if (!s_variables.TryGetValue(name, out value))
                throw new Exception(ErrorStatus.InvalidInput, name);
            return value;
        }

        /// <summary>Sets a system variable, keeping the type it has (numbers are stored as short).</summary>
        public static void SetSystemVariable(string name, object value)
        {
            object old;
            if (s_variables.TryGetValue(name, out old) && old is short)
                value = Convert.ToInt16(value, CultureInfo.InvariantCulture);
            s_variables[name] = value;
        }

        public static void ShowAlertDialog(string message)
        {
            MessageBox.Show(MainWindow.Form, message, MainWindow.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        public static DialogResult ShowModalDialog(Form formToShow)
        {
            return ShowModalDialog(MainWindow.Form, formToShow);
        }

        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow)
        {
            if (formToShow.StartPosition == FormStartPosition.CenterParent && owner == null)
                formToShow.StartPosition = FormStartPosition.CenterScreen;
            return owner == null ? formToShow.ShowDialog() : formToShow.ShowDialog(owner);
        }

        public static void ShowModelessDialog(Form formToShow)
        {
            ShowModelessDialog(MainWindow.Form, formToShow);
        }

        public static void ShowModelessDialog(IWin32Window owner, Form formToShow)
        {
            if (owner == null)
                formToShow.Show();
            else
                formToShow.Show(owner);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    using Autodesk.AutoCAD.Windows;
    using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

    /// <summary>The application as the UI side sees it: the same documents, variables and dialogs as Core.Application.</summary>
    public static partial class Application
    {
        public static DocumentCollection DocumentManager { get { return CoreApplication.DocumentManager; } }
        public static UserConfigurationManager UserConfigurationManager { get { return CoreApplication.UserConfigurationManager; } }
        public static HostWindow MainWindow { get { return CoreApplication.MainWindow; } }
        public static bool IsQuiescent { get { return CoreApplication.IsQuiescent; } }
        public static object GetSystemVariable(string name) { return CoreApplication.GetSystemVariable(name); }
        public static void SetSystemVariable(string name, object value) { CoreApplication.SetSystemVariable(name, value); }
        public static void ShowAlertDialog(string message) { CoreApplication.ShowAlertDialog(message); }
        public static DialogResult ShowModalDialog(Form formToShow) { return CoreApplication.ShowModalDialog(formToShow); }
        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow) { return CoreApplication.ShowModalDialog(owner, formToShow); }
        public static void ShowModelessDialog(Form formToShow) { CoreApplication.ShowModelessDialog(formToShow); }
        public static void ShowModelessDialog(IWin32Window owner, Form formToShow) { CoreApplication.ShowModelessDialog(owner, formToShow); }
    }

    public enum DocumentLockMode { NotLocked = 0, Write = 4, ProtectedAutoWrite = 20, Read = 32, ExclusiveWrite = 64, AutoWrite = 8 }

    /// <summary>A lock on a document, held until disposed; locks nest.</summary>
    public class DocumentLock : IDisposable
    {
        private Document m_document;

        internal DocumentLock(Document document, DocumentLockMode mode)
        {
            m_document = document;
            Mode = mode;
            document.LockCount++;
        }

        public DocumentLockMode Mode { get; }

        public void Dispose()
        {
            if (m_document == null)
                return;
            m_document.LockCount--;
            m_document = null;
        }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentDestroyedEventArgs : EventArgs
    {
        public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    /// <summary>A drawing open in the host, with its editor and command line.</summary>
    public partial class Document
    {
        private string m_input = "";
        private string m_savedContent;

        internal Document(Database database, bool readOnly)
        {
            Database = database;
            IsReadOnly = readOnly;
            Editor = new Editor(this);
            Window = new HostWindow { Title = Path.GetFileName(database.Filename) };
            m_savedContent = database.ContentSnapshot();
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public HostWindow Window { get; }
        /// <summary>The drawing's full file name.</summary>
        public string Name { get { return Database.Filename; } }
        public bool IsReadOnly { get; private set; }
        public bool IsActive { get { return CoreApplicationDocs.MdiActiveDocument == this; } }
        internal int LockCount { get; set; }
        /// <summary>The name of the command running, or null.</summary>
        public string CommandInProgress { get; private set; }
        /// <summary>True while the drawing differs from its file.</summary>
        public bool IsModified { get { return Database.ContentSnapshot() != m_savedContent; } }
        /// <summary>The view's window in drawing coordinates, as the last ZOOM set it (null before any zoom).</summary>
        public Extents3d? ZoomWindow { get; private set; }
        /// <summary>The drawing's highlighted entities.</summary>
        public IList<ObjectId> HighlightedObjects { get { return Database.Objects.OfType<Entity>().Where(e => e.IsHighlighted).Select(e => e.ObjectId).ToList(); } }

        private static DocumentCollection CoreApplicationDocs { get { return Core.Application.DocumentManager; } }

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;

        public DocumentLock LockDocument()
        {
            return new DocumentLock(this, DocumentLockMode.Write);
        }

        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails)
        {
            return new DocumentLock(this, lockMode);
        }

        /// <summary>Makes a read-only document writable; throws InvalidInput while another user holds the drawing or its file is read-only.</summary>
        public void UpgradeDocOpen()
        {
            if (!IsReadOnly)
                return;
            string reason = DocumentCollection.WhyNotWritable(Name);
            if (reason != null)
                throw new Exception(ErrorStatus.InvalidInput, reason);
            IsReadOnly = false;
        }

        /// <summary>Queues text for the document's command line. Ctrl+C (\u0003) drops the input queued before it.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (activate && CoreApplicationDocs.MdiActiveDocument != this)
                CoreApplicationDocs.MdiActiveDocument = this;
            int cancel = command.LastIndexOf('\u0003');
            if (cancel >= 0)
            {
                m_input = "";
                command = command.Substring(cancel + 1);
            }
            m_input += command;
        }

        /// <summary>Runs the complete lines (or space-ended words) queued on the command line.</summary>
        internal void ExecutePendingInput()
        {
            if (CommandInProgress != null)
                return;
            int end = m_input.LastIndexOfAny(new[] { '\n', '\r', ' ' });
            if (end < 0)
                return;
            string text = m_input.Substring(0, end + 1);
            m_input = m_input.Substring(end + 1);
            string[] words = text.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int k = 0;
            while (k < words.Length)
                k = RunCommand(words, k);
        }

        /// <summary>Runs the command at words[k] with the arguments it takes; returns the index after them.</summary>
        private int RunCommand(string[] words, int k)
        {
            string name = words[k].TrimStart('_', '.').ToUpperInvariant();
            k++;
            CommandInProgress = name;
            CommandWillStart?.Invoke(this, new CommandEventArgs(name));
            bool ok = true;
            try
            {
                if (name == "ZOOM")
                    k = Zoom(words, k);
                else if (name == "QSAVE")
                    Save();
                else if (!CoreApplicationDocs.DispatchCommand(this, name))
                {
                    Editor.WriteMessage("\nUnknown command \"" + name + "\".\n");
                    ok = false;
                }
            }
            catch (System.Exception ex)
            {
                Editor.WriteMessage("\n" + name + ": " + ex.Message + "\n");
                ok = false;
            }
            finally
            {
                CommandInProgress = null;
            }
            if (ok)
                CommandEnded?.Invoke(this, new CommandEventArgs(name));
            else
                CommandCancelled?.Invoke(this, new CommandEventArgs(name));
            return k;
        }

        /// <summary>ZOOM W x,y[,z] x,y[,z] sets the view window; ZOOM E zooms to the drawing's extents.</summary>
        private int Zoom(string[] words, int k)
        {
            string option = k < words.Length ? words[k].TrimStart('_').ToUpperInvariant() : "";
            if (option == "W" && k + 2 < words.Length)
            {
                Point3d a = ParsePoint(words[k + 1]), b = ParsePoint(words[k + 2]);
                ZoomWindow = new Extents3d(new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), 0), new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), 0));
                return k + 3;
            }
            if (option == "E")
            {
                Extents3d? ext = null;
                foreach (Entity e in Database.Objects.OfType<Entity>())
                {
                    try
                    {
                        Extents3d x = e.GeometricExtents;
                        if (ext == null)
                            ext = x;
                        else
                        {
                            Extents3d sum = ext.Value;
                            sum.AddExtents(x);
                            ext = sum;
                        }
                    }
                    catch (Exception) { }
                }
                ZoomWindow = ext;
                return k + 1;
            }
            throw new Exception(ErrorStatus.InvalidInput, "ZOOM " + option);
        }

        /// <summary>QSAVE writes the drawing to its file; a read-only document cannot be saved.</summary>
        private void Save()
        {
            if (IsReadOnly)
                throw new Exception(ErrorStatus.InvalidInput, Name + " is read-only");
            Database.SaveAs(Name, DwgVersion.Current);
            m_savedContent = Database.ContentSnapshot();
        }

        private static Point3d ParsePoint(string s)
        {
            double[] v = s.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(v[0], v.Length > 1 ? v[1] : 0, v.Length > 2 ? v[2] : 0);
        }

        /// <summary>Closes the document without saving.</summary>
        public void CloseAndDiscard()
        {
            CoreApplicationDocs.Close(this);
        }

        /// <summary>Saves the drawing to its file and closes the document.</summary>
        public void CloseAndSave(string fileName)
        {
            Database.SaveAs(fileName, DwgVersion.Current);
            m_savedContent = Database.ContentSnapshot();
            CoreApplicationDocs.Close(this);
        }
    }

    /// <summary>The open documents, the active one, and the host's command dispatch.</summary>
    public partial class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> m_docs = new List<Document>();
        private Document m_active;

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;
        public event DocumentDestroyedEventHandler DocumentDestroyed;
        public event DocumentCollectionEventHandler DocumentActivated;

        /// <summary>The host's command dispatcher: runs a command by name for a document, false if there is no such command.</summary>
        public Func<Document, string, bool> CommandDispatcher { get; set; }

        public int Count { get { return m_docs.Count; } }
        public bool DocumentActivationEnabled { get; set; } = true;

        public Document MdiActiveDocument
        {
            get { return m_active; }
            set
            {
                if (m_active == value)
                    return;
                if (value != null && !m_docs.Contains(value))
                    throw new Exception(ErrorStatus.InvalidInput);
                m_active = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
                if (value != null)
                    DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        /// <summary>Opens a drawing file as the active document; one another user holds, or a read-only file, opens read-only.</summary>
        public Document Open(string fileName)
        {
            string path = Path.GetFullPath(fileName);
            return Open(fileName, File.Exists(path) && WhyNotWritable(path) != null);
        }

        /// <summary>Opens a drawing file as the active document. Opening for write fails while another user's .dwl lock file or a read-only file says it is in use.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            string path = Path.GetFullPath(fileName);
            if (!File.Exists(path))
                throw new Exception(ErrorStatus.FileNotFound, fileName);
            if (!forReadOnly)
            {
                string reason = WhyNotWritable(path);
                if (reason != null)
                    throw new Exception(ErrorStatus.InvalidInput, reason);
            }
            Database db = new Database(false, false);
            db.ReadDwgFile(path, forReadOnly ? FileShare.ReadWrite : FileShare.Read, false, null);
            Document doc = new Document(db, forReadOnly);
            m_docs.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>Null if the drawing may be opened for write, else why not.</summary>
        internal static string WhyNotWritable(string path)
        {
            string lockFile = Path.ChangeExtension(path, ".dwl");
            if (File.Exists(lockFile))
            {
                string user = File.ReadLines(lockFile).FirstOrDefault()?.Trim() ?? "";
                if (!string.Equals(user, Environment.UserName, StringComparison.OrdinalIgnoreCase))
                    return path + " is in use by " + user;
            }
            if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
                return path + " is read-only";
            return null;
        }

        public Document GetDocument(Database db)
        {
            return m_docs.FirstOrDefault(d => d.Database == db);
        }

        internal void Close(Document doc)
        {
            if (!m_docs.Contains(doc))
                return;
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            string name = doc.Name;
            m_docs.Remove(doc);
            if (m_active == doc)
                MdiActiveDocument = m_docs.LastOrDefault();
            doc.Database.Dispose();
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(name));
        }

        /// <summary>Runs the input queued on every document's command line (the host calls this when idle).</summary>
        public void ExecutePendingInput()
        {
            foreach (Document d in m_docs.ToList())
                d.ExecutePendingInput();
        }

        internal bool DispatchCommand(Document doc, string name)
        {
            return CommandDispatcher != null && CommandDispatcher(doc, name);
        }

        public IEnumerator<Document> GetEnumerator() { return m_docs.ToList().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// The user's settings, kept in UserConfiguration.xml in the roamable root folder:
    /// a tree of named sections holding named string properties.
    /// </summary>
    public class UserConfigurationManager
    {
        internal string FileName { get { return Path.Combine(HostApplicationServices.Current.RoamableRootFolder, "UserConfiguration.xml"); } }

        /// <summary>The section of a dialog, named after its class.</summary>
        public IConfigurationSection OpenDialogSection(object dialog)
        {
            return OpenSection("Dialogs/" + dialog.GetType().FullName);
        }

        public IConfigurationSection OpenGlobalSection()
        {
            return OpenSection("Global");
        }

        private IConfigurationSection OpenSection(string path)
        {
            XDocument doc = File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("Configuration"));
            XElement e = doc.Root;
            foreach (string name in path.Split('/'))
                e = ConfigurationSection.Child(e, name, true);
            return new ConfigurationSection(this, doc, e);
        }
    }

    public interface IConfigurationSection : IDisposable
    {
        bool ContainsSubsection(string name);
        IConfigurationSection OpenSubsection(string name);
        IConfigurationSection CreateSubsection(string name);
        void DeleteSubsection(string name);
        object ReadProperty(string name, object defaultValue);
        void WriteProperty(string name, object value);
    }

    /// <summary>A section of the user configuration; changes are written to the file when the outermost section is disposed.</summary>
    internal class ConfigurationSection : IConfigurationSection
    {
        private readonly UserConfigurationManager m_owner;
        private readonly XDocument m_doc;
        private readonly XElement m_element;
        private readonly ConfigurationSection m_parent;
        private bool m_changed;

        internal ConfigurationSection(UserConfigurationManager owner, XDocument doc, XElement element, ConfigurationSection parent = null)
        {
            m_owner = owner;
            m_doc = doc;
            m_element = element;
            m_parent = parent;
        }

        internal static XElement Child(XElement e, string name, bool create)
        {
            XElement c = e.Elements("Section").FirstOrDefault(s => (string)s.Attribute("Name") == name);
            if (c == null && create)
                e.Add(c = new XElement("Section", new XAttribute("Name", name)));
            return c;
        }

        public bool ContainsSubsection(string name) { return Child(m_element, name, false) != null; }

        public IConfigurationSection OpenSubsection(string name)
        {
            XElement c = Child(m_element, name, false);
            if (c == null)
                throw new Exception(ErrorStatus.KeyNotFound, name);
            return new ConfigurationSection(m_owner, m_doc, c, this);
        }

        public IConfigurationSection CreateSubsection(string name)
        {
            MarkChanged();
            return new ConfigurationSection(m_owner, m_doc, Child(m_element, name, true), this);
        }

        public void DeleteSubsection(string name)
        {
            Child(m_element, name, false)?.Remove();
            MarkChanged();
        }

        public object ReadProperty(string name, object defaultValue)
        {
            XElement p = m_element.Elements("Property").FirstOrDefault(x => (string)x.Attribute("Name") == name);
            return p == null ? defaultValue : (string)p.Attribute("Value");
        }

        public void WriteProperty(string name, object value)
        {
            m_element.Elements("Property").Where(x => (string)x.Attribute("Name") == name).Remove();
            m_element.Add(new XElement("Property", new XAttribute("Name", name), new XAttribute("Value", Convert.ToString(value, CultureInfo.InvariantCulture) ?? "")));
            MarkChanged();
        }

        private void MarkChanged()
        {
            for (ConfigurationSection s = this; s != null; s = s.m_parent)
                s.m_changed = true;
        }

        public void Dispose()
        {
            if (m_parent != null || !m_changed)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(m_owner.FileName));
            m_doc.Save(m_owner.FileName);
            m_changed = false;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        /// <summary>The drawing's content as its file would hold it, to tell whether it has changed.</summary>
        internal string ContentSnapshot()
        {
            XElement root = new XElement("Drawing", new XAttribute("FingerprintGuid", FingerprintGuid ?? ""), new XAttribute("Title", Title ?? ""));
            foreach (DBObject o in Objects)
            {
                XElement e = new XElement(o.GetType().Name, new XAttribute("Handle", o.Handle.ToString()));
                o.WriteXml(e);
                root.Add(e);
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }
    }
}
