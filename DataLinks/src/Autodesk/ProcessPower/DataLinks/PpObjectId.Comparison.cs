using System;

namespace Autodesk.ProcessPower.DataLinks
{
    public partial struct PpObjectId
    {
        /// <summary>
        /// True for the empty id: drawing 0, handle 0, sub-index 0.
        /// </summary>
        public bool IsNull
        {
            get { return m_dwgId == 0 && m_handle == 0 && m_subindex == 0; }
        }

        /// <summary>
        /// Orders by drawing id, then handle, then sub-index.
        /// </summary>
        public int CompareTo(PpObjectId other)
        {
            int c = m_dwgId.CompareTo(other.m_dwgId);
            if (c == 0)
                c = m_handle.CompareTo(other.m_handle);
            if (c == 0)
                c = m_subindex.CompareTo(other.m_subindex);
            return c;
        }

        public override int GetHashCode()
        {
            return m_dwgId ^ m_handle.GetHashCode() ^ (m_subindex << 16);
        }

        public override string ToString()
        {
            return string.Format("({0},{1:X},{2})", m_dwgId, m_handle, m_subindex);
        }
    }
}
