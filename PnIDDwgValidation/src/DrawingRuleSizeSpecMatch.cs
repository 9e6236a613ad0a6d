/*
 * Runs the size and spec mismatch searches together for one drawing. It counts as enabled when
 * either the size or the spec rule is enabled in the PnID project part. Setting its enabled state
 * does nothing, so it simply follows those two rules. SubEvaluate reads which of the two are
 * selected for the drawing and passes both flags to a single engine search.
 */
using System;
using System.Resources;

using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDProject;
using Autodesk.ProcessPower.ReferenceUtilities;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.PnIDCommon;
using Exception = System.Exception;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public sealed class DrawingRuleSizeSpecMatch : DrawingRule, IAcPpDrawingValidationRule
    {
        //
        //  Constructors.
        //
        public DrawingRuleSizeSpecMatch() :
            base("SizeSpecMatch.Description", "SizeSpecMatch.Guid", "SizeSpecMatch.Name") { }

        //
        //  IAcPpValidationRule members.
        //
        public override bool GetEnabledFromCurrentProject()
        {
            // Short-circuits: the spec flag is read only when size mismatch is disabled.
            return GetEnabledFromPnIDPart(Rules.SizeMismatch.Guid) || GetEnabledFromPnIDPart(Rules.SpecMismatch.Guid);
        }

        //
        //  We're not supposed to have a SetEnabledToCurrentProject().
        //
        public override void SetEnabledToCurrentProject(bool value) { }

        //
        //  DrawingRuleSizeSpecMatch.SubEvaluate()
        //
        public override void SubEvaluate(Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
            string dwgId = dwg.FingerprintGuid;

            //  If we couldn't find this drawing, we're done.
            Autodesk.ProcessPower.ProjectManager.Project pnidProject = ValidationUtils.GetCurrentProjectPnIDPart();
            if (pnidProject == null || pnidProject.GetDwgFile(dwgId) == null) return;
            DrawingRuleSet ruleset = ValidationSingleton.RuleSet;

            // Unlike the other rules, there is no early return when neither rule is selected; both
            // flags go to the engine even when both are false.
            bool ruleSizeMismatchSelected = ruleset.Contains(dwgId, Rules.SizeMismatch.Guid);
            bool ruleSpecMismatchSelected = ruleset.Contains(dwgId, Rules.SpecMismatch.Guid);

            PnIdValidationEngine validationEngine = new PnIdValidationEngine(dwg, this);

            // Search for mismatches 
            validationEngine.searchForSizeAndSpecMismatches(ruleSizeMismatchSelected, ruleSpecMismatchSelected);
        }
    }
}
