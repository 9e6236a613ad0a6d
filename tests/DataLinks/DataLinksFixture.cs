/*
 * Builds a throwaway plant project for data-link tests. The constructor makes a unique temp folder
 * and writes a schema-only database file and a one-part project file into it. It then loads the
 * project, takes the first part's manager and adds two entities to a fresh drawing database.
 * Dispose closes the project before it deletes the folder, so the project's files are released
 * first.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;

namespace Tests.DataLinks
{
    /// <summary>A project folder in a temp dir, with the sample database's classes, and a drawing of two entities.</summary>
    public sealed class DataLinksFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dl" + Guid.NewGuid().ToString("N"));
        public readonly PlantProject Project;
        public readonly DataLinksManager Dlm;
        public readonly Database Db = new Database(true, true);
        public readonly ObjectId A, B;

        public DataLinksFixture()
        {
            Directory.CreateDirectory(Folder);
            CopySampleSchema(Folder);
            // The part's Database attribute names the file that CopySampleSchema has just written,
            // so that copy must come first.
            File.WriteAllText(Path.Combine(Folder, "Project.xml"), "<PlantProject Name='T'><Part Name='PnId' Database='PnId.pnpdb.xml'/></PlantProject>");
            Project = PlantProject.LoadProject(Path.Combine(Folder, "Project.xml"), false, null, null);
            Dlm = Project.ProjectParts[0].DataLinksManager;
            Db.Title = "T1";
            A = Db.AddDBObject(new Entity());
            B = Db.AddDBObject(new Entity());
        }

        public static string RepoRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up the parent folders from the test binaries until one of them contains a
            // sample directory.
            while (!Directory.Exists(Path.Combine(d, "sample")))
                d = Path.GetDirectoryName(d);
            return d;
        }

        /// <summary>The sample database's classes and relationship types, without its rows, as the folder's PnId.pnpdb.xml.</summary>
        public static void CopySampleSchema(string folder)
        {
            XDocument d = XDocument.Load(Path.Combine(RepoRoot(), "sample", "PnId.pnpdb.xml"));
            // Drops the data rows and relationship instances, so each test starts with classes and
            // relationship types but no content.
            d.Root.Elements().Where(e => e.Name == "Row" || e.Name == "Relationship").Remove();
            d.Save(Path.Combine(folder, "PnId.pnpdb.xml"));
        }

        /// <summary>
        /// Shorthand that links an entity to a new row of the given class and returns that row's
        /// id.
        /// </summary>
        public int Row(ObjectId id, string cls) { return Dlm.CreateLink(id, cls); }

        public void Dispose()
        {
            Project.Close();
            Directory.Delete(Folder, true);
        }
    }
}
