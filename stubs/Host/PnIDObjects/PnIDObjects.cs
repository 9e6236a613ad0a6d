// Stand-in for the host's P&ID object model (Autodesk.ProcessPower.PnIDObjects): assets with their
// attachment points, lines and style, off-page connectors, line segments with their line objects
// (endlines, inline gaps), line object filters and P&ID annotations. Each class keeps its own
// attributes in its element of the stand-in drawing file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ProcessPower.PnIDObjects
{
    internal static class Xml
    {
        public static ObjectId Id(Database db, string handle)
        {
            ObjectId id;
            if (db == null || string.IsNullOrEmpty(handle) || !db.TryGetObjectId(new Handle(Convert.ToInt64(handle, 16)), out id))
                return ObjectId.Null;
            return id;
        }

        public static string Handle(ObjectId id) { return id.IsNull ? "" : id.Handle.ToString(); }
        public static Point3d Point(XElement e, string name) { string s = (string)e.Attribute(name); return s == null ? Point3d.Origin : Point3d.Parse(s); }
    }

    /// <summary>A P&amp;ID symbol: its class, tag, position, attachment points, connected lines and style.</summary>
    public partial class Asset : Entity
    {
        private Point3dCollection m_attachmentPoints = new Point3dCollection();
        private readonly List<string> m_lineHandles = new List<string>();
        private string m_styleHandle = "";
        private Point3d? m_leaderAnchor;

        public string ClassName { get; set; } = "";
        public string TagValue { get; set; } = "";
        public Point3d Position { get; set; }

        /// <summary>A copy of the symbol's attachment points.</summary>
        public Point3dCollection AttachmentPoints
        {
            get { return new Point3dCollection(m_attachmentPoints.ToArray()); }
            set { m_attachmentPoints = new Point3dCollection(value.ToArray()); }
        }

        /// <summary>The line segments joined to the symbol.</summary>
        public ObjectIdCollection LineSegmentIds
        {
            get { return new ObjectIdCollection(m_lineHandles.Select(h => Xml.Id(Database, h)).Where(id => !id.IsNull).ToArray()); }
        }

        public void AddLineSegment(ObjectId lineId) { m_lineHandles.Add(Xml.Handle(lineId)); }

        public ObjectId StyleId
        {
            get { return Xml.Id(Database, m_styleHandle); }
            set { m_styleHandle = Xml.Handle(value); }
        }

        public bool HasLeaderLine { get { return m_leaderAnchor.HasValue; } }
        public Point3d GetLeaderLineAnchorPoint() { return m_leaderAnchor ?? Position; }
        public void SetLeaderLineAnchorPoint(Point3d p) { m_leaderAnchor = p; }

        /// <summary>The symbol's box: its position and its attachment points.</summary>
        public override Extents3d GeometricExtents
        {
            get
            {
                Extents3d ext = new Extents3d(Position, Position);
                foreach (Point3d p in m_attachmentPoints)
                    ext.AddPoint(p);
                return ext;
            }
        }

        protected override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            ClassName = (string)e.Attribute("ClassName") ?? "";
            TagValue = (string)e.Attribute("Tag") ?? "";
            Position = Xml.Point(e, "Position");
            m_attachmentPoints = Point3dCollection.Parse((string)e.Attribute("AttachmentPoints"));
            m_lineHandles.AddRange(((string)e.Attribute("Lines") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            m_styleHandle = (string)e.Attribute("Style") ?? "";
            if (e.Attribute("LeaderAnchor") != null)
                m_leaderAnchor = Xml.Point(e, "LeaderAnchor");
        }

        protected override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("ClassName", ClassName);
            e.SetAttributeValue("Tag", TagValue);
            e.SetAttributeValue("Position", Position.ToXmlString());
            e.SetAttributeValue("AttachmentPoints", m_attachmentPoints.ToXmlString());
            e.SetAttributeValue("Lines", string.Join(";", m_lineHandles));
            e.SetAttributeValue("Style", m_styleHandle);
            if (m_leaderAnchor.HasValue)
                e.SetAttributeValue("LeaderAnchor", m_leaderAnchor.Value.ToXmlString());
        }
    }

    /// <summary>An off-page connector.</summary>
    public class OffPage : Asset { }

    /// <summary>An off-page connector drawn from a dynamic block.</summary>
    public class DynamicOffPage : OffPage { }

    /// <summary>Something placed on a line segment at a position: the base of endlines and inline gaps.</summary>
    public class LineObject
    {
        public LineObject(ObjectId objectId, Point3d position) { ObjectId = objectId; Position = position; }
        /// <summary>The object the line object refers to (for an endline, the object the line ends on).</summary>
        public ObjectId ObjectId { get; }
        public Point3d Position { get; }
    }

    /// <summary>The end of a line joined to another line or to an asset.</summary>
    public class EndlineObject : LineObject
    {
        public EndlineObject(ObjectId joinedId, Point3d position) : base(joinedId, position) { }
    }

    /// <summary>A gap in a line, drawn between two gap symbols.</summary>
    public class InlineGap : LineObject
    {
        public InlineGap(Point3d position, ObjectId gapSymbol1Id, ObjectId gapSymbol2Id) : base(ObjectId.Null, position) { GapSymbol1Id = gapSymbol1Id; GapSymbol2Id = gapSymbol2Id; }
        public ObjectId GapSymbol1Id { get; }
        public ObjectId GapSymbol2Id { get; }
    }

    public class LineObjectCollection : IEnumerable<LineObject>
    {
        private readonly List<LineObject> m_items;
        internal LineObjectCollection(IEnumerable<LineObject> items) { m_items = items.ToList(); }
        public int Count { get { return m_items.Count; } }
        public LineObject this[int index] { get { return m_items[index]; } }
        public IEnumerator<LineObject> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Picks the line objects a caller asks a line segment for.</summary>
    public abstract class LineObjectFilter
    {
        public abstract bool OnLineObject(LineObject lineObject);
    }

    /// <summary>A P&amp;ID line (pipe or signal line) through its vertices, with its line objects.</summary>
    public partial class LineSegment : VertexCurve
    {
        private readonly List<XElement> m_lineObjects = new List<XElement>();

        public string ClassName { get; set; } = "";
        public string TagValue { get; set; } = "";

        public void AddEndline(ObjectId joinedId, Point3d position)
        {
            m_lineObjects.Add(new XElement("Endline", new XAttribute("Target", Xml.Handle(joinedId)), new XAttribute("Position", position.ToXmlString())));
        }

        public void AddInlineGap(Point3d position, ObjectId gapSymbol1Id, ObjectId gapSymbol2Id)
        {
            m_lineObjects.Add(new XElement("InlineGap", new XAttribute("Position", position.ToXmlString()),
                new XAttribute("Gap1", Xml.Handle(gapSymbol1Id)), new XAttribute("Gap2", Xml.Handle(gapSymbol2Id))));
        }

        /// <summary>The line objects in order along the line, those the filter accepts (all without a filter).</summary>
        public LineObjectCollection GetLineObjectCollection(LineObjectFilter filter)
        {
            IEnumerable<LineObject> all = m_lineObjects.Select(ToLineObject).OrderBy(o => DistanceAlong(o.Position));
            return new LineObjectCollection(filter == null ? all : all.Where(filter.OnLineObject));
        }

        private LineObject ToLineObject(XElement e)
        {
            Point3d pos = Xml.Point(e, "Position");
            if (e.Name.LocalName == "InlineGap")
                return new InlineGap(pos, Xml.Id(Database, (string)e.Attribute("Gap1")), Xml.Id(Database, (string)e.Attribute("Gap2")));
            return new EndlineObject(Xml.Id(Database, (string)e.Attribute("Target")), pos);
        }

        private double DistanceAlong(Point3d p)
        {
            Point3dCollection v = Vertices;
            double along = 0, best = double.MaxValue, bestAlong = 0;
            for (int i = 1; i < v.Count; i++)
            {
                Point3d c = PolylineCurve3d.ClosestPointOnSpan(v[i - 1], v[i], p);
                if (c.DistanceTo(p) < best)
                {
                    best = c.DistanceTo(p);
                    bestAlong = along + v[i - 1].DistanceTo(c);
                }
                along += v[i - 1].DistanceTo(v[i]);
            }
            return bestAlong;
        }

        protected override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            ClassName = (string)e.Attribute("ClassName") ?? "";
            TagValue = (string)e.Attribute("Tag") ?? "";
            m_lineObjects.AddRange(e.Elements().Where(x => x.Name.LocalName == "Endline" || x.Name.LocalName == "InlineGap").Select(x => new XElement(x)));
        }

        protected override void WriteXml(XElement e)
        {
            base.WriteXml(e);
            e.SetAttributeValue("ClassName", ClassName);
            e.SetAttributeValue("Tag", TagValue);
            foreach (XElement o in m_lineObjects)
                e.Add(new XElement(o));
        }
    }

    /// <summary>
    /// The annotation side of an entity (a tag text or block that shows a property of its target). The
    /// stand-in keeps it in the entity's extension data: "PnIDAnnotation.Target" (the target's handle)
    /// and "PnIDAnnotation.FreeStanding".
    /// </summary>
    public class PnIDAnnotation
    {
        public const string TargetKey = "PnIDAnnotation.Target";
        public const string FreeStandingKey = "PnIDAnnotation.FreeStanding";

        public PnIDAnnotation(ObjectId annotationId)
        {
            Entity ent = (Entity)annotationId.GetObject(OpenMode.ForRead);
            string target, free;
            ent.ExtensionData.TryGetValue(TargetKey, out target);
            TargetId = Xml.Id(annotationId.Database, target);
            FreeStanding = ent.ExtensionData.TryGetValue(FreeStandingKey, out free) && string.Equals(free, "true", StringComparison.OrdinalIgnoreCase);
        }

        public bool FreeStanding { get; }
        public ObjectId TargetId { get; }

        /// <summary>Makes an entity an annotation of the target (a null target leaves it without one).</summary>
        public static void Attach(Entity annotation, ObjectId targetId, bool freeStanding)
        {
            annotation.ExtensionData[TargetKey] = Xml.Handle(targetId);
            annotation.ExtensionData[FreeStandingKey] = freeStanding ? "true" : "false";
        }
    }

    public static class AnnotationUtil
    {
        public static bool isPnIDAnnotationType(Entity ent)
        {
            return ent != null && ent.ExtensionData.ContainsKey(PnIDAnnotation.TargetKey);
        }

        public static bool isPnIDAnnotationType(ObjectId id)
        {
            return !id.IsNull && isPnIDAnnotationType(id.GetObject(OpenMode.ForRead) as Entity);
        }
    }
}
