/*
 * Implements the flow-direction rule. After the usual project-membership and rule-selection
 * checks, SubEvaluate runs a line check and then an asset check on one engine created for this
 * drawing.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.ProcessPower.Validation;

/// <summary>
/// Checking flow directions of lines and assets.
/// </summary>
//------------------------------------------------------------
public sealed class DrawingRuleValidFlowDirection : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleValidFlowDirection()
    : base(LocalResources.IDS_DESCRIPTION_PID_FLOWDIRECTIONCONFLICTS,
      "flowDirectionConflict",
      LocalResources.IDS_CHILDREN_PID_FLOWDIRECTIONCONFLICTS)
  {
  }

  public override bool GetEnabledFromCurrentProject()
  {
    return (GetEnabledFromPnIDPart(Guid));
  }

  public override void SetEnabledToCurrentProject(bool value)
  {
    SetEnabledToPnIDPart(Guid, value);
  }

  public override void SubEvaluate(Database dwg)
  {
    // The fingerprint guid is the key for both the project lookup and the rule-selection lookup.
    string fpGuid = dwg.FingerprintGuid;

    Autodesk.ProcessPower.ProjectManager.Project pproject =
      ValidationUtils.GetCurrentProjectPnIDPart();

    // Ends silently when there is no PnID project part or the drawing is not in it.
    if (pproject == null || pproject.GetDwgFile(fpGuid) == null)
      return;

    DrawingRuleSet ruleSet = ValidationSingleton.RuleSet;
    // Continues only when this rule is selected for this drawing.
    if (!ruleSet.Contains(fpGuid, Guid))
      return;

    PnIdValidationEngine engine = new PnIdValidationEngine(dwg, this);
    // Lines are checked before assets, and both checks run on the same engine instance.
    engine.checkLineFlowDirections();
    engine.checkAssetFlowDirections();
  }
}
}
