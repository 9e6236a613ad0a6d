/*
 * Keeps a snapshot of a validation manager's errors together with the project file name that was
 * open when the snapshot was taken. SetHistoryFromCurrent records the snapshot.
 * CurrentHasSameErrors compares the manager's current errors against it, drawing by drawing via
 * their GUIDs. IsMatchingCurrentProject tells whether the snapshot belongs to the project open
 * now.
 */
using System;
using System.Collections.Specialized;
using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.ProjectManager;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    class ValidationErrorHistory
    {
        AcPpValidationErrorCollection m_errors = null;
        /// <summary>
        /// An empty m_pfn marks that no snapshot is held, both after construction and after Clear.
        /// </summary>
        string m_pfn = null;
        AcPpValidationManager m_vmgr = null;

        public ValidationErrorHistory(AcPpValidationManager vmgr)
        {
            m_errors = new AcPpValidationErrorCollection();
            m_pfn = string.Empty;
            m_vmgr = vmgr;
        }

        public bool IsMatchingCurrentProject
        {
            get
            {
                // Returning false here keeps an empty snapshot from matching when no project is
                // open, since the current name is then empty too.
                if (m_pfn.Length == 0)
                {
                    return false;
                }
                // Names are compared case-insensitively with invariant culture.
                return StringComparer.InvariantCultureIgnoreCase.Equals(m_pfn, GetCurrentProjectFileName());
            }
        }

        public string ProjectFileName
        {
            get
            {
                return m_pfn;
            }
        }

        public void Clear()
        {
            m_errors.Clear();
            m_pfn = string.Empty;
        }

        /// <summary>
        /// The counts must match and every current GUID must appear in the previous list. With no
        /// repeated GUIDs, this means both runs report errors in the same drawings. Each drawing's
        /// errors are then compared, and the method stops at the first mismatch.
        /// </summary>
        public bool CurrentHasSameErrors()
        {
            AcPpValidationErrorCollection currentErrors = m_vmgr.Errors;
            AcPpValidationErrorCollection previousErrors = m_errors;

            StringCollection currentDrawingGuids = currentErrors.DrawingGuids;
            StringCollection previousDrawingGuids = previousErrors.DrawingGuids;

            // do they have the same number of drawings
            if (currentDrawingGuids.Count != previousDrawingGuids.Count)
            {
                return false;
            }
        
            // for the drawings that had errors
            foreach (string strguid in currentDrawingGuids)
            {
                // is the previous drawing there?
                if (previousDrawingGuids.Contains(strguid) == false)
                {
                    return false;
                }

                // does it have the same number of errors
                if (ValidationErrorHistory.DrawingHasSameErrors(strguid, previousErrors, currentErrors) == false)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// The two error counts must be equal, and then each previous error must equal some current
        /// error. Order does not matter: previous [A,B] against current [B,A] gives true, while
        /// current [A,C] gives false once B finds no match.
        /// </summary>
        public static bool DrawingHasSameErrors(string guid, AcPpValidationErrorCollection previous, AcPpValidationErrorCollection current)
        {
            AcPpValidationErrorCollection previousDwgErrors = previous.GetDrawingErrors(guid);
            AcPpValidationErrorCollection currentDwgErrors = current.GetDrawingErrors(guid);

            // check if the same # of errors
            if (previousDwgErrors.Count != currentDwgErrors.Count)
            {
                    return false;
            }

            // for each error
            bool allFound = true;
            foreach (IAcPpValidationError error1 in previousDwgErrors)
            {
                bool found = false;

                // Each error is unwrapped to its ValidationError, so the comparison uses
                // ValidationError.Equals rather than comparing interface references.
                ValidationError err1 = (error1 as BaseValidationError).GetValidationError();

                foreach (IAcPpValidationError error2 in currentDwgErrors)
                {
                    // if the error codes and the persistant strings match call it the same error
                    ValidationError err2 = (error2 as BaseValidationError).GetValidationError();

                    if (err1.Equals(err2))
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    allFound = false;
                    break;
                }
            }

            return allFound;
        }

        public void SetHistoryFromCurrent()
        {
            // The project name is captured at the same moment as the errors, so
            // IsMatchingCurrentProject can later tell whether the snapshot still belongs to the
            // open project.
            m_pfn = GetCurrentProjectFileName();
            m_errors.Clear();
            AcPpValidationErrorCollection currentErrors = m_vmgr.Errors;
            // The snapshot fills its own collection item by item rather than keeping a reference
            // to m_vmgr.Errors.
            foreach (IAcPpValidationError error in currentErrors)
            {
                m_errors.Add(error);
            }
        }

        private string GetCurrentProjectFileName()
        {
            string strName = string.Empty;
            // When no project is open, the returned name stays empty.
            PlantProject currentpp =  PlantInstance.PlantApplication.CurrentProject;
            if(currentpp != null)
            {
                strName = currentpp.FileName;	                    
            }
            return strName;
        }
    }
}
