/*
 * Builds a throwaway plant project on disk for the data-grid tests and loads it. The constructor
 * writes four files: a project file with one part and one drawing, a part database, and a drawing
 * file whose fingerprint matches the drawing row. The database holds an Equipment table, a Pump
 * table based on it, a drawing table and three rows. The constructor then loads the project and
 * picks the part. Db, View, DataSet and Grid build new objects over that one part on each call.
 * Dispose closes the project before deleting the folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.ProcessPower.DataGrid;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;

namespace Tests.DataGrid
{
    /// <summary>A small project folder: part PnId, classes Equipment &gt; Pump, one drawing.</summary>
    public sealed class DataGridProject : IDisposable
    {
        /// <summary>
        /// The project's Drawing entry, the PnPDrawings row and the drawing file's FingerprintGuid
        /// all carry this value, and tests find the drawing by it.
        /// </summary>
        public const string DwgGuid = "{6C1C5C2E-0000-4000-8000-000000000001}";

        /// <summary>
        /// settings is pasted as it stands inside the Part element, so a caller can add Setting
        /// elements such as a saved column order; the default adds nothing.
        /// </summary>
        public DataGridProject(string settings = "")
        {
            // A new GUID-named folder under the temp path keeps each instance's files apart from
            // every other.
            Folder = Path.Combine(Path.GetTempPath(), "dg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "Drawings"));
            File.WriteAllText(Path.Combine(Folder, "Project.xml"),
                "<PlantProject Name='Demo'><Part Name='PnId' Database='PnId.pnpdb.xml'>" + settings +
                "<Drawing Guid='" + DwgGuid + "' Name='A' File='Drawings\\A.dwg.xml'/></Part></PlantProject>");
            // Pump is based on Equipment. Row 1 has a CR LF inside its Description and a Size
            // value; row 2 has no Description or Size but does have a Flow. The export tests rely
            // on these differences.
            File.WriteAllText(Path.Combine(Folder, "PnId.pnpdb.xml"),
                "<PnPDatabase><Table Name='Equipment'><Column Name='PnPGuid'/><Column Name='Tag'/><Column Name='Description'/>" +
                "<Column Name='Status'/><Column Name='Size' ReadOnly='true'/><Attribute Name='DisplayName.Tag' Value='Tag Number'/></Table>" +
                "<Table Name='Pump' Base='Equipment'><Column Name='Flow'/></Table>" +
                "<Table Name='PnPDrawings'><Column Name='Guid'/><Column Name='Path'/><Column Name='Title'/><Column Name='SaveStamp'/><Column Name='ChangeTime'/></Table>" +
                "<Row Table='PnPDrawings' PnPID='7' Guid='" + DwgGuid + "' Path='A.dwg'/>" +
                "<Row Table='Pump' PnPID='1' PnPGuid='g1' Tag='P-100' Description='Feed&#13;&#10;pump' Status='New' Size='4'/>" +
                "<Row Table='Pump' PnPID='2' PnPGuid='g2' Tag='P-101' Status='Old' Flow='12'/></PnPDatabase>");
            File.WriteAllText(Path.Combine(Folder, "Drawings", "A.dwg.xml"), "<Drawing FingerprintGuid='" + DwgGuid + "'><Entity Handle='1A'/></Drawing>");
            Plant = PlantProject.LoadProject(Path.Combine(Folder, "Project.xml"), false, "", "");
            Part = Plant.ProjectPart("PnId");
        }

        public string Folder { get; }
        public PlantProject Plant { get; }
        public Project Part { get; }
        public PnPDatabase Db { get { return Part.DataLinksManager.GetPnPDatabase(); } }

        public PnPDataView View(string cls = "Pump") { return new PnPDataView(Db, cls); }

        /// <summary>
        /// Passes a factory rather than a view, so each call of it makes a new view of cls.
        /// </summary>
        public ExportDataSet DataSet(string cls = "Pump") { return new ExportDataSet(cls, cls, () => View(cls)); }

        /// <summary>A grid showing a class's view.</summary>
        public DataGridView Grid(string cls = "Pump")
        {
            // A grid outside any form needs a BindingContext before DataSource is set, or no
            // columns are generated. AllowUserToAddRows is off so the grid has no trailing new-row
            // line.
            DataGridView grid = new DataGridView { BindingContext = new BindingContext(), AllowUserToAddRows = false };
            grid.DataSource = View(cls);
            return grid;
        }

        public void Dispose()
        {
            Plant.Close();
            // Deletion is best effort: a failure to remove the folder is swallowed so it does not
            // replace the test's own outcome.
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
