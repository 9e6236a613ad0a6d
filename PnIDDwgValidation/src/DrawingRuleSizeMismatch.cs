/*
 * Defines the size-mismatch error family and its rule. The abstract error fixes the rule Guid, a
 * shared inherit-line-size fix label and a three-row Details list of error type, component size
 * and line size. The Basic variant also names Size as the property a fix inherits, while the
 * Reducer variant changes only the helper text. DrawingRuleSizeMismatch keeps just its enabled
 * flag, and its SubEvaluate is empty. DrawingRuleSizeSpecMatch runs the size search when
 * Rules.SizeMismatch.Guid is selected for a drawing.
 */
using System;
using System.Collections.Generic;
using System.Resources;

using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public abstract class DrawingErrorSizeMismatch : DrawingError
    {
        //  Constructors.
        public DrawingErrorSizeMismatch(string drawingGuid) :
            base(LocalResources.IDS_CHILDREN_PID_SIZEMISMATCHES, LocalResources.IDS_SIZE_MISMATCH_HELPER, Rules.SizeMismatch.Guid, drawingGuid)
        {
            this.FixedActionDisplayString = LocalResources.IDS_Inherit_line_size_ACTION_DISPLAYNAME;
        }

        public override LinkedList<ValidationDetail> Details
        {
            get
            {
                // The list is built anew on every read. AssetSize and LineSize are already
                // strings, so ToString returns them unchanged.
                LinkedList<ValidationDetail> details = new LinkedList<ValidationDetail>();
                ValidationDetail aDetailField;

                aDetailField = new ValidationDetail();
                aDetailField.Field = LocalResources.IDS_ERROR_TYPE;
                aDetailField.Value = this.Name;
                aDetailField.HelperString = this.Description;
                details.AddLast(aDetailField);

                aDetailField = new ValidationDetail();
                aDetailField.Field = LocalResources.IDS_COMPONENT_SIZE;
                aDetailField.Value = this.AssetSize.ToString();
                aDetailField.HelperString = LocalResources.IDS_COMPONENT_SIZE_HELPER;
                details.AddLast(aDetailField);

                aDetailField = new ValidationDetail();
                aDetailField.Field = LocalResources.IDS_LINE_SIZE;
                aDetailField.Value = this.LineSize.ToString();
                aDetailField.HelperString = LocalResources.IDS_LINE_SIZE_HELPER;
                details.AddLast(aDetailField);

                return details;
            }
        }
    }

    public class DrawingErrorSizeMismatchBasic : DrawingErrorSizeMismatch
    {
        //  Constructors.
        public DrawingErrorSizeMismatchBasic(string drawingGuid) : base(drawingGuid)
        {
            this.ActionHelperString = LocalResources.IDS_SizeMismatchBasic_ACTION_HELPER;
            // Names Size as the property whose value the fix inherits; the Reducer variant leaves
            // this unset.
            this.FixErrorInheritProperty = "Size";
        }
    }

    /// <summary>
    /// Differs from the Basic variant only in its action helper text.
    /// </summary>
    public class DrawingErrorSizeMismatchReducer : DrawingErrorSizeMismatch
    {
        //  Constructors.
        public DrawingErrorSizeMismatchReducer(string drawingGuid) : base(drawingGuid)
        {
            this.ActionHelperString = LocalResources.IDS_SizeMismatchReducer_ACTION_HELPER;
        }
    }

    /// <summary>
    ///     Calcualtion Rule for Size Mismatch
    /// </summary>
    public sealed class DrawingRuleSizeMismatch : DrawingRule, IAcPpDrawingValidationRule
    {
        //
        //  Constructors.
        //
        public DrawingRuleSizeMismatch() :
            base(LocalResources.IDS_DESCRIPTION_PID_SIZEMISMATCHES, "sizeMismatch", LocalResources.IDS_CHILDREN_PID_SIZEMISMATCHES) { }

        //
        //  IAcPpValidationRule members.
        //
        public override bool GetEnabledFromCurrentProject() { return GetEnabledFromPnIDPart(this.Guid); }
        /// <summary>
        /// The enabled flag is stored in the PnID project part under this rule's Guid, the same key
        /// GetEnabledFromCurrentProject reads.
        /// </summary>
        public override void SetEnabledToCurrentProject(bool value) { SetEnabledToPnIDPart(Guid, value); }

        //
        //  IAcPpDrawingValidationRule members.
        //
        public override void SubEvaluate(Autodesk.AutoCAD.DatabaseServices.Database dwg)
        {
        }
    }
}
