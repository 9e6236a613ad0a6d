// Stand-in for the CAD host's entity classes (Autodesk.AutoCAD.DatabaseServices): curves, texts,
// dimensions, blocks, the block table with its model space, extents, closest points and intersections.
// Each class keeps its own attributes in its element of the stand-in drawing file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }

    public class ObjectIdCollection : Collection<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { foreach (ObjectId id in ids) Add(id); }
    }

    public partial class Entity
    {
        /// <summary>Named values the host's applications attach to an entity (kept in the drawing file as &lt;Data Name Value/&gt;).</summary>
        public IDictionary<string, string> ExtensionData { get; } = new Dictionary<string, string>();

        /// <summary>Throws NullExtents for an entity without geometry.</summary>
        public virtual Extents3d GeometricExtents { get { throw new Exception(ErrorStatus.NullExtents); } }

        /// <summary>
        /// This stub finds intersections only between the straight spans of vertex curves and
        /// lines, and between those spans and circles, working in the XY plane and ignoring the
        /// graphic system markers. AutoCAD intersects the true geometry of every entity type, so
        /// rays, text and blocks give no points here.
        /// </summary>
        public void IntersectWith(Entity entity, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
        {
            bool extendThis = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth;
            bool extendOther = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
            foreach (object a in GetPieces())
                foreach (object b in entity.GetPieces())
                    foreach (Point3d p in Geom.Intersect(a, extendThis, b, extendOther))
                        if (!points.Contains(p))
                            points.Add(p);
        }

        /// <summary>The entity's geometry as spans (Point3d[2]) and circles (Circle), for intersections.</summary>
        internal virtual IEnumerable<object> GetPieces() { return Enumerable.Empty<object>(); }

        private void ReadExtensionData(XElement e)
        {
            foreach (XElement d in e.Elements("Data"))
                ExtensionData[(string)d.Attribute("Name")] = (string)d.Attribute("Value");
        }

        private void WriteExtensionData(XElement e)
        {
            foreach (KeyValuePair<string, string> d in ExtensionData)
                e.Add(new XElement("Data", new XAttribute("Name", d.Key), new XAttribute("Value", d.Value ?? "")));
        }

        internal static Extents3d ExtentsOf(IEnumerable<Point3d> points)
        {
            Point3d[] pts = points.ToArray();
            if (pts.Length == 0)
                throw new Exception(ErrorStatus.NullExtents);
            Extents3d ext = new Extents3d(pts[0], pts[0]);
            foreach (Point3d p in pts)
                ext.AddPoint(p);
            return ext;
        }

        internal static Point3d ReadPoint(XElement e, string name)
        {
            string s = (string)e.Attribute(name);
            return s == null ? Point3d.Origin : Point3d.Parse(s);
        }

        internal static double ReadDouble(XElement e, string name, double dflt)
        {
            string s = (string)e.Attribute(name);
            return s == null ? dflt : double.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    internal static class Geom
    {
        public static IEnumerable<Point3d> Intersect(object a, bool extendA, object b, bool extendB)
        {
            Point3d[] sa = a as Point3d[], sb = b as Point3d[];
            if (sa != null && sb != null)
                return SpanSpan(sa, extendA, sb, extendB);
            if (sa != null && b is Circle)
                return SpanCircle(sa, extendA, (Circle)b);
            if (sb != null && a is Circle)
                return SpanCircle(sb, extendB, (Circle)a);
            return Enumerable.Empty<Point3d>();
        }

        private static IEnumerable<Point3d> SpanSpan(Point3d[] a, bool extendA, Point3d[] b, bool extendB)
        {
            double dax = a[1].X - a[0].X, day = a[1].Y - a[0].Y, dbx = b[1].X - b[0].X, dby = b[1].Y - b[0].Y;
            double den = dax * dby - day * dbx;
            if (Math.Abs(den) < 1e-12)
                yield break;
            double t = ((b[0].X - a[0].X) * dby - (b[0].Y - a[0].Y) * dbx) / den;
            double u = ((b[0].X - a[0].X) * day - (b[0].Y - a[0].Y) * dax) / den;
            if ((extendA || InRange(t)) && (extendB || InRange(u)))
                yield return a[0] + (a[1] - a[0]) * t;
        }

        private static IEnumerable<Point3d> SpanCircle(Point3d[] s, bool extend, Circle c)
        {
            double dx = s[1].X - s[0].X, dy = s[1].Y - s[0].Y, fx = s[0].X - c.Center.X, fy = s[0].Y - c.Center.Y;
            double qa = dx * dx + dy * dy, qb = 2 * (fx * dx + fy * dy), qc = fx * fx + fy * fy - c.Radius * c.Radius;
            double disc = qb * qb - 4 * qa * qc;
            if (qa == 0 || disc < 0)
                yield break;
            double root = Math.Sqrt(disc);
            foreach (double t in root == 0 ? new[] { -qb / (2 * qa) } : new[] { (-qb - root) / (2 * qa), (-qb + root) / (2 * qa) })
                if (extend || InRange(t))
                    yield return s[0] + (s[1] - s[0]) * t;
        }

        private static bool InRange(double t) { return t >= -1e-10 && t <= 1 + 1e-10; }
    }

    public abstract class Curve : Entity
    {
        public virtual Point3d StartPoint { get; set; }
        public virtual Point3d EndPoint { get; set; }

        /// <summary>
        /// This stub ignores extend and only measures the straight spans; a curve without spans,
        /// such as a ray, gives its start point. AutoCAD measures the real curve and extends it
        /// when extend is true.
        /// </summary>
        public virtual Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            Point3d best = StartPoint;
            foreach (Point3d[] s in GetPieces().OfType<Point3d[]>())
            {
                Point3d p = PolylineCurve3d.ClosestPointOnSpan(s[0], s[1], givenPoint);
                if (p.DistanceTo(givenPoint) < best.DistanceTo(givenPoint))
                    best = p;
            }
            return best;
        }
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }

        public override Extents3d GeometricExtents { get { return ExtentsOf(new[] { StartPoint, EndPoint }); } }
        internal override IEnumerable<object> GetPieces() { yield return new[] { StartPoint, EndPoint }; }

        protected internal override void ReadXml(XElement e) { base.ReadXml(e); StartPoint = ReadPoint(e, "StartPoint"); EndPoint = ReadPoint(e, "EndPoint"); }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("StartPoint", StartPoint.ToXmlString()); e.SetAttributeValue("EndPoint", EndPoint.ToXmlString()); }
    }

    public class Circle : Curve
    {
        public Circle() { Normal = new Vector3d(0, 0, 1); }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }

        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; }
        public double Radius { get; set; }
        public override Point3d StartPoint { get { return Center + new Vector3d(Radius, 0, 0); } }
        public override Point3d EndPoint { get { return StartPoint; } }

        public override Extents3d GeometricExtents
        {
            // The circle's Normal is ignored here, so the extents are always the square in XY; in
            // AutoCAD they follow the circle's orientation.
            get { return ExtentsOf(new[] { Center - new Vector3d(Radius, Radius, 0), Center + new Vector3d(Radius, Radius, 0) }); }
        }

        public override Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            Vector3d v = new Point3d(givenPoint.X, givenPoint.Y, Center.Z) - Center;
            return v.Length == 0 ? StartPoint : Center + v * (Radius / v.Length);
        }

        internal override IEnumerable<object> GetPieces() { yield return this; }

        protected internal override void ReadXml(XElement e) { base.ReadXml(e); Center = ReadPoint(e, "Center"); Radius = ReadDouble(e, "Radius", 0); }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("Center", Center.ToXmlString()); e.SetAttributeValue("Radius", Radius.ToString(CultureInfo.InvariantCulture)); }
    }

    /// <summary>Shared part of the stand-in's curves made of vertices (polylines, leaders, the P&amp;ID line segment).</summary>
    public abstract class VertexCurve : Curve
    {
        private Point3dCollection m_vertices = new Point3dCollection();

        /// <summary>A copy of the vertices.</summary>
        public Point3dCollection Vertices { get { return new Point3dCollection(m_vertices.ToArray()); } }
        public void AppendVertex(Point3d p) { m_vertices.Add(p); }
        public int NumberOfVertices { get { return m_vertices.Count; } }
        public override Point3d StartPoint { get { return m_vertices.Count > 0 ? m_vertices[0] : Point3d.Origin; } }
        public override Point3d EndPoint { get { return m_vertices.Count > 0 ? m_vertices[m_vertices.Count - 1] : Point3d.Origin; } }

        public override Extents3d GeometricExtents { get { return ExtentsOf(m_vertices); } }

        internal override IEnumerable<object> GetPieces()
        {
            for (int i = 1; i < m_vertices.Count; i++)
                yield return new[] { m_vertices[i - 1], m_vertices[i] };
        }

        protected internal override void ReadXml(XElement e) { base.ReadXml(e); m_vertices = Point3dCollection.Parse((string)e.Attribute("Vertices")); }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("Vertices", m_vertices.ToXmlString()); }
    }

    public class Polyline : VertexCurve { }
    public class Polyline2d : VertexCurve { }
    public class Polyline3d : VertexCurve { }
    public class Leader : VertexCurve { }

    public class Mline : Entity { }

    /// <summary>A half line (Ray) or infinite line (Xline) through BasePoint.</summary>
    public class Ray : Curve
    {
        public Point3d BasePoint { get; set; }
        public override Point3d StartPoint { get { return BasePoint; } }
        protected internal override void ReadXml(XElement e) { base.ReadXml(e); BasePoint = ReadPoint(e, "BasePoint"); }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("BasePoint", BasePoint.ToXmlString()); }
    }

    public class Xline : Ray { }

    public class BlockReference : Entity
    {
        public Point3d Position { get; set; }
        public string Name { get; set; } = "";

        /// <summary>
        /// The extents here are only the insertion point, unlike AutoCAD, where they cover the
        /// geometry of the referenced block.
        /// </summary>
        public override Extents3d GeometricExtents { get { return ExtentsOf(new[] { Position }); } }
        protected internal override void ReadXml(XElement e) { base.ReadXml(e); Position = ReadPoint(e, "Position"); Name = (string)e.Attribute("Name") ?? ""; }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("Position", Position.ToXmlString()); e.SetAttributeValue("Name", Name); }
    }

    /// <summary>A table, placed like a block.</summary>
    public class Table : BlockReference { }

    /// <summary>Single-line text; its extents run from Position, one character as wide as Height.</summary>
    public class DBText : Entity
    {
        public Point3d Position { get; set; }
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 1;

        public override Extents3d GeometricExtents
        {
            get
            {
                if (TextString.Length == 0)
                    throw new Exception(ErrorStatus.NullExtents);
                // The width here is the character count times the height, unlike AutoCAD, which
                // measures the text with its font.
                return ExtentsOf(new[] { Position, Position + new Vector3d(TextString.Length * Height, Height, 0) });
            }
        }

        protected internal override void ReadXml(XElement e) { base.ReadXml(e); Position = ReadPoint(e, "Position"); TextString = (string)e.Attribute("TextString") ?? ""; Height = ReadDouble(e, "Height", 1); }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("Position", Position.ToXmlString()); e.SetAttributeValue("TextString", TextString); e.SetAttributeValue("Height", Height.ToString(CultureInfo.InvariantCulture)); }
    }

    public class AttributeDefinition : DBText { }

    /// <summary>Paragraph text, hanging from its top-left Location; empty text has no extents.</summary>
    public class MText : Entity
    {
        public Point3d Location { get; set; }
        public string Contents { get; set; } = "";
        public double TextHeight { get; set; } = 1;

        public override Extents3d GeometricExtents
        {
            get
            {
                if (Contents.Length == 0)
                    throw new Exception(ErrorStatus.NullExtents);
                return ExtentsOf(new[] { Location, Location + new Vector3d(Contents.Length * TextHeight, -TextHeight, 0) });
            }
        }

        protected internal override void ReadXml(XElement e) { base.ReadXml(e); Location = ReadPoint(e, "Location"); Contents = (string)e.Attribute("Contents") ?? ""; TextHeight = ReadDouble(e, "TextHeight", 1); }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("Location", Location.ToXmlString()); e.SetAttributeValue("Contents", Contents); e.SetAttributeValue("TextHeight", TextHeight.ToString(CultureInfo.InvariantCulture)); }
    }

    /// <summary>
    /// Every dimension except OrdinateDimension keeps the Entity default here, which throws
    /// NullExtents, unlike AutoCAD, where dimensions have extents.
    /// </summary>
    public abstract class Dimension : Entity { }

    public class AlignedDimension : Dimension { }
    public class RotatedDimension : Dimension { }
    public class AngularDimension : Dimension { }
    public class DiametricDimension : Dimension { }
    public class OrdinateDimension : Dimension
    {
        public Point3d DefiningPoint { get; set; }
        public Point3d LeaderEndPoint { get; set; }
        public Point3d TextPosition { get; set; }
        public override Extents3d GeometricExtents { get { return ExtentsOf(new[] { DefiningPoint, LeaderEndPoint, TextPosition }); } }

        protected internal override void ReadXml(XElement e) { base.ReadXml(e); DefiningPoint = ReadPoint(e, "DefiningPoint"); LeaderEndPoint = ReadPoint(e, "LeaderEndPoint"); TextPosition = ReadPoint(e, "TextPosition"); }
        protected internal override void WriteXml(XElement e) { base.WriteXml(e); e.SetAttributeValue("DefiningPoint", DefiningPoint.ToXmlString()); e.SetAttributeValue("LeaderEndPoint", LeaderEndPoint.ToXmlString()); e.SetAttributeValue("TextPosition", TextPosition.ToXmlString()); }
    }
    public class RadialDimension : Dimension { }
    public class RadialDimensionLarge : Dimension { }
    public class ArcDimension : Dimension { }

    /// <summary>The drawing's block table; the stand-in holds one record, model space.</summary>
    public class BlockTable : DBObject
    {
        public ObjectId this[string key]
        {
            get
            {
                BlockTableRecord r = Database.Objects.OfType<BlockTableRecord>().FirstOrDefault(b => string.Equals(b.Name, key, StringComparison.OrdinalIgnoreCase));
                // Only model space exists in this stub, and it is created on first lookup; any
                // other key, paper space included, throws KeyNotFound, while AutoCAD's block table
                // also holds paper space and the drawing's blocks.
                if (r == null && string.Equals(key, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase))
                    return Database.AddDBObject(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
                if (r == null)
                    throw new Exception(ErrorStatus.KeyNotFound, key);
                return r.ObjectId;
            }
        }
    }

    /// <summary>A block table record; model space holds every entity of the drawing.</summary>
    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public string Name { get; set; } = "";

        public BlockTableRecordEnumerator GetEnumerator()
        {
            // This stub lists every live entity of the database for any record, unlike AutoCAD,
            // which lists only the entities owned by that record.
            return new BlockTableRecordEnumerator(Database.Objects.OfType<Entity>().Select(o => o.ObjectId).ToList());
        }

        IEnumerator<ObjectId> IEnumerable<ObjectId>.GetEnumerator() { return GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        protected internal override void ReadXml(XElement e) { Name = (string)e.Attribute("Name") ?? ""; }
        protected internal override void WriteXml(XElement e) { e.SetAttributeValue("Name", Name); }
    }

    public class BlockTableRecordEnumerator : IEnumerator<ObjectId>
    {
        private readonly List<ObjectId> m_ids;
        private int m_index = -1;
        internal BlockTableRecordEnumerator(List<ObjectId> ids) { m_ids = ids; }
        public ObjectId Current { get { return m_ids[m_index]; } }
        object System.Collections.IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++m_index < m_ids.Count; }
        public void Reset() { m_index = -1; }
        public void Dispose() { }
    }

    public partial class Database
    {
        /// <summary>The drawing's block table, made on first use.</summary>
        public ObjectId BlockTableId
        {
            get
            {
                BlockTable t = Objects.OfType<BlockTable>().FirstOrDefault();
                return t != null ? t.ObjectId : AddDBObject(new BlockTable());
            }
        }
    }
}
