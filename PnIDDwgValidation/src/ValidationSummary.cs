/*
 * Counts validation errors by status for display. Each constructor walks a set of errors and skips
 * those the selector rejects. It counts every remaining error in nErrors and adds it to the
 * matching status counter, so unassigned errors appear only in nErrors. The first constructor
 * takes the errors directly and treats a null selector as accepting all. The second looks each
 * GUID up in the manager's Errors and applies the selector to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.PnIDDwgValidation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public class ValidationSummary
    {
        /// <summary>
        /// These fields are zeroed both here and in the constructor; nErrors equals the four status
        /// counters plus the unassigned errors.
        /// </summary>
        public int nErrors = 0;
        public int nFixed = 0;
        public int nClassified = 0;
        public int nErased = 0;
        public int nIgnored = 0;

        public ValidationSummary()
        {
            this.nErrors = 0;
            this.nFixed = 0;
            this.nClassified = 0;
            this.nErased = 0;
            this.nIgnored = 0;
        }

        public ValidationSummary(ICollection<IAcPpValidationError> errors, Predicate<IAcPpValidationError> selector) : this()
        {
            foreach (IAcPpValidationError e in errors)
            {
                if ((selector != null) && !selector(e))
                    continue;
                ++this.nErrors;
                BaseValidationError error = e as BaseValidationError;
                // Three accepted errors with statuses Fixed, Ignored and Unassigned give nErrors
                // 3, nFixed 1, nIgnored 1 and the other counters 0.
                switch (error.Status)
                {
                    case ValidationError.ErrorStatus.kFixed:         ++this.nFixed;      break;
                    case ValidationError.ErrorStatus.kClassified:    ++this.nClassified; break;
                    case ValidationError.ErrorStatus.kErased:        ++this.nErased;     break;
                    case ValidationError.ErrorStatus.kIgnored:       ++this.nIgnored;    break;
                }
            }
        }
        public ValidationSummary(AcPpValidationManager validationMgr, StringCollection errorGuids, Predicate<IAcPpValidationError> selector):this()
        {
            foreach (string guid in errorGuids)
            {
                IAcPpValidationError e = validationMgr.Errors[guid];
                if (!selector(e))
                    continue;

                ++this.nErrors;
                BaseValidationError error = e as BaseValidationError;
                switch (error.Status)
                {
                    case ValidationError.ErrorStatus.kFixed:         ++this.nFixed;      break;
                    case ValidationError.ErrorStatus.kClassified:    ++this.nClassified; break;
                    case ValidationError.ErrorStatus.kErased:        ++this.nErased;     break;
                    case ValidationError.ErrorStatus.kIgnored:       ++this.nIgnored;    break;
                }
            }
        }
    }
}
