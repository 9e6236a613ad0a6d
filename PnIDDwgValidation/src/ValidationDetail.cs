/*
 * One row of an error's details panel: a field label, its value and a helper text, as built by the
 * drawing errors' Details properties. It is serializable and has no other behavior; the default
 * constructor leaves all three strings null.
 */
using System;
using System.Resources;

using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    [Serializable()]
    public class ValidationDetail
    {
        //3
        #region Private members
        private string m_strField;
        private string m_strValue;
        private string m_strHelper;
        #endregion


        //4
        #region Constructor(s)/Destructor

        // default ctor.
        public ValidationDetail()
        {
        }

        /// <summary>
        /// Arguments are stored as given, including nulls.
        /// </summary>
        public ValidationDetail(string strField, string strValue, string strHelper)
        {
            m_strField = strField;
            m_strValue = strValue;
            m_strHelper = strHelper;
        }
        #endregion


        //7
        #region Public properties

        public string Field
        {
            get { return m_strField; }
            set { m_strField = value; }
        }

        public string Value
        {
            get { return m_strValue; }
            set { m_strValue = value; }
        }

        public string HelperString
        {
            get { return m_strHelper; }
            set { m_strHelper = value; }
        }
        #endregion
    }
}
