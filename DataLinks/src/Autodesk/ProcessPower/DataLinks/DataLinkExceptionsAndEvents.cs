/*
 * Defines the exception thrown for data-link failures and the argument objects passed with
 * data-link, tag-registry and audition events. DLException carries a DLStatus code, which is
 * Failed unless one is given. ThrowError turns a non-success status into a thrown DLException
 * whose inner exception is whatever was parked in the static InternalException. The event-argument
 * classes expose mostly read-only data set internally, plus a few settable members, such as
 * Cancel, CandidateTagValue and Continue, through which handlers pass answers back.
 */
using System;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.ProcessPower.DataLinks
{
    /// <summary>
    /// Disposal has nothing to release, because ReleaseManagedResources is empty.
    /// </summary>
    public class DLException : Exception, IDisposable
    {
        protected DLStatus m_error;
        /// <summary>
        /// Static, so one pending exception is shared by every caller in the process until
        /// ThrowError consumes it.
        /// </summary>
        static Exception m_exception = null;        
        public DLException(string msg, Exception ex) : base(msg, ex)
        {
            m_error = DLStatus.Failed;
        }
        public DLException(string msg) : base(msg)
        {
            m_error = DLStatus.Failed;
        }
        public DLException(DLStatus stat, string msg, Exception ex) : base(msg, ex)
        {
            m_error = stat;
        }
        public DLException(DLStatus stat, string msg) : base(msg)
        {
            m_error = stat;
        }
        public DLException(DLStatus stat) : base() 
        {
            m_error = stat;
        }
        public DLException()
            : base()
        {
            m_error = DLStatus.Failed;
        }
        private void ReleaseManagedResources () 
        {
        }
        
        /// <summary>
        /// Creates the exception with an empty message, so only the status and the inner exception
        /// describe the failure.
        /// </summary>
        public static DLException Create(DLStatus error, Exception ex)
        {
            return new DLException(error, string.Empty, ex);
        }
        
        public static DLException Create(DLStatus error)
        {
            return new DLException(error);
        }
        
        public DLStatus ErrorCode 
        {
            get 
            {
                return m_error;
            }
        }
        
        /// <summary>
        /// The native status is cast directly to DLStatus, so the two enums must keep matching
        /// numeric values.
        /// </summary>
        internal static void ThrowError(_EPpDataLinksStatus stat)
        {
            if (_EPpDataLinksStatus.ePpDataLinksStatus_Success != stat)
            {
                try
                {
                    // The finally block clears InternalException even as the throw leaves, so a
                    // parked exception is attached to one error only and not to a later, unrelated
                    // one.
                    throw DLException.Create((DLStatus)stat, InternalException);
                }
                finally
                {
                    InternalException = null;
                }
            }
        }
        
        /// <summary>
        /// Does nothing on Success; otherwise it throws with the pending inner exception, which is
        /// cleared the same way as in the overload above.
        /// </summary>
        internal static void ThrowError(DLStatus stat)
        {
            if (DLStatus.Success != stat)
            {
                try
                {
                    throw DLException.Create(stat, InternalException);
                }
                finally
                {
                    InternalException = null;
                }
            }
        }
        
        internal static Exception InternalException 
        {
            get 
            {
                return m_exception;
            }
            set 
            {
                m_exception = value;
            }
        }        
        protected virtual void Dispose(bool disposing) 
        {
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }
        
        public void Dispose() 
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

    }


    public class DataLinkEventArgs : IDisposable
    {
        private DataLinkAction m_dlaction;
        private PpObjectId m_oid;
        private int m_rowid;
        private PpCommonRelationship m_rel;
        /// <summary>
        /// Relationship events carry no object, so ObjectId is PpObjectId.Null and RowId is -1.
        /// </summary>
        internal DataLinkEventArgs(DataLinkAction dlaction, PpCommonRelationship rel)
        {
            m_dlaction = dlaction;
            m_oid = PpObjectId.Null;
            m_rowid = -1;
            m_rel = rel;
        }
        /// <summary>
        /// Object and row events leave the relationship at its default struct value.
        /// </summary>
        internal DataLinkEventArgs(DataLinkAction dlaction, PpObjectId oid, int rowId)
        {
            m_dlaction = dlaction;
            m_oid = oid;
            m_rowid = rowId;
        }
        
        public int RowId 
        {
            get
            {
                return m_rowid;
            }
        }
        
        public PpObjectId ObjectId 
        {
            get 
            {
                return m_oid;
            }
        }
        
        public PpCommonRelationship Relationship 
        {
            get 
            {
                return m_rel;
            }
        }
        
        public DataLinkAction Action 
        {
            get 
            {
                return m_dlaction;
            }
        }        
        protected virtual void Dispose(bool disposing) 
        {
        }
        
        public void Dispose() 
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

    }
    /// <summary>
    /// Filled in through internal setters before being handed to handlers; the constructor gives
    /// every string an empty value and RowId -1, so fields not set later read as empty or -1 rather
    /// than null.
    /// </summary>
    public class TagRegistryEventArgs
    {
        private TagRegistryAction m_action;
        private string m_tagregname;
        private string m_tabname;
        private string m_colname;
        private int m_rowid;
        private string m_tagValue;
        private string m_candidateTagValue;
        private bool m_valueset;
        private bool m_bCancel;
        
        internal TagRegistryEventArgs() 
        {
            m_action = TagRegistryAction.Undefined;
            m_tagregname = string.Empty;
            m_tabname = string.Empty;
            m_colname = string.Empty;
            m_tagValue = string.Empty;
            m_candidateTagValue = string.Empty;
            m_valueset = false;
            m_rowid = -1;
            // Cancel starts as false, so the action goes ahead unless a handler sets it.
            m_bCancel = false;
        }
        
        public TagRegistryAction Action 
        {
            get 
            {
                return m_action;
            }
            internal set 
            {
                m_action = value;
            }
        }
        
        public string TagRegistryName 
        {
            get 
            {
                return m_tagregname;
            }
            internal set 
            {
                m_tagregname = value;
            }
        }
        
        public string TableName 
        {
            get 
            {
                return m_tabname;
            }
            internal set 
            {
                m_tabname = value;
            }
        }
        
        public string ColumnName 
        {
            get 
            {
                return m_colname;
            }
            internal set 
            {
                m_colname = value;
            }
        }
        
        public int RowId 
        {
            get 
            {
                return m_rowid;
            }
            internal set 
            {
                m_rowid = value;
            }
        }
        
        public string TagValue 
        {
            get 
            {
                return m_tagValue;
            }
            internal set 
            {
                m_tagValue = value;
            }
        }
        
        /// <summary>
        /// Write-once for handlers: the first assignment sticks, and later ones are ignored while
        /// CandidateTagValueSet is true. Example: one handler sets "T-1" and a second sets "T-2",
        /// and the value read back stays "T-1".
        /// </summary>
        public string CandidateTagValue 
        {
            get 
            {
                return m_candidateTagValue;
            }
            set 
            {
                if (!m_valueset)
                {
                    m_candidateTagValue = value;
                    m_valueset = true;
                }
            }
        }
        
        /// <summary>
        /// Reports whether any handler supplied a candidate; internal code can reset it so that
        /// CandidateTagValue can be assigned again.
        /// </summary>
        public bool CandidateTagValueSet 
        {
            get 
            {
                return m_valueset;
            }
            internal set 
            {
                m_valueset = value;
            }
        }
        
        public bool Cancel 
        {
            get 
            {
                return m_bCancel;
            }
            set 
            {
                m_bCancel = value;
            }
        }
    }
    /// <summary>
    /// Continue starts as true, so processing goes on unless a handler sets it to false.
    /// </summary>
    public class AuditionEventArgs
    {
        private AuditionEventType m_type;
        private int m_rowid;
        private string m_tag;
        private bool m_continue;
        internal AuditionEventArgs(AuditionEventType t, int rowid, string tag) 
        {
            m_type = t;
            m_rowid = rowid;
            m_tag = tag;
            m_continue = true;
        }
        /// <summary>
        /// Leaves Type at its enum default value.
        /// </summary>
        internal AuditionEventArgs() 
        {
            m_tag = string.Empty;
            m_rowid = -1;
            m_continue = true;
        }
        
        public int RowId 
        {
            get 
            {
                return m_rowid;
            }
            internal set 
            {
                m_rowid = value;
            }
        }
        
        public string Tag 
        {
            get 
            {
                return m_tag;
            }
            internal set 
            {
                m_tag = value;
            }
        }
        
        public AuditionEventType Type 
        {
            get 
            {
                return m_type;
            }
            internal set 
            {
                m_type = value;
            }
        }
        
        public bool Continue 
        {
            get 
            {
                return m_continue;
            }
            set 
            {
                m_continue = value;
            }
        }
    }
}
