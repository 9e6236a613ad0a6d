/*
 * Declares an exception type carrying no message or data.
 */
using System;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    class PnIDProgressCancelException : Exception
    {
        public PnIDProgressCancelException()
        {
        }
    }
}
