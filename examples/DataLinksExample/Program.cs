// Example of the data-links library: opens a project folder, enlists its first P&ID drawing, links the
// drawing's first two objects to new rows, sets and reads their properties, relates the two rows and
// prints what came back. Usage: DataLinksExample <project file> [class] [relationship type]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;

static class Program
{
    static int Main(string[] args)
    {
        string projectFile = args.Length > 0 ? args[0] : Path.Combine("sample", "Project.xml");
        string className = args.Length > 1 ? args[1] : "PipeLines";
        PlantProject project = PlantProject.LoadProject(projectFile, false, null, null);
        Project part = project.ProjectParts.First(p => p.DataLinksManager != null && p.Drawings.Count > 0);
        DataLinksManager dlm = part.DataLinksManager;
        dlm.DataLinkOperationOccurred += (s, e) => Console.WriteLine("event: {0} {1} row {2}", e.Action, e.ObjectId, e.RowId);
        dlm.TagRegistryEventOccurred += (s, e) => Console.WriteLine("event: tag {0} assigned in registry {1} to row {2}", e.TagValue, e.TagRegistryName, e.RowId);
        dlm.ErrorOccurred += (s, e) => Console.WriteLine("event: error {0}: {1}", e.ErrorCode, e.ErrorMessage);

        PnPProjectDrawing dwg = part.Drawings[0];
        Database db = new Database(false, true);
        db.ReadDwgFile(dwg.ResolvedFilePath, FileShare.Read, true, null);
        dlm.AddDrawing(db, true);
        Console.WriteLine("project {0}, part {1}, manager {2}", project.Name, part.PartName, dlm.Name);
        Console.WriteLine("drawing {0} ({1}) has id {2}", dwg.Name, DataLinksManager.GetTitleFromDrawing(db), dlm.GetDrawingId(db));

        ObjectId[] objects = db.Objects.OfType<Entity>().Take(2).Select(o => o.ObjectId).ToArray();
        int[] rows = new int[objects.Length];
        for (int i = 0; i < objects.Length; i++)
        {
            PpObjectId ppid = dlm.MakeAcPpObjectId(objects[i]);
            rows[i] = dlm.HasLinks(ppid) ? dlm.FindAcPpRowId(ppid)
                : dlm.CreateLinkSetProperties(objects[i], className, new StringCollection { "Tag", "Size" }, new StringCollection { "L-" + (100 + i), (4 - i).ToString() });
            StringCollection vals = dlm.GetProperties(ppid, new StringCollection { "Tag", "Size" }, true);
            Console.WriteLine("object {0} -> row {1} ({2}): Tag={3} Size={4}", ppid, rows[i], dlm.GetObjectClassname(rows[i]), vals[0], vals[1]);
        }
        if (rows.Length == 2)
        {
            PnPRelationshipType rt = dlm.GetPnPDatabase().RelationshipTypes.First();
            string relType = args.Length > 2 ? args[2] : rt.Name;
            rt = dlm.GetPnPDatabase().GetRelationshipType(relType);
            dlm.Relate(rt.Name, rt.RoleTypes[0].Name, rows[0], rt.RoleTypes[1].Name, rows[1]);
            Console.WriteLine("related by {0}: row {1} -> {2}", rt.Name, rows[0], string.Join(", ", dlm.GetRelatedRowIds(rt.Name, rt.RoleTypes[0].Name, rows[0], rt.RoleTypes[1].Name)));
            Console.WriteLine("objects related to {0}: {1}", dlm.MakeAcPpObjectId(objects[0]), string.Join(", ", dlm.GetRelatedAcPpObjectIds(dlm.MakeAcPpObjectId(objects[0]))));
        }
        Console.WriteLine("{0} rows in the drawing: {1}", className, string.Join(", ", dlm.SelectAcPpRowIds(db, className)));
        return 0;
    }
}
