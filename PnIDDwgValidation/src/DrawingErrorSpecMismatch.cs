/*
 * Defines the spec-mismatch validation error and its rule. DrawingErrorSpecMismatch fixes the rule
 * Guid and the line-spec fix label, and builds three detail rows. The Basic and Break subclasses
 * differ in their action helper text and in whether they name a property to inherit on fix.
 * DrawingRuleSpecMismatch only stores its enabled state, and its SubEvaluate is empty. The search
 * runs in DrawingRuleSizeSpecMatch, which checks whether Rules.SpecMismatch.Guid is selected for
 * the drawing.
 */
using System;
using System.Collections.Generic;
using System.Resources;

using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDProject;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    ///     Validation Error for Spec Missmatches
    /// </summary>
    public abstract class DrawingErrorSpecMismatch : DrawingError
    {
        /// <summary>
        ///     ctor.
        /// </summary>
        public DrawingErrorSpecMismatch(string drawingGuid) :
            base(LocalResources.IDS_CHILDREN_PID_SPECMISMATCHES, LocalResources.IDS_SPEC_MISMATCH_HELPER, Rules.SpecMismatch.Guid, drawingGuid)
        {
            // Every spec-mismatch variant shares this fix label; subclasses add only their own
            // helper text on top of it.
            this.FixedActionDisplayString = LocalResources.IDS_Inherit_line_spec_ACTION_DISPLAYNAME;
        }

        /// <summary>
        ///     All listed Details of the specific validation violation.
        /// </summary>
        public override LinkedList<ValidationDetail> Details
        {
            // A fresh list is built on each read, so edits to the returned list never reach the
            // error; rows always come in the order error type, component spec, line spec.
            get
            {
                LinkedList<ValidationDetail> details = new LinkedList<ValidationDetail>();
                ValidationDetail aDetailField;

                aDetailField = new ValidationDetail();
                aDetailField.Field = LocalResources.IDS_ERROR_TYPE;
                aDetailField.Value = this.Name;
                aDetailField.HelperString = this.Description;
                details.AddLast(aDetailField);

                aDetailField = new ValidationDetail();
                    aDetailField.Field = LocalResources.IDS_COMPONENT_SPEC;
                    // Shows the spec strings exactly as stored on the error; nothing here compares
                    // the two.
                    aDetailField.Value = this.AssetSpec;
                    aDetailField.HelperString = LocalResources.IDS_COMPONENT_MATERIAL_SPEC_HELPER;
                details.AddLast(aDetailField);
                 
                aDetailField = new ValidationDetail();
                    aDetailField.Field = LocalResources.IDS_LINE_SPEC;
                    aDetailField.Value = this.LineSpec;
                    aDetailField.HelperString = LocalResources.IDS_LINE_MATERIAL_SPEC_HELPER;
                details.AddLast(aDetailField);
                return details;
            }
        }
    }

    /// <summary>
    ///     Undirectional Spec Mismatch
    /// </summary>
    public class DrawingErrorSpecMismatchBasic : DrawingErrorSpecMismatch
    {
        //  Constructors.
        public DrawingErrorSpecMismatchBasic(string drawingGuid) : base(drawingGuid)
        {
            this.ActionHelperString = LocalResources.IDS_SpecMismatchBasic_ACTION_HELPER;
            // Names the property whose value the fix inherits; the Break variant sets no such
            // property.
            this.FixErrorInheritProperty = "Spec";
        }
    }

    /// <summary>
    /// Same as the basic variant except for its helper text and an unset FixErrorInheritProperty.
    /// </summary>
    public class DrawingErrorSpecMismatchBreak : DrawingErrorSpecMismatch
    {
        //  Constructors.
        public DrawingErrorSpecMismatchBreak(string drawingGuid) : base(drawingGuid)
        {
            this.ActionHelperString = LocalResources.IDS_SpecMismatchBreak_ACTION_HELPER;
        }
    }

    /// <summary>
    ///     The rule which checks spec mismatches
    /// </summary>
    public sealed class DrawingRuleSpecMismatch : DrawingRule, IAcPpDrawingValidationRule
    {
        //
        //  Constructors.
        //
        public DrawingRuleSpecMismatch() :
            base(LocalResources.IDS_DESCRIPTION_PID_SPECMISMATCHES, "specMismatch", LocalResources.IDS_CHILDREN_PID_SPECMISMATCHES) { }

        //
        //  IAcPpValidationRule members.
        //
        public override bool GetEnabledFromCurrentProject() { return GetEnabledFromPnIDPart(Guid); }
        /// <summary>
        /// The enabled flag is read and written in the PnID project part under this rule's own
        /// Guid, separately from the combined size/spec rule.
        /// </summary>
        public override void SetEnabledToCurrentProject(bool value) { SetEnabledToPnIDPart(Guid, value); }

        //
        //  IAcPpDrawingValidationRule members.
        //
        public override void SubEvaluate(Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
            // executed in DrawingRuleSizeSpecMatch.SubEvaluate
        }
    }
}
