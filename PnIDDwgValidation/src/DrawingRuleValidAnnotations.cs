/*
 * Implements the annotation rule. SubEvaluate confirms the drawing belongs to the PnID project
 * part and that this rule is selected for it, then asks a new engine to validate the annotations.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using PnPDataObjects = Autodesk.ProcessPower.DataObjects;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Validation;

/// <summary>
/// Checking annotations.
/// </summary>
//-------------------------------------------------
public sealed class DrawingRuleValidAnnotations : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleValidAnnotations()
    : base(LocalResources.IDS_DESCRIPTION_PID_ORPHANEDANNOTATIONS,
      "orphanedAnnotation",
      LocalResources.IDS_CHILDREN_PID_ORPHANEDANNOTATIONS)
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
    // The drawing is identified by its fingerprint guid in both lookups below.
    string fpGuid = dwg.FingerprintGuid;

    Autodesk.ProcessPower.ProjectManager.Project pproject =
      ValidationUtils.GetCurrentProjectPnIDPart();

    // With no PnID project part, or with a drawing that is not registered there, evaluation ends
    // silently.
    if (pproject == null || pproject.GetDwgFile(fpGuid) == null)
      return;

    DrawingRuleSet ruleSet = ValidationSingleton.RuleSet;
    // Skips drawings for which this rule is not selected in the shared rule set.
    if (!ruleSet.Contains(fpGuid, Guid))
      return;

    PnIdValidationEngine engine = new PnIdValidationEngine(dwg, this);
    // Any finding here is reported as DrawingErrorOrphanedAnnotation, whose details show the
    // allowed offset next to the measured one.
    engine.validateAnnotations();
  }
}
}
