namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using ProjectManager = Autodesk.ProcessPower.ProjectManager;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Validation;

/// <summary>
/// Rule subtype for AutoCAD primitives in an unconverted database
/// </summary>
//---------------------------------------------------------------
public sealed class DrawingRuleAcadPrimitives : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAcadPrimitives()
    : base("AcadPrimitives.Description",
      "AcadPrimitives.Guid",
      "AcadPrimitives.Name")
  {
  }

  /// <summary>
  /// The parent counts as enabled when any one of its six child rules is enabled.
  /// </summary>
  public override bool GetEnabledFromCurrentProject()
  {
    return (GetEnabledFromPnIDPart(Rules.AcadAllEntities.Guid) ||
      GetEnabledFromPnIDPart(Rules.AcadAnnotations.Guid) ||
      GetEnabledFromPnIDPart(Rules.AcadBlocks.Guid) ||
      GetEnabledFromPnIDPart(Rules.AcadCircles.Guid) ||
      GetEnabledFromPnIDPart(Rules.AcadLines.Guid) ||
      GetEnabledFromPnIDPart(Rules.AcadPolylines.Guid));
  }

  /// <summary>
  /// Left empty on purpose: the parent state comes only from its children and is never stored.
  /// </summary>
  public override void SetEnabledToCurrentProject(bool value)
  {
  }

  /// <summary>
  /// Runs every AutoCAD-primitive check in one pass through the engine, since each child rule's
  /// SubEvaluate does nothing.
  /// </summary>
  public override void SubEvaluate(Database dwg)
  {
    string fpGuid = dwg.FingerprintGuid;

    Autodesk.ProcessPower.ProjectManager.Project pproject =
      ValidationUtils.GetCurrentProjectPnIDPart();

    // Drawings not in the current project's P&ID part are skipped.
    if (pproject == null || pproject.GetDwgFile(fpGuid) == null)
      return;

    AcPpValidationSettings settings =
      ValidationSingleton.Manager.Settings;
    StringCollection enabledGuids = settings.EnabledRuleGuids;

    AcPpValidationRuleGroup ruleGroup = settings.RuleGroups[
      RuleGroups.BaseAutoCADObjects.Guid];
    DrawingRuleSet ruleSet = new DrawingRuleSet();
    DrawingRuleSet selectedRules = ValidationSingleton.RuleSet;
    // just take all that are enabled or if its a parent
    // rule, all that are currently unenabled that are
    // declared default enabled
    bool parentRuleEnabled = selectedRules.Contains(fpGuid,
      Rules.AcadPrimitives.Guid);
    // A child runs if it was picked for this drawing; if not, it still runs when the parent was
    // picked and the child is enabled in the settings.
    foreach (string ruleGuid in ruleGroup.RuleGuids)
    {
      bool ruleEnabled = selectedRules.Contains(fpGuid, ruleGuid);
      if (!ruleEnabled)
      {
        ruleEnabled = parentRuleEnabled &&
          enabledGuids.Contains(ruleGuid);
      }
      if (ruleEnabled)
      {
        ruleSet.Add(fpGuid, ruleGuid);
      }
    }
    PnIdValidationEngine engine = new PnIdValidationEngine(dwg, this);
    // The argument order must match searchForAcadPrimitives: all, lines, polylines, circles,
    // annotations, blocks.
    engine.searchForAcadPrimitives(
      ruleSet.Contains(fpGuid, Rules.AcadAllEntities.Guid),
      ruleSet.Contains(fpGuid, Rules.AcadLines.Guid),
      ruleSet.Contains(fpGuid, Rules.AcadPolylines.Guid),
      ruleSet.Contains(fpGuid, Rules.AcadCircles.Guid),
      ruleSet.Contains(fpGuid, Rules.AcadAnnotations.Guid),
      ruleSet.Contains(fpGuid, Rules.AcadBlocks.Guid));
  }
}

