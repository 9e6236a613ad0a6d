/*
 * Implements the off-page connector rule. After the same project and rule-selection checks the
 * other drawing rules make, SubEvaluate has a new engine try to resolve the drawing's off-page
 * connectors.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.ProcessPower.Validation;

/// <summary>
/// Checking off page connectors/references.
/// </summary>
//-------------------------------------------------------
public sealed class DrawingRuleOffPageResolved : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleOffPageResolved()
    : base(LocalResources.IDS_DESCRIPTION_PID_UnresolvedOffPageConnectors,
      "unresolvedOffPageArrow",
      LocalResources.IDS_CHILDREN_PID_UnresolvedOffPageConnectors)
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
    // The fingerprint guid is the key both for the project lookup and for the rule-selection
    // lookup.
    string fpGuid = dwg.FingerprintGuid;

    Autodesk.ProcessPower.ProjectManager.Project pproject =
      ValidationUtils.GetCurrentProjectPnIDPart();

    // Returns without reporting anything when there is no PnID project part or the drawing is not
    // one of its files.
    if (pproject == null || pproject.GetDwgFile(fpGuid) == null)
      return;

    DrawingRuleSet ruleSet = ValidationSingleton.RuleSet;
    // Runs only if this rule was selected for this drawing in the shared rule set.
    if (!ruleSet.Contains(fpGuid, Guid))
      return;

    PnIdValidationEngine engine = new PnIdValidationEngine(dwg, this);
    engine.offpageResolve();
  }
}
}
