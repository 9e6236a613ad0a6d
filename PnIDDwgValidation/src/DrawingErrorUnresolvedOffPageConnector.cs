/*
 * Defines the error for an off-page connector arrow that the OffPageResolved rule could not match,
 * with its report strings and a resolve fix action.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using System.Collections.Generic;

/// <summary>
/// A type of error for off page connector arrows not resolved
/// to corresponding connector
/// </summary>
//---------------------------------------------------------------
public class DrawingErrorUnresolvedOffPageConnector : DrawingError
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="drawingGuid">Drawing guid.</param>
  public DrawingErrorUnresolvedOffPageConnector(
      string drawingGuid)
    : base(LocalResources.IDS_CHILDREN_PID_UnresolvedOffPageConnectors,
      LocalResources.IDS_UnresolvedOffPageConnectors_HELPER,
      Rules.OffPageResolved.Guid,
      drawingGuid)
  {
    ActionHelperString = LocalResources.IDS_UnresolvedOffPageConnector_ACTION_HELPER;
    // DisplayName is a fixed literal rather than a LocalResources string.
    DisplayName = "OffpageConnector";
    FixedActionDisplayString = LocalResources.IDS_Resolve_ACTION_DISPLAYNAME;
  }

  /// <summary>
  /// Each read builds a new list with one row: the error type and its helper text.
  /// </summary>
  public override LinkedList<ValidationDetail> Details
  {
    get
    {
      LinkedList<ValidationDetail> list = new LinkedList<ValidationDetail>();
      ValidationDetail detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ERROR_TYPE;
      detail.Value = LocalResources.IDS_CHILDREN_PID_UnresolvedOffPageConnectors;
      detail.HelperString = LocalResources.IDS_UnresolvedOffPageConnectors_HELPER;
      list.AddLast(detail);
      return list;
    }
  }
}
}
