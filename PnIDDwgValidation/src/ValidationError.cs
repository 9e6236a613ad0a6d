using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.ReferenceUtilities;
using Autodesk.ProcessPower.PnIDProject;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    ///     This class represents a validation error within a PnP drawing.
    /// </summary>
    [Serializable()]
    public class ValidationError : IComparable<ValidationError>, IEquatable<ValidationError>, ISerializable
    {
        //2
        # region<member-category Number="2" Name="Nested types" />

        /// <summary>
		///     Represents the status of each validation error.
		/// </summary>
        public enum ErrorStatus
        {
            /// <summary>
            /// Each status pairs one to one with a ValidationAction.ActionCode through
            /// ValidationErrorManager.GetCorrespondingActionCode.
            /// </summary>
            kUnassigned,
            kIgnored,
            kErased,
            kClassified,
            kFixed
        }

        #endregion //Number 2

        //3
        #region <member-category Number="3" Name="Private members" />

        private ErrorStatus m_errorStatus;
        private PpObjectId m_PpObjId;
        private LinkedList<PpObjectId> m_issuePpObjIds;
        private Autodesk.AutoCAD.Geometry.Point3d m_point;
        private string m_strDisplay;
        private ValidationErrorManager m_oValidationErrorManager;
        private bool m_bIsErrorVerified = false;
        
        //  The "LineSize" and "AssetSize" members affect the sort order of errors, so they
        //  must have some type of values regardless of whether or not we'll be using them
        //  for a particular error.
        private string m_sLineSize;
        private string m_sAssetSize;

        private string m_strLineSpec;
        private string m_strAssetSpec;

        /// <summary>
        /// OffsetToTarget, the action fields and the verified flag are not written by
        /// GetObjectData, so after loading they hold the default-constructor values.
        /// </summary>
        private float  m_offsetToTarget;
        private bool   m_bUsePoint;


        #endregion

        //4
        #region <member-category Number="4" Name="Constructor(s)/Destructor" />

        /// <summary>
        ///     Default ctor.
        /// </summary>
		public ValidationError()
		{
            this.m_errorStatus = ErrorStatus.kUnassigned;
            this.m_issuePpObjIds = new LinkedList<PpObjectId>();
            this.m_oValidationErrorManager = null;
            this.m_bIsErrorVerified = false;
            // Placeholder text, not a parsed number, so the size fields are never null before a
            // size is assigned.
            this.m_sLineSize = "0.0f";
            this.m_sAssetSize = "0.0f";
            this.m_strLineSpec = "";
            this.m_strAssetSpec = "";
            this.m_offsetToTarget = 0.0f;
            this.m_bUsePoint = false;

            // Read as ActionCode bits, 19 = 1 + 2 + 16, which is kUnassigned, kIgnore and kFix.
            this.ActionFlags = 19;
            this.ActionHelperString = string.Empty;
            this.FixedActionDisplayString = string.Empty;
            this.FixErrorInheritProperty = string.Empty;
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="oInfo">the serialization information</param>
        /// <param name="oContext">the streaming context</param>
        protected ValidationError(SerializationInfo oInfo, StreamingContext oContext) : this()
        {
            // Chaining to this() first gives defaults to every field not in the stream. The keys
            // here must match the names written in GetObjectData.
            this.CodeString = oInfo.GetString("errorCodeString");
            this.m_errorStatus = (ErrorStatus) oInfo.GetInt32("errorStatus");
            this.m_PpObjId = (PpObjectId) oInfo.GetValue("PpObjId", typeof(PpObjectId));
            // Issue ids are stored flat as IssueId0 to IssueId{count-1}. A count of 2 reads
            // IssueId0 and IssueId1, which keeps the list order.
            int idCount = oInfo.GetInt32("IssueIdCount");
            this.m_issuePpObjIds = new LinkedList<PpObjectId>();
            for (int nId=0; nId<idCount; ++nId)
            {
                PpObjectId ppObjId = (PpObjectId)oInfo.GetValue("IssueId" + nId.ToString(), typeof(PpObjectId));
                this.m_issuePpObjIds.AddLast(ppObjId);
            }
            
            double pointX = oInfo.GetDouble("PointX");
            double pointY = oInfo.GetDouble("PointY");
            double pointZ = oInfo.GetDouble("PointZ");
            // The point is assigned directly rather than through Point, so UsePoint comes only
            // from the stored flag.
            this.m_point = new Autodesk.AutoCAD.Geometry.Point3d(pointX, pointY, pointZ);
            this.m_strDisplay = oInfo.GetString("Display");
           
            this.m_sLineSize = oInfo.GetString("LineSize");
            this.m_sAssetSize = oInfo.GetString("AssetSize");
            this.m_strLineSpec = oInfo.GetString("LineSpec");
            this.m_strAssetSpec = oInfo.GetString("AssetSpec");
            this.m_bUsePoint = oInfo.GetBoolean("UsePoint");

            // Parent is set again by ValidationErrorManager's deserialization constructor. The
            // verified flag always starts false after loading.
            this.m_oValidationErrorManager = null;
            this.m_bIsErrorVerified = false;
        }
        #endregion

        //6
        #region <member-category Number="6" Name="Public methods" />

        //
        //  IComparable<ValidationError> members
        //
        /// <summary>
        ///     Comparator member that performs a loose comparison against
        ///     another <c>ValidationError</c> object. Loose here means that the
        ///     comparison is limited to the the error codestring, the source and
        ///     issue objectIds and the error position.
        /// </summary>
        /// <param name="oError">the error instance to compare against</param>
        /// <returns>
        ///     <r.c>-1</r.c> if the supplied error is different otherwise <r.c>0</r.c>
        /// </returns>
        public int CompareTo(ValidationError oError)
        {
            // Returns only 0 or -1, so this is an equality test rather than an ordering. A null
            // argument is never equal.
            if (oError == null)
                return -1;
            // Display name, sizes, specs and status play no part here. Two errors that differ only
            // in those compare equal.
            if ((CodeString == oError.CodeString)
                && (m_PpObjId.Equals(oError.ObjectId))
                && (m_point == oError.Point)
                && (m_issuePpObjIds.Count == oError.IssueObjectIds.Count))
            {
                bool bFoundMisMatch = false;
                // Issue ids are compared ignoring order. With equal counts, each id here must be
                // present in the other list.
                foreach (PpObjectId ppObj in m_issuePpObjIds)
                {
                    if (!oError.IssueObjectIds.Contains(ppObj))
                    {
                        bFoundMisMatch = true;
                        break;
                    }
                }
                if (!bFoundMisMatch)
                {
                    return 0;
                }
            }
            return -1;
        }

        //
        //  IEquatable<ValidationError> members
        //
        /// <summary>
        ///     Equatable function as required by <c>IEquatable</c>.
        /// </summary>
        /// <param name="oError">the error instance to compare against</param>
        /// <returns>
        ///     <r.c>true</r.c> if the objects are the same otherwise <r.c>false</r.c>.
        /// </returns>
        public bool Equals(ValidationError oError)
        {
            // LinkedList.Contains and Find in AddUniqueError reach this through the default
            // equality comparer, so it decides what counts as a duplicate error.
            return (CompareTo(oError) == 0);
        }

        /// <summary>
		///     Populates a <c>SerializationInfo</c> object with
        ///     the objects data.
        /// </summary>
        /// <param name="oInfo">the serialization info instance</param>
        /// <param name="oContext">the streaming context instance</param>
        public void GetObjectData(SerializationInfo oInfo, StreamingContext oContext)
        {
            // A SerializationException or ArgumentNullException stops writing part-way and is not
            // passed on, which leaves the later keys absent.
            try
            {
                oInfo.AddValue("errorCodeString", CodeString);
                oInfo.AddValue("errorStatus", this.m_errorStatus);
                oInfo.AddValue("PpObjId", this.m_PpObjId);
                oInfo.AddValue("IssueIdCount", this.m_issuePpObjIds.Count);
                int i=0;
                foreach (PpObjectId ppObj in this.m_issuePpObjIds)
                {
                    // The index runs 0 to Count-1 in list order, matching IssueIdCount written
                    // above.
                    oInfo.AddValue("IssueId"+i.ToString(), ppObj);
                    ++i;
                }
                oInfo.AddValue("PointX", this.m_point.X);
                oInfo.AddValue("PointY", this.m_point.Y);
                oInfo.AddValue("PointZ", this.m_point.Z);
                oInfo.AddValue("Display", this.m_strDisplay);
                oInfo.AddValue("LineSize", this.m_sLineSize);
                oInfo.AddValue("AssetSize", this.m_sAssetSize);
                oInfo.AddValue("LineSpec", this.m_strLineSpec);
                oInfo.AddValue("AssetSpec", this.m_strAssetSpec);
                oInfo.AddValue("UsePoint", this.m_bUsePoint);
            }
            catch (SerializationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
        }

        #endregion

        //7
        #region <member-category Number="7" Name="Public properties" />

        /// <summary>
        ///     Gets or sets the line size
        /// </summary>
        public string LineSize
        {
            get { return this.m_sLineSize; }
            set { this.m_sLineSize = value; }
        }

        /// <summary>
        ///     Gets or sets the asset size
        /// </summary>
        public string AssetSize
        {
            get { return this.m_sAssetSize; }
            set { this.m_sAssetSize = value; }
        }

        /// <summary>
        ///     Gets or sets the line spec
        /// </summary>
        public string LineSpec
        {
            get { return this.m_strLineSpec; }
            set { this.m_strLineSpec = value; }
        }

        /// <summary>
        ///     Gets or sets the asset spec
        /// </summary>
        public string AssetSpec
        {
            get { return this.m_strAssetSpec; }
            set { this.m_strAssetSpec = value; }
        }

        /// <summary>
        ///     Gets or sets the offset to a reducer target point
        /// </summary>
        public float OffsetToTarget
        {
            get { return this.m_offsetToTarget; }
            set { this.m_offsetToTarget = value; }
        }

        /// <summary>
        ///     Gets or sets the parent instance.
        /// </summary>
        public ValidationErrorManager Parent
        {
            get { return m_oValidationErrorManager; }
            set { m_oValidationErrorManager = value; }
        }

        /// <summary>
        ///     Gets or sets the indication of wether or not errors should
        ///     remain after a validation session. Note that as  per UI
        ///     requirements any error recovered across the session
        ///     (ie outside a validation session) shoulf be truely
        ///     recovered.
        /// </summary>
        public bool IsErrorVerified
        {
            get { return this.m_bIsErrorVerified; }
            set { this.m_bIsErrorVerified = value; }
        }

        /// <summary>
        /// Part of error identity in CompareTo, and persisted as "errorCodeString".
        /// </summary>
        public string CodeString { get; set; }

        /// <summary>
        ///     Gets or sets the status of the error.
        /// </summary>
        public ErrorStatus Status
        {
            get { return this.m_errorStatus; }
            set { this.m_errorStatus = value; }
        }

        /// <summary>
        ///     Gets or sets the source objectId reference .
        /// </summary>
        public PpObjectId ObjectId
        {
            get { return this.m_PpObjId; }
            set { this.m_PpObjId = value; }
        }
        
        /// <summary>
        ///     Gets or sets the erroneous point within the 
        ///     drawing.
        /// </summary>
        public Autodesk.AutoCAD.Geometry.Point3d Point
        {
            get { return this.m_point; }
             set 
             { 
                // UsePoint has no setter, so once any point is assigned the flag stays true for
                // this instance.
                this.m_point = value;
                this.m_bUsePoint = true;
             }
       }
        
        /// <summary>
        ///     Gets whether or not a valid Point was assigned to this error.
        /// </summary>
        public bool UsePoint
        {
            get { return this.m_bUsePoint; }
        }

        /// <summary>
        ///     Gets the collection of issue objectIds.
        /// </summary>
        public LinkedList<PpObjectId> IssueObjectIds
        {
            get { return this.m_issuePpObjIds; }
        }
        
        /// <summary>
        ///     Gets or sets the error name.
        /// </summary>
        public string DisplayName
        {
            get { return this.m_strDisplay; }
            set { this.m_strDisplay = value; }
        }
        
        /// <summary>
        ///     Gets or sets the helper string of the disposition action.
        /// </summary>
        public string ActionHelperString { get; set; }

        /// <summary>
        ///     Gets or sets the actions that are flagged(enabled) for this validation error.
        /// </summary>
        public int ActionFlags { get; set; }
        
        /// <summary>
        ///     Gets or sets a string displaying the action that this error qualifies for.
        /// </summary>
        public string FixedActionDisplayString { get; set; }

        /// <summary>
        ///     Gets or sets the property name whose value will be inherited when fix error executes.
        /// </summary>
        public string FixErrorInheritProperty { get; set; }

        /// <summary>
        ///     Boolean indication if the error is currently ignored.
        /// </summary>
        /// <returns>
        ///     <r.c>true</r.c> if the status is ignored, otherwise <r.c>false</r.c>.
        /// </returns>
        public bool IsIgnored
        {
            // Only kIgnored counts. Every other status returns false.
            get { return (m_errorStatus == ErrorStatus.kIgnored); }
        }

        /// <summary>
        ///     Gets or sets a secondary bitwise action flags corresponding
        ///     to the type of actions permitted. New actions flags have
        ///     been created for verious non-generic actions onto errors and
        ///     we didn't want to have to mod the existing validation framework
        ///     to incoorporate these -- especialy since these new action ids
        ///     were design to bind to a perticular error only (ie no generic error)
        /// </summary>
        /// <value>
        ///     <r.c>SubActionFlags</r.c>
        /// </value>
        public virtual int SubActionFlags { get; set; }        
        #endregion
    };
}
