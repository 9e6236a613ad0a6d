/*
 * Checks asset connections in a P&ID drawing by running three engine checks in sequence on one
 * engine instance. The rule's enabled flag is stored in the project's PnID part under the rule's
 * Guid. DrawingRule.Evaluate calls SubEvaluate and writes any exception, other than a user cancel,
 * to the editor.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using PnPDataObjects = Autodesk.ProcessPower.DataObjects;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Validation;

/// <summary>
/// Checking integrity of configuration of assets.
/// </summary>
//------------------------------------------------------------
public sealed class DrawingRuleAssetsFullyConnected : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAssetsFullyConnected()
    : base(LocalResources.IDS_DESCRIPTION_PID_APPARENTCONNECTIONS,
      "apparentConnection",
      LocalResources.IDS_CHILDREN_PID_APPARENTCONNECTIONS)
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
    // The fingerprint guid identifies this drawing both in the project and in the selected rule
    // set.
    string fpGuid = dwg.FingerprintGuid;

    Autodesk.ProcessPower.ProjectManager.Project pproject =
      ValidationUtils.GetCurrentProjectPnIDPart();

    // Exits quietly, adding no errors, when there is no PnID project part or the drawing is not
    // one of its files.
    if (pproject == null || pproject.GetDwgFile(fpGuid) == null)
      return;

    DrawingRuleSet ruleSet = ValidationSingleton.RuleSet;
    // Continues only when this rule is selected for this particular drawing.
    if (!ruleSet.Contains(fpGuid, Guid))
      return;

    // This array is shared by the first and last checks. Whatever the attachment-point pass leaves
    // in it is what the blind-flange check receives, so these calls must stay in this order.
    PnPDataObjects.PnPRowIdArray attachmentPointRowIDs =
      new PnPDataObjects.PnPRowIdArray();
    PnIdValidationEngine engine = new PnIdValidationEngine(dwg, this);
    engine.validateAssetsWithAttachmentPointsConnections(attachmentPointRowIDs);
    // The function above validates the connections with
    // +ve attachment points and the one below will validate the connections
    // without +ve attachment points...
    engine.validateAssetsWithoutAttachmentPointsConnections();
    engine.validateBlindFlange(attachmentPointRowIDs);
  }
}
}
