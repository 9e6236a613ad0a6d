// Example of the data-grid library (PnPDataGrid): opens a project folder, exports a class's data
// view to a table without and with a map, and reads the rows back through an import target over a grid.
// Usage: DataGridExample.exe [project folder or file] [class]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.ProcessPower.DataGrid;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;
using DataManager = Autodesk.ProcessPower.PnPDataManager.PnPDataManager;

static class Program
{
    static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : Path.Combine("examples", "DataGridExample", "SampleProject");
        string cls = args.Length > 1 ? args[1] : "Pump";
        // A file argument is used as it is. Otherwise the first .xml file in the folder whose root
        // element is PlantProject is taken, and other XML files there are passed over.
        string projectFile = File.Exists(folder) ? folder : Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => XDocument.Load(f).Root.Name == "PlantProject");
        if (projectFile == null)
        {
            Console.Error.WriteLine("no project file in " + folder);
            return 1;
        }

        PlantProject plant = PlantProject.LoadProject(projectFile, true, "", "");
        // Only the first project part is used, and the class must be a table in that part's
        // database.
        Project part = plant.ProjectParts[0];
        PnPDatabase db = part.DataLinksManager.GetPnPDatabase();
        if (!db.Tables.Contains(cls))
        {
            Console.Error.WriteLine("no class " + cls + " in part " + part.PartName);
            return 1;
        }
        Console.WriteLine("Project {0}, part {1}, class {2}", plant.Name, part.PartName, cls);

        // The data manager lets a handler format each exported value: here, flows get their unit.
        DataManager dm = new DataManager();
        dm.ExportValueFormatting += (s, e) =>
        {
            // Database nulls are left alone so an empty cell does not become " m3/h". The
            // column-name compare is case-sensitive.
            if (e.Column.Name == "Flow" && !Convert.IsDBNull(e.Value))
            {
                e.Value = e.Value + " m3/h";
                e.FormattingApplied = true;
            }
        };
        // The factory makes a new PnPDataView on every DataView read, so each of the two exports
        // below gets its own view.
        ExportDataSet ds = new ExportDataSet(cls, cls, () => new PnPDataView(db, cls));

        Console.WriteLine();
        Console.WriteLine("Export without a map (* = read-only):");
        // With a null map, the source is prepared without any property mapping.
        Export(new PnPDataViewExportSource(ds, "Default", part, dm, null), null);

        PnPMap map = new PnPMap();
        PnPClassMap classMap = new PnPClassMap(cls, "EquipmentList");
        // Each pair names a class property and the sheet column it goes to, as the console line
        // below spells out.
        classMap.PropertyPairs.Add(new PnPPropertyPair("Tag", "ITEM", true));
        classMap.PropertyPairs.Add(new PnPPropertyPair("Description", "TEXT", true));
        PnPPropertyPair status = new PnPPropertyPair("Status", "STATE", true);
        // Value maps turn stored values into sheet codes; for example, a Status of Existing is
        // written as E.
        status.ValueMaps.Add(new PnPValueMap("New", "N"));
        status.ValueMaps.Add(new PnPValueMap("Existing", "E"));
        classMap.PropertyPairs.Add(status);
        classMap.PropertyPairs.Add(new PnPPropertyPair("Flow", "FLOW", false));
        classMap.UIDPropertyNames.Add("Tag");
        map.ClassPropertyMaps.Add(classMap);
        Console.WriteLine();
        Console.WriteLine("Export with a map (Tag->ITEM key, Description->TEXT, Status->STATE New=N Existing=E, Flow unused):");
        Export(new PnPDataViewExportSource(ds, "Default", part, dm, null), map);

        Console.WriteLine();
        Console.WriteLine("Rows read back through an import target over a grid:");
        // A DataGridView that is not placed on a form has no BindingContext, so one is given here
        // for DataSource to bind. Setting AllowUserToAddRows to false keeps the empty new-row line
        // out of what the target reads.
        DataGridView grid = new DataGridView { BindingContext = new BindingContext(), AllowUserToAddRows = false };
        grid.DataSource = new PnPDataView(db, cls);
        PnPDataGridViewImportTarget target = new PnPDataGridViewImportTarget(grid, cls);
        // The target is prepared with no map, as in the first export.
        target.Prepare(null);
        List<string> props = target.getPropertyNames().Cast<string>().ToList();
        Console.WriteLine("  " + string.Join(" | ", props));
        // row counts the rows Next has moved over, starting at 0, and is the row index handed to
        // MakeDiffKey.
        for (int row = 0; target.Next(); row++)
        {
            // The key of an edited cell: the row id from the PnPID column and the grid column.
            MapCellKey key = target.MakeDiffKey("PnPID", props.Last(), row);
            // Line breaks inside values become spaces so that each row stays on one console line.
            Console.WriteLine("  {0}   (cell key: row id {1}, column {2})", string.Join(" | ", props.Select(p => target[p].Replace("\r\n", " "))), key.id, key.colName);
        }
        plant.Close();
        return 0;
    }


    static void Export(PnPDataViewExportSource src, PnPMap map)
    {
        src.Prepare(map);
        if (!src.HadValidData)
        {
            Console.WriteLine("  (no data)");
            return;
        }
        List<string> cols = src.GetPropertyNames();
        // The first row is the header, where an asterisk marks each column the source reports as
        // read-only, for example "Tag*".
        List<string[]> rows = new List<string[]> { cols.Select(c => src.IsReadOnly(c) ? c + "*" : c).ToArray() };
        while (src.Next())
            rows.Add(cols.Select(c => src[c]).ToArray());
        // Each width is the longest text in that column across the header and all rows: a header
        // "Tag*" (4 characters) over the value "P-101" (5 characters) gives 5.
        int[] widths = cols.Select((c, i) => rows.Max(r => r[i].Length)).ToArray();
        Console.WriteLine("  sheet " + src.SheetName);
        foreach (string[] r in rows)
            Console.WriteLine("  " + string.Join(" | ", r.Select((v, i) => v.PadRight(widths[i]))));
        src.Close();
    }
}
