using System;
using System.Collections.Generic;

using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// Base class of the drawing and project rules. A rule's enabled state is kept in the P&amp;ID
    /// part's settings, one setting per rule guid.
    /// </summary>
    public abstract class ValidationRule : AcPpValidationRule
    {
        /// <summary>
        /// The rules that are on while the project has stored nothing for them: the list
        /// ValidationSingleton enables.
        /// </summary>
        private static readonly HashSet<string> DefaultEnabledGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "annotation", "block", "circle", "line", "polyline", "apparentConnection", "nonTerminatingLine",
            "unresolvedOffPageArrow", "sizeMismatch", "specMismatch", "orphanedAnnotation", "flowDirectionConflict"
        };

        public ValidationRule(string description, string guid, string name)
            : base(guid, name, description)
        {
        }

        public abstract bool GetEnabledFromCurrentProject();

        public abstract void SetEnabledToCurrentProject(bool value);

        protected bool GetEnabledFromPnIDPart(string ruleGuid)
        {
            Project pnid = ValidationUtils.GetCurrentProjectPnIDPart();
            string value = (pnid == null) ? null : pnid.GetSetting(SettingName(ruleGuid));
            bool enabled;
            if (value == null || !bool.TryParse(value, out enabled))
                return DefaultEnabledGuids.Contains(ruleGuid);
            return enabled;
        }

        protected void SetEnabledToPnIDPart(string ruleGuid, bool value)
        {
            Project pnid = ValidationUtils.GetCurrentProjectPnIDPart();
            if (pnid != null)
                pnid.SetSetting(SettingName(ruleGuid), value.ToString());
        }

        private static string SettingName(string ruleGuid)
        {
            return "ValidationRule." + ruleGuid;
        }
    }
}
