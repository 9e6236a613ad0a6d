namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using System;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.AutoCAD.ApplicationServices;
  using Autodesk.AutoCAD.EditorInput;
  using Autodesk.ProcessPower.Validation;

  /// <summary>
  /// Base class for rules implemented for validating drawings
  /// </summary>
  public abstract class DrawingRule : ValidationRule
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="description">Description set to rule's Description</param>
    /// <param name="guid">Guid</param>
    /// <param name="name">Name set to rule's Name</param>
    public DrawingRule(
        string description,
        string guid,
        string name)
      : base(
        description,
        guid,
        name)
    {
    }

    /// <summary>
    /// Entry point implemented by subclass to be called by Evaluate.
    /// Perform the actual work of validating.
    /// </summary>
    /// <param name="dwg">Drawing database</param>
    public abstract void SubEvaluate(Database dwg);

    /// <summary>
    /// Perform the work of validating.  Wrap performing it.
    /// </summary>
    /// <param name="dwg">Drawing database</param>
    public void Evaluate(Database dwg)
    {
      // The editor is taken from the active document, not from dwg, so messages go to the active
      // drawing's command line.
      Document doc = Application.DocumentManager.MdiActiveDocument;
      Editor ed = doc.Editor;

      // Data-link and other errors are written to the command line and end only this rule; a user
      // cancel is thrown again so the whole run stops.
      try
      {
        SubEvaluate(dwg);
      }
      catch (Autodesk.ProcessPower.DataLinks.DLException dlEx)
      {
        ed.WriteMessage(dlEx.ToString());
      }
      catch (PnIDProgressCancelException userCancelEx)
      {
        // Throwing the caught object again resets its stack trace.
        throw userCancelEx;
      }
      catch (Exception ex)
      {
        ed.WriteMessage(ex.ToString());
      }
    }
  }
}
