// Stand-in for the host's legacy P&ID helpers (Autodesk.ProcessPower.InternalUtils.Legacy): entity
// display names, the P&ID class test and the reducer end check.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.Styles;

namespace Autodesk.ProcessPower.InternalUtils.Legacy
{
    public static class Utils
    {
        /// <summary>The entity's kind as shown to the user (its class name; a P&amp;ID object's own class).</summary>
        public static string GetEntityDisplayName(Entity ent)
        {
            if (ent is Asset)
                return ((Asset)ent).ClassName;
            if (ent is LineSegment)
                return ((LineSegment)ent).ClassName;
            return ent == null ? string.Empty : ent.GetType().Name;
        }

        /// <summary>True for the P&amp;ID application's own objects: symbols, lines, styles and annotations.</summary>
        public static bool isPnIDClass(DBObject obj)
        {
            return obj is Asset || obj is LineSegment || obj is AssetStyle || AnnotationUtil.isPnIDAnnotationType(obj as Entity);
        }

        /// <summary>
        /// True when a line is joined to the wrong end of a reducer: the downstream line starts at the
        /// reducer's inlet (first attachment point) or the upstream line ends at its outlet (second).
        /// </summary>
        public static bool checkLineReducerConnection(Point3dCollection reducerAttachments, Point3d lineEndStartPoint, Point3d lineStartEndPoint, ObjectId lineEndId, ObjectId lineStartId)
        {
            if (reducerAttachments.Count < 2)
                return false;
            Tolerance t = Tolerance.Global;
            return lineEndStartPoint.IsEqualTo(reducerAttachments[0], t) || lineStartEndPoint.IsEqualTo(reducerAttachments[1], t);
        }
    }
}
