/*
 * Implements the line-termination rule. Its enabled flag is kept in the PnID project part under
 * the rule's Guid, and SubEvaluate runs the engine's termination check once after the project and
 * selection checks.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.ProcessPower.Validation;

/// <summary>
/// Checking terminations of lines.
/// </summary>
//----------------------------------------------------------
public sealed class DrawingRuleLinesTerminated : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleLinesTerminated	()
    : base(LocalResources.IDS_DESCRIPTION_PID_NONTERMINATINGLINES,
      "nonTerminatingLine",
      LocalResources.IDS_CHILDREN_PID_NONTERMINATINGLINES)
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
    string fpGuid = dwg.FingerprintGuid;

    Autodesk.ProcessPower.ProjectManager.Project pproject =
      ValidationUtils.GetCurrentProjectPnIDPart();

    // Skips evaluation, adding no errors, when there is no PnID project part or the drawing is not
    // registered in it.
    if (pproject == null || pproject.GetDwgFile(fpGuid) == null)
      return;

    DrawingRuleSet ruleSet = ValidationSingleton.RuleSet;
    // Returns unless the shared rule set has this rule selected for this drawing's fingerprint.
    if (!ruleSet.Contains(fpGuid, Guid))
      return;

    // A new engine is created for each evaluation and given this rule along with the drawing
    // database.
    PnIdValidationEngine engine = new PnIdValidationEngine(dwg, this);
    engine.validateLineTerminations();
  }
}
}
