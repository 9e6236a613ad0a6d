/*
 * A serializable pair of an action code and its display name. The code values are powers of two so
 * they can be combined as bit flags. For example, 19 is kUnassigned (1) plus kIgnore (2) plus kFix
 * (16), which is the ActionFlags value a ValidationError starts with.
 */
using System;

using Autodesk.ProcessPower.Validation;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    [Serializable()]
    public class ValidationAction
    {
        public enum ActionCode
        {
            kUnassigned = 1,
            kIgnore = 2,
            kErase = 4,
            kClassify = 8,
            kFix = 16,
        }

        //3
        #region <member-category Number="3" Name="Private members" />

        private ActionCode m_action;
        private string m_strName;

        #endregion

        //4
        #region <member-category Number="4" Name="Constructor(s)/Destructor" />

        /// <summary>
        ///     Default ctor.
        /// </summary>
        public ValidationAction()
        {
            // No display name is set, so DisplayName stays null until assigned.
            m_action = ActionCode.kUnassigned;
        }

        public ValidationAction(ActionCode action, string name)
        {
            Code = action;
            // Only kFix uses the caller's name; every other named code takes a localized label and
            // ignores name. A value outside the enum matches no case and leaves DisplayName null.
            switch (action)
            {
                case ActionCode.kUnassigned:
                    DisplayName = LocalResources.IDS_Unassigned_ACTION_DISPLAYNAME;
                    break;
                case ActionCode.kIgnore:
                    DisplayName = LocalResources.IDS_Ignore_ACTION_DISPLAYNAME;
                    break;
                case ActionCode.kErase:
                    DisplayName = LocalResources.IDS_Erase_ACTION_DISPLAYNAME;
                    break;
                case ActionCode.kClassify:
                    DisplayName = LocalResources.IDS_Classify_ACTION_DISPLAYNAME;
                    break;
                case ActionCode.kFix: 
                    DisplayName = name;
                    break;
            }
        }
        #endregion


        //7
        #region <member-category Number="7" Name="Public properties" />

        public ActionCode Code
        {
            get { return m_action; }
            set { m_action = value; }
        }
        
        public string DisplayName
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
        #endregion
    }

}
