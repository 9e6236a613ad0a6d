// Stand-in for the CAD host's editor (Autodesk.AutoCAD.EditorInput): a document's command-line messages
// (written to the console), its pickfirst selection, and the mapping of its view to the screen.
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public class SelectionSet
    {
        private readonly ObjectId[] m_ids;
        internal SelectionSet(ObjectId[] ids) { m_ids = ids; }
        public int Count { get { return m_ids.Length; } }
        public ObjectId[] GetObjectIds() { return (ObjectId[])m_ids.Clone(); }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public partial class Editor
    {
        /// <summary>The view's size on the screen, in pixels, and its place there.</summary>
        internal static readonly System.Drawing.Rectangle ViewRectangle = new System.Drawing.Rectangle(0, 0, 1000, 800);

        private readonly Document m_document;
        private ObjectId[] m_implied = new ObjectId[0];

        internal Editor(Document document) { m_document = document; }

        public Document Document { get { return m_document; } }

        /// <summary>True while no command runs in the document.</summary>
        public bool IsQuiescent { get { return m_document.CommandInProgress == null; } }

        public void WriteMessage(string message) { Console.Write(message); }
        public void WriteMessage(string format, params object[] args) { Console.Write(format, args); }

        /// <summary>The stand-in draws nothing, so there is no screen to bring up to date.</summary>
        public void UpdateScreen() { }

        /// <summary>The pickfirst selection, less erased objects; Error when it is empty.</summary>
        public PromptSelectionResult SelectImplied()
        {
            ObjectId[] ids = m_implied.Where(id => !id.IsErased).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            m_implied = (selectedObjects ?? new ObjectId[0]).ToArray();
        }

        /// <summary>The document has one viewport, number 1, covering the whole view.</summary>
        public int GetViewportNumber(System.Drawing.Point point) { return 1; }

        /// <summary>Where a drawing point shows on the screen, through the document's zoom window (the view is 1000 x 800 pixels, y up).</summary>
        public System.Drawing.Point PointToScreen(Point3d pt, int viewportNumber)
        {
            Extents3d view = m_document.ZoomWindow ?? new Extents3d(new Point3d(0, 0, 0), new Point3d(ViewRectangle.Width, ViewRectangle.Height, 0));
            double w = Math.Max(view.MaxPoint.X - view.MinPoint.X, 1e-9), h = Math.Max(view.MaxPoint.Y - view.MinPoint.Y, 1e-9);
            double scale = Math.Min(ViewRectangle.Width / w, ViewRectangle.Height / h);
            double cx = (view.MinPoint.X + view.MaxPoint.X) / 2, cy = (view.MinPoint.Y + view.MaxPoint.Y) / 2;
            return new System.Drawing.Point((int)Math.Round(ViewRectangle.X + ViewRectangle.Width / 2.0 + (pt.X - cx) * scale),
                (int)Math.Round(ViewRectangle.Y + ViewRectangle.Height / 2.0 - (pt.Y - cy) * scale));
        }
    }
}
