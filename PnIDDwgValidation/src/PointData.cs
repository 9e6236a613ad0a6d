/*
 * Holds a 3D point with a flow direction and a PpObjectId, all readable and writable through
 * properties. The parameterless constructor sets the direction to kUnknown and leaves the point
 * and id at their defaults.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    class PointData
    {
        //member variables
        private Point3d m_oPoint;
        private FlowDirection m_nFlowDir;
        private PpObjectId m_oPpObjId;
        
        /// <summary>
        /// kUnknown is zero, so kIn is 1 and kOut is 2.
        /// </summary>
        public enum FlowDirection
        {
            kUnknown = 0,
            kIn,
            kOut
        }
        public PointData()
        {
            m_nFlowDir = FlowDirection.kUnknown;
        }

        /// <summary>
        /// Stores the three values as given, without checks.
        /// </summary>
        public PointData(Point3d oPoint, FlowDirection nFlowDir, PpObjectId oObjId)
        {
            m_oPoint = oPoint;
            m_nFlowDir = nFlowDir;
            m_oPpObjId = oObjId;
        }

        public PpObjectId ObjectId
        {
            get { return m_oPpObjId; }
            set { m_oPpObjId = value; }
        }

        public Point3d Point
        {
            get { return m_oPoint; }
            set { m_oPoint = value; }
        }

        public FlowDirection Direction
        {
            get { return m_nFlowDir; }
            set { m_nFlowDir = value; }
        }
    }
}
