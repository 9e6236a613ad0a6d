/*
 * Base for rules run against a whole set of drawings rather than a single drawing. Evaluate wraps
 * the subclass's SubEvaluate so that data-link failures and other failures are printed to the
 * active document's command line instead of escaping, while a progress cancellation is passed on
 * to the caller.
 */
using System;

using Autodesk.ProcessPower.Validation;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public abstract class ProjectRule : ValidationRule
    {
        public ProjectRule(string description, string guid, string name)
            : base(description, guid, name)
        {
        }

        public virtual void Evaluate(IAcPpValidationDrawingManager drawings)
        {
            Autodesk.AutoCAD.ApplicationServices.Document activeDocument = Application.DocumentManager.MdiActiveDocument;
            // This is null when no document is active, and errors are then dropped without any
            // message.
            Editor ed = activeDocument == null
                ? null
                : activeDocument.Editor;
            try
            {
                SubEvaluate(drawings);
            }
            catch (DLException dlException)
            {
                if (ed!=null)
                    ed.WriteMessage(dlException.ToString());
            }
            catch (PnIDProgressCancelException cancelException)
            {
                // Cancellation is the one exception allowed to leave Evaluate, so the caller can
                // stop the run.
                throw cancelException;
            }
            catch (Exception exc)
            {
                if (ed!=null)
                    ed.WriteMessage(exc.ToString());
            }
        }

        public abstract void SubEvaluate(IAcPpValidationDrawingManager drawings);
    }
}
