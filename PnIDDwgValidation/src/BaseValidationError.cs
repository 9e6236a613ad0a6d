using System;
using System.Collections.Generic;

using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    ///     An error as the validation manager holds it: a ValidationError with its own guid, its
    ///     rule and its details.
    /// </summary>
    public abstract class BaseValidationError : ValidationError, IAcPpValidationError
    {
        private string m_groupRuleGuid;

        protected BaseValidationError(string name, string description, string ruleGuid)
        {
            this.Guid = System.Guid.NewGuid().ToString("B").ToUpperInvariant();
            this.Name = name;
            this.Description = description;
            this.RuleGuid = ruleGuid;
        }

        public string Guid { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string RuleGuid { get; private set; }

        /// <summary>
        ///     The rule the error is shown under; its own rule unless set.
        /// </summary>
        public string GroupRuleGuid
        {
            get { return m_groupRuleGuid ?? this.RuleGuid; }
            set { m_groupRuleGuid = value; }
        }

        /// <summary>
        ///     The rows that describe the error.
        /// </summary>
        public virtual LinkedList<ValidationDetail> Details
        {
            get { return new LinkedList<ValidationDetail>(); }
        }

        /// <summary>
        ///     Appends the error's details to the list; false if it has none.
        /// </summary>
        public bool TryGetDetails(LinkedList<ValidationDetail> details)
        {
            LinkedList<ValidationDetail> own = this.Details;
            foreach (ValidationDetail detail in own)
                details.AddLast(detail);
            return own.Count > 0;
        }

        /// <summary>
        ///     A plain ValidationError holding this error's values, as the error files keep it.
        /// </summary>
        public ValidationError GetValidationError()
        {
            ValidationError e = new ValidationError();
            e.CodeString = this.CodeString;
            e.Status = this.Status;
            e.ObjectId = this.ObjectId;
            foreach (PpObjectId id in this.IssueObjectIds)
                e.IssueObjectIds.AddLast(id);
            if (this.UsePoint)
                e.Point = this.Point;
            e.DisplayName = this.DisplayName;
            e.LineSize = this.LineSize;
            e.AssetSize = this.AssetSize;
            e.LineSpec = this.LineSpec;
            e.AssetSpec = this.AssetSpec;
            e.OffsetToTarget = this.OffsetToTarget;
            e.ActionFlags = this.ActionFlags;
            e.SubActionFlags = this.SubActionFlags;
            e.ActionHelperString = this.ActionHelperString;
            e.FixedActionDisplayString = this.FixedActionDisplayString;
            e.FixErrorInheritProperty = this.FixErrorInheritProperty;
            e.IsErrorVerified = this.IsErrorVerified;
            return e;
        }
    }

    /// <summary>
    ///     An error found in one drawing. Its code string names its rule and its kind, so errors of
    ///     different kinds on the same objects differ.
    /// </summary>
    public class DrawingError : BaseValidationError, IAcPpDrawingValidationError
    {
        public DrawingError(string name, string description, string ruleGuid, string drawingGuid)
            : base(name, description, ruleGuid)
        {
            this.DrawingGuid = drawingGuid;
            this.CodeString = ruleGuid + ":" + GetType().Name;
        }

        public string DrawingGuid { get; private set; }
    }
}
