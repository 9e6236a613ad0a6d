/*
 * Identifies a drawing object by drawing id, handle and subindex. PpObjectId.Null is the id with
 * all three fields at zero and is built in the static constructor. PpObjectIdArray is a linked
 * list of these ids whose disposal releases nothing.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.DataLinks
{
    [Serializable()]
    public partial struct PpObjectId : IComparable<PpObjectId>
    {
        public static PpObjectId Null;
        private int m_dwgId;
        private long m_handle;
        /// <summary>
        /// Tells apart several ids that share one drawing and handle; it is 0 when not given.
        /// </summary>
        private int m_subindex;

        public PpObjectId(int dwgId, long handle, int sindex)
        {
            m_dwgId = dwgId;
            m_handle = handle;
            m_subindex = sindex;
        }

        public PpObjectId(int dwgId, long handle)
        {
            m_dwgId = dwgId;
            m_handle = handle;
            m_subindex = 0;
        }
    
        /// <summary>
        /// Only a boxed PpObjectId can be equal to this one; anything else, including null, gives
        /// false, and equality holds when CompareTo returns 0.
        /// </summary>
        public override bool Equals(object other) 
        {
            if (other != null)
            {
                if (typeof(PpObjectId) == other.GetType())
                {
                    return (0 == this.CompareTo((PpObjectId) other));
                }
            }
            return false;
        }
        
        public int DwgId 
        {
            get 
            {
                return m_dwgId;
            }
        }
        
        public long dbHandle 
        {
            get 
            {
                return m_handle;
            }
        }
        
        public int SubIndex 
        {
            get 
            {
                return m_subindex;
            }
        }
        static PpObjectId()
        {
            Null = new PpObjectId(0, 0L);
        }
    }

    public class PpObjectIdArray : LinkedList<PpObjectId>, IDisposable
    {
        public PpObjectIdArray () : base()
        {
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
}
