/*
 * Keeps one drawing's validation errors and stores them in a .pnperrors file. Save writes the
 * manager with a BinaryFormatter through GetObjectData, which keeps only ignored errors. Load
 * reads the file back with WeakBinder limiting which types may appear, and the deserialization
 * constructor points each error's Parent at the new manager. AddUniqueError adds errors during a
 * run and marks each one it sees as verified. Two static helpers translate between error statuses
 * and action codes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.PnIDProject;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    ///     A management class to control instances of <c>ValidationError</c> objects.
    /// </summary>
    [Serializable()]
    public class ValidationErrorManager : ISerializable
    {
        //3
        #region <member-category Number="3" Name="Private members" />

        private LinkedList<ValidationError> m_oErrors = null;
        /// <summary>
        /// Not saved; every constructor, including the one used when loading, takes the current
        /// ValidationSingleton.Manager.
        /// </summary>
        private AcPpValidationManager m_validationMgr = null;
        #endregion

        //4
        #region <member-category Number="4" Name="Constructor(s)/Destructor" />

        /// <summary>
        ///     Default ctor.
        /// </summary>
		public ValidationErrorManager()
		{
            this.m_oErrors = new LinkedList<ValidationError>();
            this.m_validationMgr = ValidationSingleton.Manager;
		}

       /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="oInfo">the serialization information</param>
        /// <param name="oContext">the streaming context</param>
        protected ValidationErrorManager(SerializationInfo oInfo, StreamingContext oContext) : this()
        {
            // Chaining to this() means the list exists before reading. A cast, null or
            // serialization failure ends the loop quietly and keeps the errors read so far.
            try
            {
                int nItems = oInfo.GetInt32("ErrorCount");
                for (int nItem = 0; nItem < nItems; nItem++)
				{
                    // Keys run Error0 to Error{n-1}, the consecutive numbering GetObjectData
                    // writes.
                    ValidationError oError = (ValidationError) oInfo.GetValue("Error" + nItem.ToString(), typeof(ValidationError));
                    oError.Parent = this;
                    this.m_oErrors.AddLast(oError);
				}
            }
            catch (InvalidCastException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (SerializationException)
            {
            }
        }
        #endregion

        //6
        #region <member-category Number="6" Name="Public methods" />

        /// <summary>
		///     Populates a <c>SerializationInfo</c> object with
		///     the objects data.
		/// </summary>
        /// <param name="oInfo">the serialization info object</param>
        /// <param name="oContext">the streaming context object</param>
        public void GetObjectData(SerializationInfo oInfo, StreamingContext oContext)
        {
            // Two passes use the same filter: the first counts so ErrorCount can be written, and
            // the second numbers only ignored errors from zero. For statuses Ignored, Fixed,
            // Ignored this writes ErrorCount 2, with Error0 as the first and Error1 as the third.
            try
            {
                //  Only the ignored errors are kept.
                int itemCount = 0;
                foreach (ValidationError oError in this.Errors)
                {
                    if (oError.Status == ValidationError.ErrorStatus.kIgnored)
                    {
                        ++itemCount;
                    }
                }
                oInfo.AddValue("ErrorCount", itemCount);

                int i = 0;
                foreach (ValidationError oError in this.Errors)
                {
                    if (oError.Status == ValidationError.ErrorStatus.kIgnored)
                    {
                        oInfo.AddValue("Error" + i.ToString(), oError);
                        ++i;
                    }
                }
            }
            catch (SerializationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
        }

        /// <summary>
        /// Adds the error when no equal one is stored and returns true. LinkedList Contains and
        /// Find use ValidationError's IEquatable Equals, which compares code string, object id,
        /// point and the set of issue ids. An error matching on those counts as a duplicate even if
        /// its other fields differ.
        /// </summary>
        public bool AddUniqueError(ValidationError oError)
        {
            try
            {
                ValidationError oTempError = null;
                if (!this.m_oErrors.Contains(oError))
                {
                    this.m_oErrors.AddLast(oError);
                    oError.Parent = this;
                    oTempError = oError;
                }
                else
                {
                    // Find returns the first matching node; the incoming duplicate is dropped and
                    // its Parent is not set.
                    oTempError = this.m_oErrors.Find(oError).Value;
                }
                // Both new and existing matches are marked verified, while errors rebuilt from the
                // file start unverified, so a run can tell errors found again from ones only
                // reloaded.
                oTempError.IsErrorVerified = true;
            }
            catch (System.ArgumentNullException)
            {
                // Only these two exception types become false; any other propagates.
                return false;
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
            return true;
        }
        #endregion

        //7
        #region <member-category Number="7" Name="Public properties" />

        /// <summary>
        ///     Gets the <c>ICollection</c> of validation errors encapsulated 
        ///     within this instance.
        /// </summary>
        public LinkedList<ValidationError> Errors
        {
            get { return (m_oErrors); }
        }
        #endregion

        #region <member-category Number="2" Name="Static methods" />
        /// <summary>
        /// Returns null when no errors file exists or when deserialization throws
        /// SerializationException, which includes a type the WeakBinder rejects; other IO
        /// exceptions propagate.
        /// </summary>
        public static ValidationErrorManager Load(PnPProjectDrawing ppdwg)
        {
            string strFileName = GetPnPErrorsFileName(ppdwg);

            //  The file may not have been created, so we need to check to see if the
            //  file exists before trying to load it.
            if (!File.Exists(strFileName))
            {
				return null;
            }

            ValidationErrorManager oErrorMgr = null;
            // Opened before the try, so a failure here propagates with nothing to close; once
            // open, finally always closes it.
            FileStream oStream = new FileStream(strFileName, FileMode.Open);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Simple assembly style lets types load even when the assembly version differs
                // from the one that wrote the file.
                formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                formatter.Binder = new WeakBinder();

                oErrorMgr = (ValidationErrorManager) formatter.Deserialize(oStream);
            }
            catch (SerializationException )
            {
            }
            finally
            {
                oStream.Close();
            }
            return oErrorMgr;
        }

        public bool Save(PnPProjectDrawing ppdwg)
        {
            string strFileName = GetPnPErrorsFileName(ppdwg);

            bool bStatus = true;
            {
                // FileMode.Create replaces any existing file, so each save rewrites the
                // ignored-error set from scratch.
                FileStream oStream = new FileStream(strFileName, FileMode.Create);
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

                    formatter.Serialize(oStream, this);
                }
                catch (SerializationException )
                {
                    // Only SerializationException gives false; other exceptions, such as an IO
                    // error creating the file, propagate.
                    bStatus = false;
                }
                finally
                {
                    oStream.Close();
                }
            }
            return bStatus;
        }

		/// <summary>
		/// Maps each status to its action code, and a value outside the enum falls to kUnassigned.
		/// GetCorrespondingErrorStatus is the exact inverse, so a round trip returns the starting
		/// value for every named member.
		/// </summary>
		public static ValidationAction.ActionCode GetCorrespondingActionCode(ValidationError.ErrorStatus oStatus)
        {
        	switch(oStatus)
        	{
        		case ValidationError.ErrorStatus.kUnassigned : 	return ValidationAction.ActionCode.kUnassigned;
        		case ValidationError.ErrorStatus.kIgnored    : 	return ValidationAction.ActionCode.kIgnore;
        		case ValidationError.ErrorStatus.kFixed      : 	return ValidationAction.ActionCode.kFix;
        		case ValidationError.ErrorStatus.kErased     : 	return ValidationAction.ActionCode.kErase;
        		case ValidationError.ErrorStatus.kClassified : 	return ValidationAction.ActionCode.kClassify;
        		default  : 	return ValidationAction.ActionCode.kUnassigned;
        	}
         }
		public static ValidationError.ErrorStatus GetCorrespondingErrorStatus(ValidationAction.ActionCode oActionCode)
        { 	
        	switch(oActionCode)
        	{
        		case ValidationAction.ActionCode.kUnassigned  : return ValidationError.ErrorStatus.kUnassigned;
        		case ValidationAction.ActionCode.kIgnore      : return ValidationError.ErrorStatus.kIgnored;
        		case ValidationAction.ActionCode.kFix         : return ValidationError.ErrorStatus.kFixed;
        		case ValidationAction.ActionCode.kErase       : return ValidationError.ErrorStatus.kErased ;
        		case ValidationAction.ActionCode.kClassify    : return ValidationError.ErrorStatus.kClassified;
        		default  : return ValidationError.ErrorStatus.kUnassigned;
        	}
        }

        #endregion //Number 2

        #region <member-category Number="3" Name="Private methods" />
        private static string GetPnPErrorsFileName(PnPProjectDrawing ppdwg)
        {
            // The errors file lives beside the project's xml file and is named after the drawing.
            string strFileName = Path.GetFileNameWithoutExtension(ppdwg.ResolvedFilePath) + ".pnperrors";
            // A drawing resolved to Dwgs\PID-01.dwg, in a project whose xml file sits in folder
            // Proj, gives Proj\PID-01.pnperrors; the drawing's own folder plays no part.
            string strProjectPath = Path.GetDirectoryName(ppdwg.OwnerProject.ProjectXmlFile);
            return Path.Combine(strProjectPath, strFileName);
        }

        #endregion

    }
}
