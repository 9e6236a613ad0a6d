/*
 * Defines the orphaned-annotation error under the ValidAnnotations rule. Its details set the
 * project's allowed annotation offset beside the distance actually measured, so the two can be
 * compared in the report.
 */
namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using System.Collections.Generic;

/// <summary>
/// A type of error for an orphaned annotation
/// </summary>
//--------------------------------------------------------
public class DrawingErrorOrphanedAnnotation : DrawingError
{
  /// <summary>
  /// Constructor.
  /// </summary>
  /// <param name="drawingGuid">Drawing guid.</param>
  public DrawingErrorOrphanedAnnotation(
      string drawingGuid)
    : base(LocalResources.IDS_CHILDREN_PID_ORPHANEDANNOTATIONS,
      LocalResources.IDS_ORPHANEDANNOTATIONS_HELPER,
      Rules.ValidAnnotations.Guid,
      drawingGuid)
  {
    // No DisplayName is set here.
    ActionHelperString = LocalResources.IDS_OrphanedAnnotation_ACTION_HELPER;
    FixedActionDisplayString = LocalResources.IDS_Fix_ACTION_DISPLAYNAME;
  }

  /// <summary>
  /// Returns three rows, built anew on each read and always in this order: error type, allowed
  /// distance, actual distance.
  /// </summary>
  public override LinkedList<ValidationDetail> Details
  {
    get
    {
      LinkedList<ValidationDetail> list = new LinkedList<ValidationDetail>();
      ValidationDetail detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ERROR_TYPE;
      detail.Value = LocalResources.IDS_CHILDREN_PID_ORPHANEDANNOTATIONS;
      detail.HelperString = LocalResources.IDS_ORPHANEDANNOTATIONS_HELPER;
      list.AddLast(detail);
      detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ALLOWEDDISTANCE;
      // The allowed distance is read from the PnId project part every time Details is evaluated.
      // The report therefore follows the current project setting rather than a value captured when
      // the error was created.
      detail.Value = Autodesk.ProcessPower.PlantInstance.PlantApplication.ProjectPart("PnId").AnnotationOffsetDistance.ToString();
      detail.HelperString = LocalResources.IDS_ALLOWEDDISTANCE_HELPER;
      list.AddLast(detail);
      detail = new ValidationDetail();
      detail.Field = LocalResources.IDS_ACTUALDISTANCE;
      // The actual distance comes from OffsetToTarget, which this class never sets. Both distances
      // are turned into text with plain ToString, with no unit or rounding applied here.
      detail.Value = OffsetToTarget.ToString();
      detail.HelperString = LocalResources.IDS_ACTUALDISTANCE_HELPER;
      list.AddLast(detail);
      return list;
    }
  }
}
}
