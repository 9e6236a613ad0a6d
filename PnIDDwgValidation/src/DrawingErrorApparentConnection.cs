/*
 * Defines the error raised when an asset's attachment points are left unconnected, with the labels
 * and the create-connection fix action the report uses.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using PnPDataObjects = Autodesk.ProcessPower.DataObjects;
using System;
using System.Collections.Generic;

/// <summary>
/// A type of error for asset with unconnected attachment points
/// </summary>
//---------------------------------------------------------------
public class DrawingErrorApparentConnection : DrawingError
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="drawingGuid">Drawing guid.</param>
  public DrawingErrorApparentConnection(
      string drawingGuid)
    : base(LocalResources.IDS_CHILDREN_PID_APPARENTCONNECTIONS,
      LocalResources.IDS_APPARENTCONNECTIONS_HELPER,
      Rules.AssetsFullyConnected.Guid,
      drawingGuid)
  {
    ActionHelperString = LocalResources.IDS_ApparentConnection_ACTION_HELPER;
    // The display name uses the missing-connection string, not the apparent-connections caption
    // passed to the base constructor, so list entries and the error-type row read differently.
    DisplayName = LocalResources.IDS_CHILDREN_PID_MISSINGCONNECTION;
    FixedActionDisplayString = LocalResources.IDS_CreateConnection_ACTION_DISPLAYNAME;
  }

  /// <summary>
  /// Returns a new one-row list on each read, holding only the error type and its helper text, so a
  /// caller can change it without affecting later reads.
  /// </summary>
  public override LinkedList<ValidationDetail> Details
  {
    get
    {
      LinkedList<ValidationDetail> list = new LinkedList<ValidationDetail>();
      ValidationDetail detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ERROR_TYPE;
      detail.Value = LocalResources.IDS_CHILDREN_PID_APPARENTCONNECTIONS;
      detail.HelperString = LocalResources.IDS_APPARENTCONNECTIONS_HELPER;
      list.AddLast(detail);
      return list;
    }
  }
}
}
