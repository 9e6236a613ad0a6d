// Stand-in for the host's project manager (Autodesk.ProcessPower.ProjectManager, .PlantInstance):
// a plant project read from a project folder (see README), its parts with their databases,
// drawings and settings, and the data-links manager of each part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    public partial class PlantProject
    {
        private readonly List<Project> m_parts = new List<Project>();

        /// <summary>Reads &lt;PlantProject Name&gt; with its &lt;Part Name Database&gt; elements from a project file.</summary>
        public static PlantProject LoadProject(string projectFile, bool readOnly, string user, string password)
        {
            PlantProject p = new PlantProject();
            p.FileName = Path.GetFullPath(projectFile);
            XElement root = XDocument.Load(projectFile).Root;
            p.Name = (string)root.Attribute("Name") ?? Path.GetFileNameWithoutExtension(projectFile);
            foreach (XElement pe in root.Elements("Part"))
                p.m_parts.Add(new Project(p, pe));
            return p;
        }

        public string Name { get; private set; }
        public string FileName { get; private set; }
        public string ProjectDirectory { get { return Path.GetDirectoryName(FileName); } }
        public IList<Project> ProjectParts { get { return m_parts; } }

        public Project ProjectPart(string partName)
        {
            return m_parts.FirstOrDefault(p => string.Equals(p.PartName, partName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Writes the project file back, with each part's settings and drawings.</summary>
        public void Save()
        {
            new XDocument(new XElement("PlantProject", new XAttribute("Name", Name), m_parts.Select(p => p.ToXml()))).Save(FileName);
        }

        public void Close()
        {
            foreach (Project p in m_parts)
                p.Unload();
        }
    }

    public class PnPProjectFile : PnPProjectItem
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        /// <summary>The file's path relative to the project folder, as the project file holds it.</summary>
        public string RelativeFileName { get; set; }
        public Project OwnerProject { get; internal set; }
        public string ResolvedFilePath { get { return Path.GetFullPath(Path.Combine(OwnerProject.OwnerPlantProject.ProjectDirectory, RelativeFileName.Replace('\\', Path.DirectorySeparatorChar))); } }
    }

    public class PnPProjectDrawing : PnPProjectFile
    {
        /// <summary>The drawing's fingerprint guid.</summary>
        public string DrawingGuid { get { return Guid; } }
    }

    /// <summary>A project part (P&amp;ID, piping, ...): its database, drawings, settings and data-links manager.</summary>
    public partial class Project
    {
        private readonly XElement m_xml;
        private readonly List<PnPProjectDrawing> m_drawings = new List<PnPProjectDrawing>();
        private readonly Dictionary<string, string> m_settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private DataLinksManager m_dlm;

        internal Project(PlantProject owner, XElement xml)
        {
            OwnerPlantProject = owner;
            m_xml = xml;
            PartName = (string)xml.Attribute("Name");
            DatabaseFile = (string)xml.Attribute("Database");
            foreach (XElement s in xml.Elements("Setting"))
                m_settings[(string)s.Attribute("Name")] = (string)s.Attribute("Value");
            foreach (XElement d in xml.Elements("Drawing"))
                m_drawings.Add(new PnPProjectDrawing { Guid = (string)d.Attribute("Guid"), Name = (string)d.Attribute("Name") ?? Path.GetFileNameWithoutExtension((string)d.Attribute("File")), RelativeFileName = (string)d.Attribute("File"), OwnerProject = this });
        }

        public PlantProject OwnerPlantProject { get; }
        public string PartName { get; }
        public string Name { get { return PartName; } }
        public string ProjectName { get { return OwnerPlantProject.Name; } }
        /// <summary>The project file; files of the part (such as saved error lists) sit beside it.</summary>
        public string ProjectXmlFile { get { return OwnerPlantProject.FileName; } }
        public string DatabaseFile { get; }
        public IList<PnPProjectDrawing> Drawings { get { return m_drawings; } }

        public bool Isloaded() { return m_dlm != null; }

        /// <summary>The part's data-links manager over its project database, opened on first use.</summary>
        public DataLinksManager DataLinksManager
        {
            get
            {
                if (m_dlm == null && !string.IsNullOrEmpty(DatabaseFile))
                    m_dlm = DataLinksNative.CreateManagedManager(PnPDatabase.Open(Path.Combine(OwnerPlantProject.ProjectDirectory, DatabaseFile)), PartName);
                return m_dlm;
            }
        }

        public PnPProjectDrawing GetDwgFile(string drawingGuid)
        {
            return m_drawings.FirstOrDefault(d => string.Equals(d.Guid, drawingGuid, StringComparison.OrdinalIgnoreCase));
        }

        public PnPProjectDrawing AddDrawing(string drawingGuid, string relativeFileName)
        {
            PnPProjectDrawing d = new PnPProjectDrawing { Guid = drawingGuid, Name = Path.GetFileNameWithoutExtension(relativeFileName), RelativeFileName = relativeFileName, OwnerProject = this };
            m_drawings.Add(d);
            return d;
        }

        public string GetSetting(string name)
        {
            string v;
            return m_settings.TryGetValue(name, out v) ? v : null;
        }

        public void SetSetting(string name, string value) { m_settings[name] = value; }

        /// <summary>Saves the part's settings and drawing list to the project file, and its database.</summary>
        public void Save()
        {
            OwnerPlantProject.Save();
            if (m_dlm != null)
                m_dlm.GetPnPDatabase().Save();
        }

        internal XElement ToXml()
        {
            return new XElement("Part", new XAttribute("Name", PartName), DatabaseFile != null ? new XAttribute("Database", DatabaseFile) : null,
                m_settings.Select(s => new XElement("Setting", new XAttribute("Name", s.Key), new XAttribute("Value", s.Value ?? ""))),
                m_drawings.Select(d => new XElement("Drawing", new XAttribute("Guid", d.Guid), new XAttribute("Name", d.Name ?? ""), new XAttribute("File", d.RelativeFileName))));
        }

        internal void Unload()
        {
            if (m_dlm != null)
                m_dlm.Dispose();
            m_dlm = null;
        }
    }
}

namespace Autodesk.ProcessPower.PlantInstance
{
    using Autodesk.ProcessPower.ProjectManager;

    public static partial class PlantApplication
    {
        public static PlantProject CurrentProject { get; set; }

        public static Project ProjectPart(string partName)
        {
            return CurrentProject?.ProjectPart(partName);
        }
    }
}
