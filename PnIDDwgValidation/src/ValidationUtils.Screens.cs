using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;

using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// The screens' side of the helpers: the checks of the summary command, the full validation with
    /// its progress dialog, its messages and summary, and the drawings' documents and names.
    /// </summary>
    public static partial class ValidationUtils
    {
        #region Project

        public static bool GetIsMinimalProjectLoaded()
        {
            return GetCurrentProjectPnIDPart() != null;
        }

        /// <summary>True if the file is one of the current project's drawings.</summary>
        public static bool GetIsCurrentProjectDwgFile(string fileName)
        {
            PlantProject plant = PlantApplication.CurrentProject;
            if (plant == null || string.IsNullOrEmpty(fileName))
                return false;
            return plant.ProjectParts.SelectMany(p => p.Drawings).Any(d => string.Equals(d.ResolvedFilePath, Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A summary can be shown when the last validation was of the current project.</summary>
        public static bool IsOkayForValidationSummaryReport()
        {
            return GetIsMinimalProjectLoaded() && ValidationSingleton.ErrorHistory.IsMatchingCurrentProject;
        }

        /// <summary>The drawing's file name without its extension, as the summary shows it; empty for null.</summary>
        public static string GetDrawingNameForDisplay(PnPProjectDrawing dwg)
        {
            if (dwg == null)
                return string.Empty;
            return Path.GetFileNameWithoutExtension(dwg.ResolvedFilePath);
        }

        /// <summary>The open document of the drawing, or null.</summary>
        public static Document GetProjectDrawingDocument(PnPProjectDrawing dwg)
        {
            if (dwg == null)
                return null;
            foreach (Document doc in AcadApplication.DocumentManager)
            {
                if (string.Equals(doc.Name, dwg.ResolvedFilePath, StringComparison.OrdinalIgnoreCase)
                    || AcPpValidationGuid.EqualStrings(doc.Database.FingerprintGuid, dwg.DrawingGuid))
                    return doc;
            }
            return null;
        }

        #endregion

        #region Validation run

        /// <summary>
        /// Validates the drawings with the enabled rules (the errors the user had ignored come back
        /// ignored), says when nothing (or nothing new) was found, keeps the errors as the history
        /// and shows the summary palette (or, without showSummary, only refreshes it).
        /// </summary>
        public static void ValidateWithSummary(StringCollection drawingGuids, bool showSummary)
        {
            AcPpValidationManager vmgr = ValidationSingleton.Manager;
            ReadSettings(vmgr);
            StringCollection enabled = vmgr.Settings.EnabledRuleGuids;
            DrawingRuleSet ruleSet = ValidationSingleton.RuleSet;
            ruleSet.Clear();
            ruleSet.AddDrawingRulePairs(drawingGuids, enabled);
            bool hasProjectRule = enabled.Cast<string>().Any(g => vmgr.Rules[g] is IAcPpProjectValidationRule);

            if (!doValidate(vmgr, drawingGuids, ruleSet, hasProjectRule))
                return;

            ValidationErrorHistory history = ValidationSingleton.ErrorHistory;
            if (vmgr.Errors.Count == 0)
                ShowNoValidationErrorsDialog(drawingGuids.Count);
            else if (history.IsMatchingCurrentProject && history.CurrentHasSameErrors())
                ShowNoNewValidationErrorDialog();
            history.SetHistoryFromCurrent();

            if (showSummary)
                ShowReport.ValidationReport(vmgr);
            else
                ShowReport.RefreshTreeView();
        }

        /// <summary>Marks as ignored again the errors each drawing's saved error file holds as ignored.</summary>
        private static void RestoreIgnoredErrors(AcPpValidationManager vmgr, StringCollection drawingGuids)
        {
            foreach (string guid in drawingGuids)
            {
                PnPProjectDrawing dwg = GetProjectDrawingFromDrawingGuid(guid);
                ValidationErrorManager saved = dwg == null ? null : ValidationErrorManager.Load(dwg);
                if (saved == null)
                    continue;
                foreach (IAcPpValidationError error in vmgr.Errors.GetDrawingErrors(guid))
                {
                    BaseValidationError bve = error as BaseValidationError;
                    if (bve != null && saved.Errors.Any(e => e.Status == ValidationError.ErrorStatus.kIgnored && e.Equals(bve.GetValidationError())))
                        bve.Status = ValidationError.ErrorStatus.kIgnored;
                }
            }
        }

        /// <summary>
        /// Runs a validation with the progress dialog shown modeless and following the manager's
        /// events. Messages are pumped while the rules work, and the dialog's Cancel (or closing it)
        /// stops the run with a PnIDProgressCancelException.
        /// </summary>
        private static void RunWithProgress(AcPpValidationManager vmgr, Action run)
        {
            using (ValidationProgressDlg dlg = new ValidationProgressDlg(vmgr))
            {
                dlg.FormClosed += new FormClosedEventHandler(dlg.OnClosed);
                Stopwatch sincePump = Stopwatch.StartNew();
                void CheckCancel(object sender, EventArgs e)
                {
                    // Pumping on every item would slow big drawings down; a few times a second keeps
                    // the dialog painted and its Cancel button working.
                    if (sincePump.ElapsedMilliseconds >= 50)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        sincePump.Restart();
                    }
                    if (dlg.DialogResult == DialogResult.Cancel || dlg.IsDisposed)
                        throw new PnIDProgressCancelException();
                }
                EventHandler<AcPpValidationManagerDrawingRuleItemEventArgs> itemCancel = CheckCancel;
                EventHandler<AcPpValidationManagerDrawingRuleEventArgs> ruleCancel = CheckCancel;
                vmgr.BeginValidation += dlg.OnBeginValidation;
                vmgr.BeginDrawing += dlg.OnBeginDrawing;
                vmgr.EndDrawingRule += dlg.OnEndDrawingRule;
                vmgr.EndDrawing += dlg.OnEndDrawing;
                vmgr.DrawingRuleItem += dlg.OnDrawingRuleItem;
                vmgr.ErrorChanged += dlg.OnErrorChanged;
                vmgr.EndValidation += dlg.OnEndValidation;
                vmgr.DrawingRuleItem += itemCancel;
                vmgr.EndDrawingRule += ruleCancel;
                try
                {
                    run();
                }
                finally
                {
                    vmgr.BeginValidation -= dlg.OnBeginValidation;
                    vmgr.BeginDrawing -= dlg.OnBeginDrawing;
                    vmgr.EndDrawingRule -= dlg.OnEndDrawingRule;
                    vmgr.EndDrawing -= dlg.OnEndDrawing;
                    vmgr.DrawingRuleItem -= dlg.OnDrawingRuleItem;
                    vmgr.ErrorChanged -= dlg.OnErrorChanged;
                    vmgr.EndValidation -= dlg.OnEndValidation;
                    vmgr.DrawingRuleItem -= itemCancel;
                    vmgr.EndDrawingRule -= ruleCancel;
                }
            }
        }

        public static void ShowNoValidationErrorsDialog(int drawingCount)
        {
            TaskDialogs.ShowMessageWarningOK(string.Format(LocalResources.IDS_NO_VALIDATION_ERRORS, drawingCount), LocalResources.IDS_VALIDATION_ESW_TITLE);
        }

        public static void ShowNoNewValidationErrorDialog()
        {
            TaskDialogs.ShowMessageWarningOK(LocalResources.IDS_NO_NEW_VALIDATION_ERRORS, LocalResources.IDS_VALIDATION_ESW_TITLE);
        }

        #endregion

        #region Display

        /// <summary>Removes the highlight from every entity of the active drawing.</summary>
        public static void UnHighlightAllInActiveDoc()
        {
            Document doc = AcadApplication.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            foreach (Entity ent in doc.Database.Objects.OfType<Entity>())
                if (ent.IsHighlighted)
                    ent.Unhighlight();
        }

        /// <summary>
        /// Half the side of the window shown around an error's point: a twentieth of the active
        /// drawing's size (its extents' diagonal), and at least one drawing unit.
        /// </summary>
        public static double getConvertedScale()
        {
            Document doc = AcadApplication.DocumentManager.MdiActiveDocument;
            Extents3d? all = null;
            if (doc != null)
            {
                foreach (Entity ent in doc.Database.Objects.OfType<Entity>())
                {
                    Extents3d ext;
                    try
                    {
                        ext = ent.GeometricExtents;
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception)
                    {
                        continue;
                    }
                    if (all == null)
                        all = ext;
                    else
                    {
                        Extents3d sum = all.Value;
                        sum.AddExtents(ext);
                        all = sum;
                    }
                }
            }
            double size = all == null ? 0.0 : all.Value.MinPoint.DistanceTo(all.Value.MaxPoint);
            return Math.Max(size / 20.0, 1.0);
        }

        #endregion
    }
}