/// <summary>
/// Rule subtype for use when iterating over children of
/// base AutoCAD rule to look in database for AutoCAD
/// primitives of the appropriate pseudo type
/// </summary>
//------------------------------------------------------------
public sealed class DrawingRuleAcadAllEntities : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAcadAllEntities()
    : base(LocalResources.IDS_DESCRIPTION_BASEAUTOCAD_ALL,
      "allEntities",
      LocalResources.IDS_CHILDREN_BASEAUTOCAD_ALL)
  {
  }

  public override bool GetEnabledFromCurrentProject()
  {
    // Each child keeps its own enabled state under its own guid; the parent reads these.
    return (GetEnabledFromPnIDPart(Guid));
  }

  public override void SetEnabledToCurrentProject(bool value)
  {
    SetEnabledToPnIDPart(Guid, value);
  }

  public override void SubEvaluate(Database dwg)
  {
    // No action.  All evaluation performed in parent rule
  }
}

/// <summary>
/// Rule subtype for use when iterating over children of
/// base AutoCAD rule to look in database for AutoCAD
/// primitives of the appropriate pseudo type
/// </summary>
//----------------------------------------------------------------
public sealed class DrawingRuleAcadAnnotations : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAcadAnnotations()
    : base(LocalResources.IDS_DESCRIPTION_BASEAUTOCAD_ANNOTATIONS,
      "annotation",
      LocalResources.IDS_CHILDREN_BASEAUTOCAD_ANNOTATIONS)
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
    // No action.  All evaluation performed in parent rule
  }
}

/// <summary>
/// Rule subtype for use when iterating over children of
/// base AutoCAD rule to look in database for AutoCAD
/// primitives of the appropriate pseudo type
/// </summary>
//-------------------------------------------------------------
public sealed class DrawingRuleAcadBlocks : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAcadBlocks()
    : base(LocalResources.IDS_DESCRIPTION_BASEAUTOCAD_BLOCKS,
      "block",
      LocalResources.IDS_CHILDREN_BASEAUTOCAD_BLOCKS)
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
    // No action.  All evaluation performed in parent rule
  }
}

/// <summary>
/// Rule subtype for use when iterating over children of
/// base AutoCAD rule to look in database for AutoCAD
/// primitives of the appropriate pseudo type
/// </summary>
//---------------------------------------------------------------
public sealed class DrawingRuleAcadCircles : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAcadCircles()
    : base(LocalResources.IDS_DESCRIPTION_BASEAUTOCAD_CIRCLES,
      "circle",
      LocalResources.IDS_CHILDREN_BASEAUTOCAD_CIRCLES)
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
    // No action.  All evaluation performed in parent rule
  }
}

/// <summary>
/// Rule subtype for use when iterating over children of
/// base AutoCAD rule to look in database for AutoCAD
/// primitives of the appropriate pseudo type
/// </summary>
//-----------------------------------------------------------
public sealed class DrawingRuleAcadLines : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAcadLines()
    : base(LocalResources.IDS_DESCRIPTION_BASEAUTOCAD_LINES,
      "line",
      LocalResources.IDS_CHILDREN_BASEAUTOCAD_LINES)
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
    // No action.  All evaluation performed in parent rule
  }
}

/// <summary>
/// Rule subtype for use when iterating over children of
/// base AutoCAD rule to look in database for AutoCAD
/// primitives of the appropriate pseudo type
/// </summary>
//------------------------------------------------------
public sealed class DrawingRuleAcadPolylines : DrawingRule, IAcPpDrawingValidationRule, IAcPpValidationGuidItem
{
  /// <summary>
  /// Constructor..
  /// </summary>
  public DrawingRuleAcadPolylines()
    : base(LocalResources.IDS_DESCRIPTION_BASEAUTOCAD_POLYLINES,
      "polyline",
      LocalResources.IDS_CHILDREN_BASEAUTOCAD_POLYLINES)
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
    // No action.  All evaluation performed in parent rule
  }
}
}
