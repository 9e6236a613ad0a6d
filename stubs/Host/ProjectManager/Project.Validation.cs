// Stand-in for the host's project manager (Autodesk.ProcessPower.ProjectManager), the parts the
// validation plug-in reads: the annotation offset distance of a part, the project's string table
// of class display names, and the project lock.
using System;
using System.Globalization;
using System.IO;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    public partial class Project
    {
        /// <summary>How far an annotation may sit from its target; kept in the part's settings (default 10).</summary>
        public float AnnotationOffsetDistance
        {
            get
            {
                float f;
                string s = GetSetting("AnnotationOffsetDistance");
                return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 10f;
            }
            set { SetSetting("AnnotationOffsetDistance", value.ToString(CultureInfo.InvariantCulture)); }
        }
    }

    public partial class PlantProject
    {
        public AppStringTableReader GetStringTableReader() { return new AppStringTableReader(this); }
    }

    /// <summary>Looks up the display names of the project's classes (the "DisplayName" attribute of a class table).</summary>
    public class AppStringTableReader
    {
        public enum StringTableType { User = 0, Application = 1 }

        private readonly PlantProject m_project;
        internal AppStringTableReader(PlantProject project) { m_project = project; }

        public bool FindLocalizedString(StringTableType type, string key, ref string value)
        {
            foreach (Project part in m_project.ProjectParts)
            {
                if (!part.Isloaded())
                    continue;
                PnPTable table = part.DataLinksManager.GetPnPDatabase().Tables[key];
                string s = table == null ? null : table.GetTableAttributeValue("DisplayName");
                if (!string.IsNullOrEmpty(s))
                {
                    value = s;
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Autodesk.ProcessPower.Common
{
    /// <summary>A lock on a project: a file beside the project file, held open until disposed.</summary>
    public sealed class FileLock : IDisposable
    {
        private FileStream m_stream;
        private readonly string m_path;

        private FileLock(FileStream stream, string path) { m_stream = stream; m_path = path; }

        /// <summary>Takes the lock, or returns null if someone holds it.</summary>
        public static FileLock TryTake(string path)
        {
            try { return new FileLock(new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose), path); }
            catch (IOException) { return null; }
        }

        public void Dispose()
        {
            if (m_stream == null)
                return;
            m_stream.Dispose();
            m_stream = null;
            if (File.Exists(m_path))
                File.Delete(m_path);
        }
    }
}

namespace Autodesk.ProcessPower.PnPCommonUIMgdCs
{
    using Autodesk.ProcessPower.Common;
    using Autodesk.ProcessPower.ProjectManager;

    public static class PnPCommonUtilClass
    {
        /// <summary>Takes the project's lock, trying a few times; null if it stays held.</summary>
        public static FileLock TryGetProjectLockWithRetry(IntPtr owner, PlantProject project)
        {
            string path = project.FileName + ".lock";
            for (int i = 0; i < 3; i++)
            {
                FileLock l = FileLock.TryTake(path);
                if (l != null)
                    return l;
                System.Threading.Thread.Sleep(100);
            }
            return null;
        }
    }
}
