/*
 * Holds the two rule groups as single static instances created once, so every caller of a property
 * gets the same object and sees any change made to it.
 */
using System;

using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    ///     The groups the drawing validation rules belong to.
    /// </summary>
    internal sealed class RuleGroups
    {
        /// <summary>
        /// The Guid is a literal key string, while Description and Name come from localized
        /// resources.
        /// </summary>
        private static readonly AcPpValidationRuleGroup BaseAutoCADObjectsStatic = new AcPpValidationRuleGroup()
        {
            Description = LocalResources.IDS_DESCRIPTION_BASEAUTOCAD,
            Guid = "BaseAutoCADObjects.Guid",
            Name = LocalResources.IDS_TOP_BASEAUTOCAD
        };

        private static readonly AcPpValidationRuleGroup PnIDObjectsStatic = new AcPpValidationRuleGroup()
        {
            Description = LocalResources.IDS_DESCRIPTION_PID,
            Guid = "PnIDObjects.Guid",
            Name = LocalResources.IDS_TOP_PID
        };

        public static AcPpValidationRuleGroup BaseAutoCADObjects
        {
            get { return BaseAutoCADObjectsStatic; }
        }

        public static AcPpValidationRuleGroup PnIDObjects
        {
            get { return PnIDObjectsStatic; }
        }
    }
}
