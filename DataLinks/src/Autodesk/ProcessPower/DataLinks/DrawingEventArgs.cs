using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.DataLinks
{
    /// <summary>
    /// Represents an object for interacting with Drawing Object
    /// </summary>
    public class DrawingEventArgs
    {
        // private member variables
        private DrawingEventType m_type;
        private int m_dwgid;
        private Dictionary<int, int> m_rowidset;

        /// <summary>
        /// Constructor
        /// </summary>
        internal DrawingEventArgs(
            DrawingEventType t,
            int dwgid,
            Dictionary<int, int> rowidset
            )
        {
            m_type = t;
            m_dwgid = dwgid;
            // The dictionary is stored as passed, not copied, so later changes by the caller show
            // through RowIdsSet; null is kept as given.
            m_rowidset = rowidset;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        internal DrawingEventArgs()
        {
            m_type = DrawingEventType.ePpDwgAcceptingChanges;
            // A drawing id of -1 marks that no drawing is set yet; callers fill in the real id
            // through the internal setters.
            m_dwgid = -1;
            // An empty set rather than null, so readers of RowIdsSet can enumerate it without a
            // null check.
            m_rowidset = new Dictionary<int, int>();
        }

        //class properties
        
        /// <summary>
        /// Gets the specific id of the drawing individually triggerring 
        /// the event that is currently being acted upon.
        /// </summary>
        public int DwgId
        {
            get { return m_dwgid; }
            internal set { m_dwgid = value; }
        }
        
        /// <summary>
        /// Gets the list of linked row ids and links ids found during
        /// the drawing open event.
        /// </summary>
        public Dictionary<int, int> RowIdsSet
        {
            // Returns the live dictionary, so any handler that changes it changes it for every
            // other reader of this object.
            get { return m_rowidset; }
            internal set { m_rowidset = value; }
        }
        
        /// <summary>
        /// Gets the type of event that triggered the drawing 
        /// event callback.
        /// </summary>
        public DrawingEventType Type
        {
            get { return m_type; }
            internal set { m_type = value; }
        }
    }
}
