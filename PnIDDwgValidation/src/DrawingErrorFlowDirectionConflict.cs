/*
 * Defines the flow-direction conflict error produced under the ValidFlowDirection rule, supplying
 * its report strings and the update-flow-direction fix action.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using System.Collections.Generic;

/// <summary>
/// A type of error for discrepancies between AutoCAD and PID regarding
/// line flow directions
/// </summary>
//---------------------------------------------------
public class DrawingErrorFlowDirectionConflict : DrawingError
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="drawingGuid">Drawing guid.</param>
  public DrawingErrorFlowDirectionConflict(
      string drawingGuid)
    : base(LocalResources.IDS_CHILDREN_PID_FLOWDIRECTIONCONFLICTS,
      LocalResources.IDS_CONFLICTS_FLOW_DIRECTION_HELPER,
      Rules.ValidFlowDirection.Guid,
      drawingGuid)
  {
    ActionHelperString = LocalResources.IDS_FlowDirectionConflict_ACTION_HELPER;
    // The display name reuses the caption that is also the error title, so the list entry and the
    // error-type row show the same string.
    DisplayName = LocalResources.IDS_CHILDREN_PID_FLOWDIRECTIONCONFLICTS;
    FixedActionDisplayString = LocalResources.IDS_UpdateFlowDirection_ACTION_DISPLAYNAME;
  }
  
  /// <summary>
  /// Each read yields a new one-row list with the error type and its helper text.
  /// </summary>
  public override LinkedList<ValidationDetail> Details
  {
    get
    {
      LinkedList<ValidationDetail> list = new LinkedList<ValidationDetail>();
      ValidationDetail detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ERROR_TYPE;
      detail.Value = LocalResources.IDS_CHILDREN_PID_FLOWDIRECTIONCONFLICTS;
      detail.HelperString = LocalResources.IDS_CONFLICTS_FLOW_DIRECTION_HELPER;
      list.AddLast(detail);
      return list;
    }
  }
}
}
