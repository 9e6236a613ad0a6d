using System;

namespace Autodesk.ProcessPower.DataLinks
{
    /// <summary>
    /// Represents an object for interacting with ErrorOccurred Object
    /// </summary>
    public class ErrorOccurredEventArgs
    {
        // private member variables
        private int m_errcode;
        private string m_msg;
        private Exception m_ex;

        /// <summary>
        /// Constructor
        /// </summary>
        internal ErrorOccurredEventArgs(int errcode, string msg, Exception ex)
        {
            // Values are only stored, never checked; the error code and message may be anything,
            // including null.
            m_errcode = errcode;
            m_msg = msg;
            // Null when the error did not come from a thrown managed exception.
            m_ex = ex;
        }


        //class properties

        /// <summary>
        /// Gets the error code for the error that has occurred.
        /// </summary>
        public int ErrorCode
        {
            // These properties are read-only, so a report cannot change after it is built.
            get { return m_errcode; }
        }

        /// <summary>
        /// Gets the string message for the error that has occurred.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_msg; }
        }

        /// <summary>
        /// Gets the exception object that was thrown or null for 
        /// calls not originating in managed code.
        /// </summary>
        public Exception InnerException
        {
            get { return m_ex; }
        }
    }
}
