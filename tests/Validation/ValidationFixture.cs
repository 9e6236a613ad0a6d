/*
 * Builds a throwaway Plant project in a temp folder and an in-memory drawing registered with the
 * data-links manager, so that validation tests can add linked objects and check the errors
 * reported. The constructor writes and loads Project.xml, makes it the current project, enlists
 * the drawing and keeps its drawing id and a default style. Tests add line segments and assets
 * linked to class rows with Line, Asset and Row, and join rows with Relate. Run then saves,
 * unenlists, opens and validates the drawing. Dispose clears the current project, closes it and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Styles;
using Xunit;

namespace Tests.Validation
{
    using Autodesk.ProcessPower.PnIDDwgValidation;

    /// <summary>The validation tests share the plug-in's singletons and the current project, so they run one at a time.</summary>
    [CollectionDefinition("Validation")]
    public class ValidationCollection { }

    /// <summary>
    /// A current project in a temp folder (the sample database's classes, one P&amp;ID drawing) and the
    /// drawing being built, enlisted with the part's data-links manager. Run saves it, opens it as the
    /// active document and validates it through the plug-in's registered rules.
    /// </summary>
    public sealed class ValidationFixture : IDisposable
    {
        /// <summary>
        /// The "N" Guid format is 32 hex digits with no hyphens, so each fixture gets its own
        /// folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "val" + Guid.NewGuid().ToString("N"));
        public readonly PlantProject Plant;
        public readonly Project Part;
        public readonly DataLinksManager Dlm;
        public readonly Database Db = new Database(true, true);
        public readonly string DwgFile;
        public readonly int DwgId;
        public readonly ObjectId Style;

        /// <summary>
        /// The settings text is pasted unescaped inside the Part element, ahead of the Drawing
        /// entry; the default empty string adds nothing.
        /// </summary>
        public ValidationFixture(string settings = "")
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Drawings"));
            Tests.DataLinks.DataLinksFixture.CopySampleSchema(Folder);
            // The fingerprint is set before Project.xml is written so that the Drawing entry's
            // Guid matches it. Run later selects the drawing to validate by this same value.
            Db.FingerprintGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
            File.WriteAllText(Path.Combine(Folder, "Project.xml"), "<PlantProject Name='T'><Part Name='PnId' Database='PnId.pnpdb.xml'>" + settings +
                "<Drawing Guid='" + Db.FingerprintGuid + "' Name='A' File='Drawings\\A.dwg.xml'/></Part></PlantProject>");
            Plant = PlantProject.LoadProject(Path.Combine(Folder, "Project.xml"), false, null, null);
            PlantApplication.CurrentProject = Plant;
            Part = Plant.ProjectPart("PnId");
            Dlm = Part.DataLinksManager;
            DwgFile = Part.Drawings[0].ResolvedFilePath;
            // Enlisting has to come before GetDrawingId and before any link is created on the
            // drawing's objects.
            Dlm.EnlistDrawing(Db, DwgFile, true);
            DwgId = Dlm.GetDrawingId(Db);
            Style = Db.AddDBObject(new AssetStyle { Name = "Default" });
        }

        public PpObjectId Pp(ObjectId id) { return new PpObjectId(DwgId, id.Handle.Value, 0); }

        /// <summary>Links the object to a new row of the class, with "Name=Value" properties.</summary>
        public int Row(ObjectId id, string cls, params string[] props)
        {
            // With no properties, a plain link is created instead of passing empty collections.
            if (props.Length == 0)
                return Dlm.CreateLink(id, cls);
            StringCollection names = new StringCollection(), values = new StringCollection();
            // Each property is split at '=' and only the first two pieces are used. "Tag=P-1"
            // gives name "Tag" and value "P-1", "A=b=c" gives value "b", and an entry without '='
            // throws IndexOutOfRangeException.
            names.AddRange(props.Select(p => p.Split('=')[0]).ToArray());
            values.AddRange(props.Select(p => p.Split('=')[1]).ToArray());
            return Dlm.CreateLinkSetProperties(id, cls, names, values);
        }

        public ObjectId Line(string cls, out int row, string props, params Point3d[] pts)
        {
            LineSegment l = new LineSegment { ClassName = cls };
            foreach (Point3d p in pts)
                l.AppendVertex(p);
            ObjectId id = Db.AddDBObject(l);
            // Properties are separated by ';' and empty entries are dropped, so "Size=2;Spec=CS"
            // gives two properties, while "" or ";;" gives none and falls back to a plain link.
            row = Row(id, cls, props.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            return id;
        }

        public ObjectId Asset(string cls, out int row, string props, Point3d pos, params Point3d[] attach)
        {
            // The class "Connectors" gets an OffPage object and every other class a plain Asset.
            // All assets use the default style made in the constructor.
            Asset a = cls == "Connectors" ? new OffPage() : new Asset();
            a.ClassName = cls;
            a.Position = pos;
            a.AttachmentPoints = new Point3dCollection(attach);
            a.StyleId = Style;
            ObjectId id = Db.AddDBObject(a);
            row = Row(id, cls, props.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            return id;
        }

        /// <summary>
        /// The cast is unchecked, so a wrong T throws InvalidCastException.
        /// </summary>
        public T Get<T>(ObjectId id) where T : DBObject { return (T)id.GetObject(OpenMode.ForWrite); }

        public void Relate(string type, string role1, int row1, string role2, int row2) { Dlm.Relate(type, role1, row1, role2, row2); }

        public static Point3d P(double x, double y) { return new Point3d(x, y, 0); }

        /// <summary>Saves the drawing, opens it as the active document and runs the given rules on it.</summary>
        public List<DrawingError> Run(params string[] ruleGuids)
        {
            // Saving comes before unenlisting and opening so that the file on disk holds
            // everything the test added.
            Db.SaveAs(DwgFile, DwgVersion.Current);
            Dlm.UnenlistDrawing(Db);
            Application.DocumentManager.Open(DwgFile, false);
            ValidationUtils.ReadSettings(ValidationSingleton.Manager);
            StringCollection dwgs = new StringCollection { Db.FingerprintGuid };
            StringCollection rules = new StringCollection();
            rules.AddRange(ruleGuids);
            // The rule set is a shared singleton, so it is cleared first to keep an earlier test's
            // drawing and rule pairs out of this run.
            ValidationSingleton.RuleSet.Clear();
            ValidationSingleton.RuleSet.AddDrawingRulePairs(dwgs, rules);
            // The test fails if the validation call itself returns false. Otherwise the manager's
            // errors are returned as DrawingError objects.
            Assert.True(ValidationUtils.doValidate(ValidationSingleton.Manager, dwgs, ValidationSingleton.RuleSet, false));
            return ValidationSingleton.Manager.Errors.Cast<DrawingError>().ToList();
        }

        public void Dispose()
        {
            PlantApplication.CurrentProject = null;
            Plant.Close();
            // Only IOException is ignored, for example a file still held open; any other exception
            // still propagates.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
