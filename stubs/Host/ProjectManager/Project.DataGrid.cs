// Stand-in for the host's project manager (Autodesk.ProcessPower.ProjectManager), the members the data
// grid calls: column display names, project items by row id, related files, the project's document
// service (check-out and check-in of drawings) and file associations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
    public partial class Project
    {
        /// <summary>
        /// The name a column is shown under: the class's "DisplayName.{column}" attribute (looked up
        /// through its base classes), else the column name. A name the class does not know comes back as is.
        /// </summary>
        public string GetUniqueColumnDisplayName(string tableName, string columnName)
        {
            PnPDatabase db = DataLinksManager?.GetPnPDatabase();
            for (PnPTable t = db?.Tables[tableName]; t != null; t = t.BaseTable)
            {
                string v = t.GetTableAttributeValue("DisplayName." + columnName);
                if (!string.IsNullOrEmpty(v))
                    return v;
            }
            return columnName;
        }

        /// <summary>The project item a database row stands for: the project drawing whose row (in the data links'
        /// PnPDrawings table, by its Guid) has that id.</summary>
        public object FindProjectItem(int rowId)
        {
            PnPRow row = DataLinksManager?.GetPnPDatabase().GetRow(rowId);
            if (row == null || !row.Table.IsKindOf("PnPDrawings"))
                return null;
            return GetDwgFile(row["Guid"] as string);
        }

        /// <summary>
        /// The files a drawing refers to: its &lt;Drawing&gt; element's &lt;Xref File Name Attach Nested/&gt;
        /// children in the project file, each with its file, its name in the drawing, and the attach and nested flags.
        /// </summary>
        public List<Tuple<PnPProjectFile, string, bool, bool>> SelectRelatedProjectFiles(PnPProjectDrawing dwg)
        {
            List<Tuple<PnPProjectFile, string, bool, bool>> files = new List<Tuple<PnPProjectFile, string, bool, bool>>();
            XElement de = m_xml.Elements("Drawing").FirstOrDefault(d => string.Equals((string)d.Attribute("Guid"), dwg.Guid, StringComparison.OrdinalIgnoreCase));
            if (de == null)
                return files;
            foreach (XElement x in de.Elements("Xref"))
            {
                string file = (string)x.Attribute("File");
                PnPProjectFile f = m_drawings.FirstOrDefault(d => string.Equals(d.RelativeFileName, file, StringComparison.OrdinalIgnoreCase))
                    ?? new PnPProjectFile { Name = Path.GetFileNameWithoutExtension(file), RelativeFileName = file, OwnerProject = this };
                files.Add(Tuple.Create(f, (string)x.Attribute("Name") ?? f.Name, (bool?)x.Attribute("Attach") ?? true, (bool?)x.Attribute("Nested") ?? false));
            }
            return files;
        }
    }

    public partial class PlantProject
    {
        private DocumentServer m_docService;
        private bool m_docServiceRead;

        /// <summary>The project's document service, named by the project file's DocumentService attribute; null without one.</summary>
        public DocumentServer DocumentService
        {
            get
            {
                if (!m_docServiceRead)
                {
                    string name = (string)XDocument.Load(FileName).Root.Attribute("DocumentService");
                    m_docService = string.IsNullOrEmpty(name) ? null : new DocumentServer(name);
                    m_docServiceRead = true;
                }
                return m_docService;
            }
        }
    }

    /// <summary>A file's state in the document service.</summary>
    public class DocFile
    {
        public DocFile(string guid) { Guid = guid; }
        public string Guid { get; }
        public bool CheckedOut { get { return CheckedOutBy != null; } }
        public string CheckedOutBy { get; set; }
    }

    public class NotifyDocumentActivityProgressEventArgs : EventArgs
    {
        public NotifyDocumentActivityProgressEventArgs(string documentName) { DocumentName = documentName; }
        public string DocumentName { get; }
    }

    public delegate void NotifyDocumentActivityProgressEventHandler(object sender, NotifyDocumentActivityProgressEventArgs args);

    /// <summary>A file that goes with a checked-in drawing (an xref), and how it is attached.</summary>
    public class ProjectFileAssociation
    {
        public ProjectFileAssociation(PnPProjectDrawing drawing, PnPProjectFile file, string name) { Drawing = drawing; File = file; Name = name; }
        public PnPProjectDrawing Drawing { get; }
        public PnPProjectFile File { get; }
        public string Name { get; }
        public bool IsXrefAttach { get; set; }
        public bool IsXrefNested { get; set; }
    }

    /// <summary>
    /// A document-control service: files under its control are checked out by one user at a time
    /// and checked back in. It keeps its state in memory for the session.
    /// </summary>
    public class DocumentServer
    {
        private readonly Dictionary<string, DocFile> m_files = new Dictionary<string, DocFile>(StringComparer.OrdinalIgnoreCase);

        public DocumentServer(string name) { Name = name; UserName = Environment.UserName; }

        public string Name { get; }
        public string UserName { get; set; }
        public bool SignedIn { get; set; }

        public event NotifyDocumentActivityProgressEventHandler DocProgressEventHandler;

        /// <summary>Puts a file under the service's control, checked in.</summary>
        public void AddFile(PnPProjectFile f) { m_files[f.Guid] = new DocFile(f.Guid); }

        public bool IsUnderDocumentControl(PnPProjectFile f) { return f != null && m_files.ContainsKey(f.Guid); }

        public DocFile GetDocFile(PnPProjectFile f)
        {
            DocFile d;
            return f != null && m_files.TryGetValue(f.Guid, out d) ? d : null;
        }

        public bool CheckedOutByMe(PnPProjectFile f)
        {
            DocFile d = GetDocFile(f);
            return d != null && string.Equals(d.CheckedOutBy, UserName, StringComparison.OrdinalIgnoreCase);
        }

        public void CheckOut(PnPProjectFile f, string comment, bool getLatest, object options, ref PnPSyncConflicts conflicts)
        {
            DocFile d = RequireFile(f);
            if (d.CheckedOut && !CheckedOutByMe(f))
                throw new InvalidOperationException(f.Name + " is checked out by " + d.CheckedOutBy);
            DocProgressEventHandler?.Invoke(this, new NotifyDocumentActivityProgressEventArgs(f.Name));
            d.CheckedOutBy = UserName;
        }

        public void CheckIn(PnPProjectFile f, string comment, bool keepCheckedOut, object options, List<ProjectFileAssociation> associations, ref PnPSyncConflicts conflicts)
        {
            DocFile d = RequireFile(f);
            if (!CheckedOutByMe(f))
                throw new InvalidOperationException(f.Name + " is not checked out by " + UserName);
            DocProgressEventHandler?.Invoke(this, new NotifyDocumentActivityProgressEventArgs(f.Name));
            if (!keepCheckedOut)
                d.CheckedOutBy = null;
        }

        private DocFile RequireFile(PnPProjectFile f)
        {
            if (!SignedIn)
                throw new InvalidOperationException("not signed in to " + Name);
            DocFile d = GetDocFile(f);
            if (d == null)
                throw new InvalidOperationException(f?.Name + " is not under document control");
            return d;
        }
    }
}
