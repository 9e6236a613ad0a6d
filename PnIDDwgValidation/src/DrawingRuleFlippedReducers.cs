/*
 * Holds two reducer rules and the non-reducing reducer error. Both rules take the same path. They
 * look up the current project's PnID part and confirm that the drawing, found by its fingerprint
 * GUID, belongs to it. They also check that the rule is selected for that drawing in the shared
 * rule set. They then pass the drawing and the rule to a new PnIdValidationEngine. They differ
 * only in the two flags given to validateReducer, which are swapped between them.
 */
using System;
using System.Collections.Generic;
using System.Resources;

using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public sealed class DrawingRuleFlippedReducers : DrawingRule, IAcPpDrawingValidationRule
    {
        //
        //  Constructors.
        //
        public DrawingRuleFlippedReducers() :
            base(LocalResources.IDS_DESCRIPTION_PID_FLIPPEDREDUCER, "flippedReducer", LocalResources.IDS_CHILDREN_PID_FLIPPEDREDUCER) { }

        //
        //  IAcPpValidationRule members.
        //
        public override bool GetEnabledFromCurrentProject() { return GetEnabledFromPnIDPart(Guid); }
        public override void SetEnabledToCurrentProject(bool value) { SetEnabledToPnIDPart(Guid, value); }

        //
        //  IAcPpDrawingValidationRule members.
        //
        public override void SubEvaluate(Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
            // The fingerprint GUID is the key for both the project lookup and the rule-set lookup
            // below.
            string dwgId = dwg.FingerprintGuid;

            //  If we couldn't find this drawing or rule, we're done.
            Autodesk.ProcessPower.ProjectManager.Project pnidProject = ValidationUtils.GetCurrentProjectPnIDPart();
            if (pnidProject == null || pnidProject.GetDwgFile(dwgId) == null) return;
            DrawingRuleSet ruleset = ValidationSingleton.RuleSet;
            // A rule not selected for this drawing in the shared rule set stops here, before any
            // engine is built.
            if (!ruleset.Contains(dwgId, Guid)) return;

            // A new engine is built on each call; the rule keeps no reference to it afterwards.
            PnIdValidationEngine validationEngine = new PnIdValidationEngine(dwg, this);
            validationEngine.validateReducer(true, false);
        }
    }

    /// <summary>
    /// Its Details returns a single row built from fixed resource strings rather than from the
    /// error's Name or Description as the mismatch errors do; DisplayName is a literal, unlocalized
    /// label.
    /// </summary>
    public class DrawingErrorNonReducingReducer : DrawingError
    {
        //  Constructors.
        public DrawingErrorNonReducingReducer(string drawingGuid) :
            base(LocalResources.IDS_CHILDREN_PID_NONREDUCINGREDUCER, LocalResources.IDS_NONREDUCING_REDUCER_HELPER, Rules.NonReducingReducers.Guid, drawingGuid)
        {
            this.ActionHelperString = LocalResources.IDS_NonReducingReducer_ACTION_HELPER;
            this.DisplayName = "non-reducing reducer";
            this.FixedActionDisplayString = LocalResources.IDS_Resolve_ACTION_DISPLAYNAME;
        }

        public override LinkedList<ValidationDetail> Details
        {
            get
            {
                LinkedList<ValidationDetail> details = new LinkedList<ValidationDetail>();
                ValidationDetail aDetailField;

                aDetailField = new ValidationDetail();
                aDetailField.Field = LocalResources.IDS_ERROR_TYPE;
                aDetailField.Value = LocalResources.IDS_CHILDREN_PID_NONREDUCINGREDUCER;
                aDetailField.HelperString = LocalResources.IDS_NONREDUCING_REDUCER_HELPER;
                details.AddLast(aDetailField);

                return details;
            }
        }
    }

    /// <summary>
    /// Mirrors the flipped-reducer rule with the validateReducer flags reversed: (false, true) here
    /// against (true, false) there.
    /// </summary>
    public sealed class DrawingRuleNonReducingReducers : DrawingRule, IAcPpDrawingValidationRule
    {
        //
        //  Constructors.
        //
        public DrawingRuleNonReducingReducers() :
            base(LocalResources.IDS_DESCRIPTION_PID_NONREDUCINGREDUCER, "nonReducingReducer", LocalResources.IDS_CHILDREN_PID_NONREDUCINGREDUCER) { }

        //
        //  IAcPpValidationRule members.
        //
        public override bool GetEnabledFromCurrentProject() { return GetEnabledFromPnIDPart(Guid); }
        /// <summary>
        /// Enabled state lives in the PnID project part, keyed by this rule's Guid.
        /// </summary>
        public override void SetEnabledToCurrentProject(bool value) { SetEnabledToPnIDPart(Guid, value); }

        //
        //  IAcPpDrawingValidationRule members.
        //
        public override void SubEvaluate(Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
            string dwgId = dwg.FingerprintGuid;

            //  If we couldn't find this drawing or rule, we're done.
            Autodesk.ProcessPower.ProjectManager.Project pnidProject = ValidationUtils.GetCurrentProjectPnIDPart();
            if (pnidProject == null || pnidProject.GetDwgFile(dwgId) == null) return;
            DrawingRuleSet ruleset = ValidationSingleton.RuleSet;
            if (!ruleset.Contains(dwgId, Guid)) return;

            PnIdValidationEngine validationEngine = new PnIdValidationEngine(dwg, this);
            validationEngine.validateReducer(false, true);
        }
    }
}
