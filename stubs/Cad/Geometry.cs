// Stand-in for the CAD host's geometry library (Autodesk.AutoCAD.Geometry): points, vectors, extents,
// point collections, tolerances and the polyline curve's on-curve test.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public class Tolerance
    {
        public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
        public double EqualVector { get; }
        public double EqualPoint { get; }
        public static Tolerance Global { get; } = new Tolerance(1e-12, 1e-10);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public static Vector3d operator *(Vector3d v, double d) { return new Vector3d(v.X * d, v.Y * d, v.Z * d); }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public Vector3d Negate() { return new Vector3d(-X, -Y, -Z); }
    }

    public struct Point3d : IEquatable<Point3d>
    {
        public static readonly Point3d Origin = new Point3d(0, 0, 0);

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double DistanceTo(Point3d p) { return (p - this).Length; }
        public Vector3d GetAsVector() { return new Vector3d(X, Y, Z); }
        public bool IsEqualTo(Point3d p, Tolerance t) { return DistanceTo(p) <= t.EqualPoint; }
        public Point3d Add(Vector3d v) { return this + v; }
        /// <summary>Scales the point about a base point.</summary>
        public Point3d ScaleBy(double scaleFactor, Point3d fromPoint) { return fromPoint + (this - fromPoint) * scaleFactor; }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3d operator /(Point3d p, double d) { return new Point3d(p.X / d, p.Y / d, p.Z / d); }
        public static bool operator ==(Point3d a, Point3d b) { return a.Equals(b); }
        public static bool operator !=(Point3d a, Point3d b) { return !a.Equals(b); }

        public bool Equals(Point3d p) { return X == p.X && Y == p.Y && Z == p.Z; }
        public override bool Equals(object obj) { return obj is Point3d p && Equals(p); }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }

        /// <summary>Reads "x,y,z" (z may be left out), as the stand-in drawing file writes points.</summary>
        public static Point3d Parse(string s)
        {
            string[] p = s.Split(',');
            return new Point3d(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture),
                p.Length > 2 ? double.Parse(p[2], CultureInfo.InvariantCulture) : 0);
        }

        public string ToXmlString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z); }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }

        public void AddExtents(Extents3d e) { AddPoint(e.MinPoint); AddPoint(e.MaxPoint); }
    }

    public class Point3dCollection : Collection<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { foreach (Point3d p in points) Add(p); }

        /// <summary>Reads "x,y,z;x,y,z", the form ToXmlString writes.</summary>
        public static Point3dCollection Parse(string s)
        {
            Point3dCollection c = new Point3dCollection();
            if (!string.IsNullOrEmpty(s))
                foreach (string p in s.Split(';'))
                    c.Add(Point3d.Parse(p));
            return c;
        }

        public string ToXmlString() { return string.Join(";", System.Linq.Enumerable.Select(this, p => p.ToXmlString())); }
    }

    /// <summary>A polyline through points; a point is on it if it lies within the tolerance of one of its spans.</summary>
    public class PolylineCurve3d
    {
        private readonly Point3dCollection m_points;
        /// <summary>
        /// Keeps the caller's collection itself, so adding to or changing it later changes this
        /// curve; the host copies the points into its native curve when it is built.
        /// </summary>
        public PolylineCurve3d(Point3dCollection points) { m_points = points; }

        public bool IsOn(Point3d point, Tolerance tol)
        {
            if (m_points.Count == 1)
                return point.DistanceTo(m_points[0]) <= tol.EqualPoint;
            for (int i = 1; i < m_points.Count; i++)
                if (point.DistanceTo(ClosestPointOnSpan(m_points[i - 1], m_points[i], point)) <= tol.EqualPoint)
                    return true;
            return false;
        }

        /// <summary>The point of the span a-b nearest to p.</summary>
        public static Point3d ClosestPointOnSpan(Point3d a, Point3d b, Point3d p)
        {
            Vector3d d = b - a;
            double len2 = d.DotProduct(d);
            if (len2 == 0)
                return a;
            double t = Math.Max(0, Math.Min(1, (p - a).DotProduct(d) / len2));
            return a + d * t;
        }
    }
}
