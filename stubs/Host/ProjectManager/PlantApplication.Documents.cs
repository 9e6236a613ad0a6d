// Stand-in for the host's tie between open documents and the current project
// (Autodesk.ProcessPower.PlantInstance): a drawing of the current project opened as a document is
// enlisted with its part's data-links manager (read-only documents read-only), and unenlisted when
// the document closes, so its objects resolve from their P&ID object ids while it is open.
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.PlantInstance
{
    public static partial class PlantApplication
    {
        static PlantApplication()
        {
            DocumentCollection docs = Application.DocumentManager;
            docs.DocumentCreated += (s, e) =>
            {
                PnPProjectDrawing dwg = ProjectDrawing(e.Document);
                DataLinksManager dlm = dwg?.OwnerProject.DataLinksManager;
                if (dlm != null && dlm.GetDrawingId(e.Document.Database) < 0)
                    dlm.EnlistDrawing(e.Document.Database, dwg.ResolvedFilePath, !e.Document.IsReadOnly);
            };
            docs.DocumentToBeDestroyed += (s, e) =>
            {
                DataLinksManager dlm = ProjectDrawing(e.Document)?.OwnerProject.DataLinksManager;
                if (dlm != null && dlm.GetDrawingId(e.Document.Database) >= 0)
                    dlm.UnenlistDrawing(e.Document.Database);
            };
        }

        private static PnPProjectDrawing ProjectDrawing(Document doc)
        {
            return CurrentProject?.ProjectParts.SelectMany(p => p.Drawings)
                .FirstOrDefault(d => string.Equals(d.ResolvedFilePath, doc.Name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
