/*
 * Defines the error reported for a plain AutoCAD primitive found in a drawing, giving the report
 * its error-type and object-type rows.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using System.Collections.Generic;

/// <summary>
/// Primitive pseudo-type that is itself its only possible contained type set
/// </summary>
public class DrawingErrorAcadPrimitive : DrawingError
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="ruleGuid">Rule guid.</param>
  /// <param name="drawingGuid">Drawing guid.</param>
  public DrawingErrorAcadPrimitive(
      string ruleGuid,
      string drawingGuid)
    : base(LocalResources.IDS_TOP_BASEAUTOCAD,
      LocalResources.IDS_TOP_BASEAUTOCAD_HELPER,
      ruleGuid,
      drawingGuid)
  {
    // Among the error classes here, only this one sets ActionFlags.
    ActionFlags = 15;
    ActionHelperString = LocalResources.IDS_AcadPrimitive_ACTION_HELPER;
    // Links the error to the AcadPrimitives parent rule, which DrawingRuleAcadPrimitives checks
    // when it decides which child primitive rules run.
    GroupRuleGuid = Rules.AcadPrimitives.Guid;
  }

  /// <summary>
  /// Builds a new two-row list on every read: the error type first, then the object type. The
  /// constructor sets no DisplayName, so the object-type value is whatever DisplayName holds when
  /// Details is read.
  /// </summary>
  public override LinkedList<ValidationDetail> Details
  {
    get
    {
      LinkedList<ValidationDetail> list = new LinkedList<ValidationDetail>();
      ValidationDetail detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ERROR_TYPE;
      detail.Value = LocalResources.IDS_TOP_BASEAUTOCAD;
      detail.HelperString = LocalResources.IDS_TOP_BASEAUTOCAD_HELPER;
      list.AddLast(detail);
      detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_OBJECT_TYPE;
      detail.Value = DisplayName;
      detail.HelperString = LocalResources.IDS_BASEAUTOCAD_TYPE_HELPER;
      list.AddLast(detail);
      return list;
    }
  }
}
}
