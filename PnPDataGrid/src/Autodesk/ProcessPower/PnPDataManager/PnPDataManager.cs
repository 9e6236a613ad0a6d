using System;

namespace Autodesk.ProcessPower.PnPDataManager
{
  /// <summary>
  /// The data manager of a project part's grids. An export asks it, through its
  /// ExportValueFormatting event, for the text to write for each value.
  /// </summary>
  public class PnPDataManager
  {
    public event ExportValueFormattingEventHandler ExportValueFormatting;

    /// <summary>
    /// Raises ExportValueFormatting; a handler that gives its own text sets FormattingApplied.
    /// </summary>
    public void FireFormattedExportValueNeeded(object sender, ExportValueFormattingEventArgs args)
    {
      ExportValueFormattingEventHandler handler = ExportValueFormatting;
      if (handler != null)
      {
        handler(sender, args);
      }
    }
  }
}
