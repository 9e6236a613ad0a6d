/*
 * Defines the flipped-reducer error bound to the FlippedReducers rule, supplying its report
 * strings and the flip fix action.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using System.Collections.Generic;

/// <summary>
/// A type of error for Flipped Reducers
/// </summary>
//--------------------------------------------------------
public class DrawingErrorFlippedReducer : DrawingError
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="drawingGuid">Drawing guid.</param>
  public DrawingErrorFlippedReducer(
      string drawingGuid)
    : base(LocalResources.IDS_CHILDREN_PID_FLIPPEDREDUCER,
      LocalResources.IDS_FLIPPED_REDUCER_HELPER,
      Rules.FlippedReducers.Guid,
      drawingGuid)
  {
    ActionHelperString = LocalResources.IDS_FlippedReducer_ACTION_HELPER;
    // DisplayName is a fixed literal, whereas every other string in this class comes from
    // LocalResources.
    DisplayName = "flipped reducer";
    FixedActionDisplayString = LocalResources.IDS_Flip_ACTION_DISPLAYNAME;
  }

  /// <summary>
  /// Builds a new single-row list on each read, holding the error type and its helper text.
  /// </summary>
  public override LinkedList<ValidationDetail> Details
  {
    get
    {
      LinkedList<ValidationDetail> list = new LinkedList<ValidationDetail>();
      ValidationDetail detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ERROR_TYPE;
      detail.Value = LocalResources.IDS_CHILDREN_PID_FLIPPEDREDUCER;
      detail.HelperString = LocalResources.IDS_FLIPPED_REDUCER_HELPER;
      list.AddLast(detail);
      return list;
    }
  }
}
}
