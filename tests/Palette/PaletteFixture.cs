/*
 * Sets up a current plant project with two drawings for driving the validation palette. The
 * constructor writes the schema and project files and loads the project as current. It builds each
 * drawing by enlisting a new database under the drawing's path, filling it, saving it and
 * unenlisting it, and then opens drawing A as a document. Static helpers read the palette's
 * private fields by reflection, print the tree as indented text, list the visible grid rows, find
 * nodes by text prefix and close modal windows that an action shows. Dispose closes every document
 * before it clears the current project, closes the project and deletes the folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Styles;

namespace Tests.Palette
{
    using Autodesk.ProcessPower.PnIDDwgValidation;

    /// <summary>
    /// A current project in a temp folder with two drawings. A: a plain line on layer 0 and a circle on
    /// a locked layer (primitives, erasable), pipeline L-1 with two open ends, pump P-1 joined to nothing.
    /// B: pipeline L-2 with two open ends. A is the active document; Validate runs VALIDATE as the
    /// start program does, which shows the summary palette; the palette's controls and handlers are
    /// reached by name.
    /// </summary>
    public sealed class PaletteFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pal" + Guid.NewGuid().ToString("N"));
        public readonly PlantProject Plant;
        public readonly Project Part;
        public readonly string[] Files = new string[2], Guids = new string[2];
        public ObjectId PlainLine, LockedCircle, L1, Pump;
        public readonly Document DocA;

        public PaletteFixture()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Drawings"));
            Tests.DataLinks.DataLinksFixture.CopySampleSchema(Folder);
            for (int i = 0; i < 2; i++)
                Guids[i] = Guid.NewGuid().ToString("B").ToUpperInvariant();
            File.WriteAllText(Path.Combine(Folder, "Project.xml"), "<PlantProject Name='Pal'><Part Name='PnId' Database='PnId.pnpdb.xml'>" +
                "<Drawing Guid='" + Guids[0] + "' Name='A' File='Drawings\\A.dwg.xml'/><Drawing Guid='" + Guids[1] + "' Name='B' File='Drawings\\B.dwg.xml'/></Part></PlantProject>");
            Plant = PlantProject.LoadProject(Path.Combine(Folder, "Project.xml"), false, null, null);
            PlantApplication.CurrentProject = Plant;
            Part = Plant.ProjectPart("PnId");
            Files[0] = Drawing(0, db =>
            {
                // The layer must exist before the circle is placed on it by name.
                db.AddDBObject(new LayerTableRecord { Name = "Locked", IsLocked = true });
                PlainLine = db.AddDBObject(new Line(P(100, 0), P(110, 0)));
                LockedCircle = db.AddDBObject(new Circle(P(100, 50), new Vector3d(0, 0, 1), 2) { Layer = "Locked" });
                L1 = Pipe(db, "L-1", P(0, 0), P(20, 0));
                Pump = db.AddDBObject(new Asset { ClassName = "Equipment", Position = P(50, 50), StyleId = db.AddDBObject(new AssetStyle { Name = "Default" }) });
                // Gives the pump an Equipment row; nothing is connected to it.
                Part.DataLinksManager.CreateLink(Pump, "Equipment");
            });
            Files[1] = Drawing(1, db => Pipe(db, "L-2", P(0, 0), P(30, 0)));
            DocA = Application.DocumentManager.Open(Files[0], false);
        }

        public static Point3d P(double x, double y) { return new Point3d(x, y, 0); }

        /// <summary>The object in drawing A's document.</summary>
        public ObjectId InA(ObjectId id) { ObjectId o; DocA.Database.TryGetObjectId(id.Handle, out o); return o; }

        private ObjectId Pipe(Database db, string tag, params Point3d[] pts)
        {
            // Each point becomes a vertex in order, so two points give a line with two open ends.
            LineSegment l = new LineSegment { ClassName = "PipeLines" };
            foreach (Point3d p in pts)
                l.AppendVertex(p);
            ObjectId id = db.AddDBObject(l);
            // Tags the new row, and the tag is the text the tree shows for the line's errors.
            Part.DataLinksManager.CreateLinkSetProperties(id, "PipeLines", new System.Collections.Specialized.StringCollection { "Tag" }, new System.Collections.Specialized.StringCollection { tag });
            return id;
        }

        private string Drawing(int i, Action<Database> fill)
        {
            // The database is enlisted under its project path before fill runs, so links made
            // inside fill record this drawing, and it is unenlisted after saving.
            string file = Part.Drawings[i].ResolvedFilePath;
            Database db = new Database(true, true) { FingerprintGuid = Guids[i] };
            Part.DataLinksManager.EnlistDrawing(db, file, true);
            fill(db);
            db.SaveAs(file, DwgVersion.Current);
            Part.DataLinksManager.UnenlistDrawing(db);
            return file;
        }

        /// <summary>Runs VALIDATE as the start program does; it shows the palette.</summary>
        public void Validate()
        {
            ValidateCommands.ValidateCommand();
        }

        internal static ReportSummaryESW Palette { get { return ShowReport.oReportSummaryESW; } }
        /// <summary>
        /// Reads a private instance field of the palette now shown; it throws if no palette is
        /// shown or the name does not match.
        /// </summary>
        public static T Field<T>(string name) { return (T)typeof(ReportSummaryESW).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Palette); }
        public static MultiSelectTreeView Tree { get { return Field<MultiSelectTreeView>("m_errorValidationTree"); } }
        public static DataGridView Grid { get { return Field<ErrorDetailsGrid>("m_errorDetailsGrid").ErrorDetailsGridView; } }

        /// <summary>The tree as text, one node a line, indented by level.</summary>
        public static string TreeText()
        {
            List<string> lines = new List<string>();
            // Walks depth-first, listing each node right after its parent and indenting two spaces
            // per level.
            void Walk(TreeNodeCollection nodes, int level)
            {
                foreach (TreeNode n in nodes)
                {
                    lines.Add(new string(' ', 2 * level) + n.Text);
                    Walk(n.Nodes, level + 1);
                }
            }
            Walk(Tree.Nodes, 0);
            return string.Join("\n", lines);
        }

        /// <summary>The grid's rows as "name=value".</summary>
        public static string[] Rows()
        {
            // Skips hidden rows and shows the first two cells of each remaining row.
            return Grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value).ToArray();
        }

        public static TreeNode Node(params string[] path)
        {
            TreeNodeCollection nodes = Tree.Nodes;
            TreeNode n = null;
            foreach (string p in path)
            {
                // Each segment picks the first child whose text starts with it (ordinal
                // comparison), so "Valid" reaches the root. A segment with no match throws.
                n = nodes.Cast<TreeNode>().First(x => x.Text.StartsWith(p, StringComparison.Ordinal));
                nodes = n.Nodes;
            }
            return n;
        }

        public static void Select(params TreeNode[] nodes) { Tree.SelectNodes(new ArrayList(nodes)); }

        /// <summary>Runs the action, closing each modal window it shows (message boxes, dialogs) and returning their texts.</summary>
        public static List<string> Dialogs(Action action)
        {
            List<string> shown = new List<string>();
            // A Windows Forms timer keeps ticking while a modal window runs its own message loop
            // inside action, so each tick can close the windows that have opened.
            using (Timer t = new Timer { Interval = 50 })
            {
                t.Tick += (s, e) =>
                {
                    foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Message boxes keep their text in a private msgbox_text field; any other
                        // modal form is recorded by its type name.
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        shown.Add(text != null ? (string)text.GetValue(f) : f.GetType().Name);
                        f.Close();
                    }
                };
                t.Start();
                action();
            }
            return shown;
        }

        public void Dispose()
        {
            foreach (Document d in Application.DocumentManager)
                d.CloseAndDiscard();
            PlantApplication.CurrentProject = null;
            Plant.Close();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
