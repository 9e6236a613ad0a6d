/*
 * Defines the error for lines flagged by the LinesTerminated rule, giving its caption, helper text
 * and a create-connection fix action.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using System.Collections.Generic;

/// <summary>
/// A type of error for line not terminated by logicnodes at both ends
/// </summary>
public class DrawingErrorLineNotTerminated : DrawingError
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="drawingGuid">Drawing guid.</param>
  public DrawingErrorLineNotTerminated(
      string drawingGuid)
    : base(LocalResources.IDS_CHILDREN_PID_NONTERMINATINGLINES,
      LocalResources.IDS_NONTERMINATINGLINES_HELPER,
      Rules.LinesTerminated.Guid,
      drawingGuid)
  {
    ActionHelperString = LocalResources.IDS_LineNotTerminated_ACTION_HELPER;
    // No DisplayName is assigned, so it keeps whatever the base class gives it. The fix label is
    // the same one the apparent-connection error uses.
    FixedActionDisplayString = LocalResources.IDS_CreateConnection_ACTION_DISPLAYNAME;
  }

  /// <summary>
  /// Builds a new single-row list on each read with the error type and its helper text.
  /// </summary>
  public override LinkedList<ValidationDetail> Details
  {
    get
    {
      LinkedList<ValidationDetail> list = new LinkedList<ValidationDetail>();
      ValidationDetail detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ERROR_TYPE;
      detail.Value = LocalResources.IDS_CHILDREN_PID_NONTERMINATINGLINES;
      detail.HelperString = LocalResources.IDS_NONTERMINATINGLINES_HELPER;
      list.AddLast(detail);
      return list;
    }
  }
}
}
