using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// Helpers shared by the rules, the engine and the commands: the current project's parts and
    /// drawings, the rule settings, the run over drawings, and the geometry tests of the engine.
    /// </summary>
    public static partial class ValidationUtils
    {
        private const string PnIDPartName = "PnId";
        private const string PipingPartName = "Piping";

        #region Project

        public static Project GetCurrentProjectPnIDPart()
        {
            return PlantApplication.ProjectPart(PnIDPartName);
        }

        public static Project GetCurrentProjectPipingPart()
        {
            return PlantApplication.ProjectPart(PipingPartName);
        }

        /// <summary>
        /// The current project's drawing whose guid (the drawing's fingerprint) is the one given, or null.
        /// </summary>
        public static PnPProjectDrawing GetProjectDrawingFromDrawingGuid(string fpGuid)
        {
            PlantProject plant = PlantApplication.CurrentProject;
            if (plant == null || string.IsNullOrEmpty(fpGuid))
                return null;
            foreach (Project part in plant.ProjectParts)
            {
                PnPProjectDrawing dwg = part.GetDwgFile(fpGuid);
                if (dwg != null)
                    return dwg;
            }
            return null;
        }

        /// <summary>
        /// The guids of the P&amp;ID part's drawings.
        /// </summary>
        public static StringCollection GetProjectDrawingsForValidation()
        {
            StringCollection guids = new StringCollection();
            Project pnid = GetCurrentProjectPnIDPart();
            if (pnid != null)
                foreach (PnPProjectDrawing dwg in pnid.Drawings)
                    guids.Add(dwg.DrawingGuid);
            return guids;
        }

        public static bool IsOkayForValidateCommand()
        {
            return GetCurrentProjectPnIDPart() != null;
        }

        public static bool IsOkayForValidateConfigCommand()
        {
            return GetCurrentProjectPnIDPart() != null;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Fills the enabled rules from the project: each registered rule that says it is enabled.
        /// </summary>
        public static void ReadSettings(AcPpValidationManager vmgr)
        {
            StringCollection enabled = vmgr.Settings.EnabledRuleGuids;
            enabled.Clear();
            foreach (AcPpValidationRule rule in vmgr.Rules)
            {
                ValidationRule vr = rule as ValidationRule;
                if (vr != null && vr.GetEnabledFromCurrentProject())
                    enabled.Add(rule.Guid);
            }
        }

        /// <summary>
        /// Stores in the project, for each registered rule, whether it is among the enabled rules, then
        /// reads the enabled rules back as the project now holds them (a group rule's state comes from its children).
        /// </summary>
        public static void WriteSettings(AcPpValidationManager vmgr)
        {
            StringCollection enabled = vmgr.Settings.EnabledRuleGuids;
            foreach (AcPpValidationRule rule in vmgr.Rules)
            {
                ValidationRule vr = rule as ValidationRule;
                if (vr != null)
                    vr.SetEnabledToCurrentProject(enabled.Contains(rule.Guid));
            }
            ReadSettings(vmgr);
        }

        #endregion

        #region Validation run

        /// <summary>
        /// Empties the manager's errors (the same collection stays) and runs every registered rule on
        /// the drawings; each rule picks its (drawing, rule) pairs from ValidationSingleton.RuleSet.
        /// Errors the drawings' saved error files hold as ignored are marked ignored again. False when
        /// the user cancelled.
        /// </summary>
        public static bool doValidate(AcPpValidationManager vmgr, StringCollection drawingGuids, DrawingRuleSet ruleSet, bool hasProjectRule)
        {
            vmgr.Errors.Clear();
            Project pnid = GetCurrentProjectPnIDPart();
            if (pnid == null || pnid.DataLinksManager == null)
                return false;
            ProjectDrawingSupplier drawings = new ProjectDrawingSupplier(drawingGuids);
            try
            {
                RunWithProgress(vmgr, () => vmgr.Validate(drawings, hasProjectRule));
            }
            catch (PnIDProgressCancelException)
            {
                return false;
            }
            RestoreIgnoredErrors(vmgr, drawingGuids);
            return true;
        }

        /// <summary>
        /// Paths of drawings the validation could open only read-only.
        /// </summary>
        public static readonly HashSet<string> OpenReadOnlyFileMap = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Data links

        /// <summary>
        /// The row's object in this drawing, or PpObjectId.Null.
        /// </summary>
        public static PpObjectId GetPpObjectIdFromRowid(DataLinksManager dlm, int rowId, Database db)
        {
            PpObjectIdArray ids = GetAllPpObjectIdsFromRowId(dlm, rowId, db);
            return ids.Count == 0 ? PpObjectId.Null : ids.First.Value;
        }

        /// <summary>
        /// All of the row's objects in this drawing.
        /// </summary>
        public static PpObjectIdArray GetAllPpObjectIdsFromRowId(DataLinksManager dlm, int rowId, Database db)
        {
            int dwgId = dlm.GetDrawingId(db);
            PpObjectIdArray result = new PpObjectIdArray();
            foreach (PpObjectId id in dlm.FindAcPpObjectIds(rowId))
                if (id.DwgId == dwgId)
                    result.AddLast(id);
            return result;
        }

        #endregion

        #region Geometry

        public static bool IsPointOnLineSegment(LineSegment line, Point3d point)
        {
            return new PolylineCurve3d(line.Vertices).IsOn(point, Tolerance.Global);
        }

        public static bool FuzzyPointEqualTo(Point3d a, Point3d b)
        {
            return a.IsEqualTo(b, Tolerance.Global);
        }

        /// <summary>
        /// True for an id of an object that is there and not erased.
        /// </summary>
        public static bool IsValidEntity(ObjectId id)
        {
            return !id.IsNull && id.IsValid && !id.IsErased;
        }

        /// <summary>
        /// The distance from the point to the box in the XY plane; 0 inside it.
        /// </summary>
        public static float GetDistOfPtAndExtent(Point3d pt, Extents3d ext)
        {
            double dx = Math.Max(Math.Max(ext.MinPoint.X - pt.X, 0), pt.X - ext.MaxPoint.X);
            double dy = Math.Max(Math.Max(ext.MinPoint.Y - pt.Y, 0), pt.Y - ext.MaxPoint.Y);
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        #endregion
    }

    /// <summary>
    /// Hands the validation manager the project drawings of a run: the open document's database when
    /// the drawing is open, otherwise the drawing read from its file. Each is enlisted with the
    /// drawing part's data-links manager, so the rules find its objects' rows.
    /// </summary>
    internal sealed class ProjectDrawingSupplier : IAcPpValidationDrawingManager
    {
        private readonly List<PnPProjectDrawing> m_drawings = new List<PnPProjectDrawing>();
        private readonly Dictionary<int, Database> m_sideDatabases = new Dictionary<int, Database>();

        public ProjectDrawingSupplier(StringCollection drawingGuids)
        {
            foreach (string guid in drawingGuids)
            {
                PnPProjectDrawing dwg = ValidationUtils.GetProjectDrawingFromDrawingGuid(guid);
                if (dwg != null)
                    m_drawings.Add(dwg);
            }
        }

        public int Count
        {
            get { return m_drawings.Count; }
        }

        public Database GetDrawing(int index)
        {
            PnPProjectDrawing dwg = m_drawings[index];
            DataLinksManager dlm = dwg.OwnerProject.DataLinksManager;
            Database db = null;
            foreach (Document doc in Application.DocumentManager)
                if (AcPpValidationGuid.EqualStrings(doc.Database.FingerprintGuid, dwg.DrawingGuid))
                {
                    db = doc.Database;
                    if (doc.IsReadOnly)
                        ValidationUtils.OpenReadOnlyFileMap.Add(dwg.ResolvedFilePath);
                }
            bool readWrite = db != null;
            if (db == null)
            {
                if (!File.Exists(dwg.ResolvedFilePath))
                    return null;
                db = new Database(false, true);
                db.ReadDwgFile(dwg.ResolvedFilePath, FileShare.Read, false, null);
                m_sideDatabases[index] = db;
            }
            if (dlm.GetDrawingId(db) < 0)
                dlm.EnlistDrawing(db, dwg.ResolvedFilePath, readWrite);
            return db;
        }

        public void ReleaseDrawing(int index)
        {
            Database db;
            if (!m_sideDatabases.TryGetValue(index, out db))
                return;
            m_sideDatabases.Remove(index);
            m_drawings[index].OwnerProject.DataLinksManager.UnenlistDrawing(db);
            db.Dispose();
        }
    }
}
