/*
 * Builds closed GraphicsPath outlines of rectangles, where any chosen subset of the four corners
 * is rounded. Four overloads only turn their int, point or size arguments into a RectangleF and
 * pass them on to the RectangleF overload, which does all the drawing. That overload traces the
 * outline clockwise from the top-left corner. Each corner is either a 90-degree arc or two
 * straight lines that meet at the square corner, and straight edges join the corners.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    // this is a helper class that will make Rounded GraphicsPath objects for 
    // drawing with.
    class Paths
    {
        /// <summary>
        /// The values are bit flags so that corners can be combined with |. All is 15, which is the
        /// OR of the four single corners.
        /// </summary>
        public enum Corner: int
        {
            None = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 4,
            BottomRight = 8,
            All = 15
        }
        

        // The rest of the code handles creating paths for drawing shapes and controls
        // it is mostly just to make all of the drawing code much simpler in the main class.
        public static GraphicsPath RoundedRect(Rectangle rect, int cornerradius = 10, int margin = 0, Corner roundedcorners = (Corner.TopLeft | Corner.TopRight | Corner.BottomLeft | Corner.BottomRight))
        {
            // The int rectangle is widened to float, and the corner radius, margin and corner set
            // pass through unchanged.
            return Paths.RoundedRect(new RectangleF(rect.Left, rect.Top, rect.Width, rect.Height), cornerradius, margin, roundedcorners);
        }
        public static GraphicsPath RoundedRect(Point location, Size size, int cornerradius = 10, int margin = 0, Corner roundedcorners = (Corner.TopLeft | Corner.TopRight | Corner.BottomLeft | Corner.BottomRight))
        {
            return Paths.RoundedRect(new RectangleF(location.X, location.Y, size.Width, size.Height), cornerradius, margin, roundedcorners);
        }
        public static GraphicsPath RoundedRect(PointF location, SizeF size, int cornerradius = 10, int margin = 0, Corner roundedcorners = (Corner.TopLeft | Corner.TopRight | Corner.BottomLeft | Corner.BottomRight))
        {
            return Paths.RoundedRect(new RectangleF(location.X, location.Y, size.Width, size.Height), cornerradius, margin, roundedcorners);
        }
        public static GraphicsPath RoundedRect(int x, int y, int width, int height, int cornerradius = 10, int margin = 0, Corner roundedcorners = (Corner.TopLeft | Corner.TopRight | Corner.BottomLeft | Corner.BottomRight))
        {
            return Paths.RoundedRect(new RectangleF(x, y, width, height), cornerradius, margin, roundedcorners);
        }
        /// <summary>
        /// mg insets every point from every side and rad is the arc radius, so each arc's bounding
        /// box is a 2*rad square. For rect (0,2,100,20) with radius 5 and margin 1, the top-left
        /// arc box is (1,3,10,10), the top edge runs from (6,3) to (94,3), and the top-right arc
        /// box is (89,3,10,10). The straight edges assume width and height are at least 2*(rad+mg).
        /// </summary>
        public static GraphicsPath RoundedRect(RectangleF rect, int cornerradius = 10, int margin = 0, Corner roundedcorners = (Corner.TopLeft | Corner.TopRight | Corner.BottomLeft | Corner.BottomRight))
        {
            GraphicsPath p = new GraphicsPath();

            float mx = rect.X, my = rect.Y, width = rect.Width, height = rect.Height, mg = margin, rad = cornerradius;


            // 90 degree arc, starting at 180
            p.StartFigure();

            // The test masks out one flag, so the other bits in roundedcorners don't affect this
            // corner. GDI+ angles run clockwise from the positive x axis, so start 180 with sweep
            // 90 draws the top-left quarter.
            if ((roundedcorners & Paths.Corner.TopLeft) == Paths.Corner.TopLeft)
                p.AddArc(new RectangleF(mx + mg, my + mg, 2 * rad, 2 * rad), 180, 90);
            else
            {
                // The square corner starts and ends at the same points as the arc it replaces,
                // (mx+mg, my+mg+rad) and (mx+mg+rad, my+mg). The adjoining edges therefore connect
                // the same way whether or not the corner is rounded.
                p.AddLine(new PointF(mx + mg, my + mg + rad), new PointF(mx + mg, my + mg));
                p.AddLine(new PointF(mx + mg, my + mg), new PointF(mx + mg + rad, my + mg));
            }

            // side of rectangle
            p.AddLine(new PointF(mx + mg + rad, my + mg), new PointF(mx + width - mg - rad, my + mg));

            // same code as above, with a rotation.
            if ((roundedcorners & Paths.Corner.TopRight) == Paths.Corner.TopRight)
                p.AddArc(new RectangleF(mx + width - mg - 2 * rad, my + mg, 2 * rad, 2 * rad), 270, 90);
            else
            {
                p.AddLine(new PointF(mx + width - mg - rad, my + mg), new PointF(mx + width - mg, my + mg));
                p.AddLine(new PointF(mx + width - mg, my + mg), new PointF(mx + width - mg, my + mg + rad));
            }

            // side of rectangle
            p.AddLine(new PointF(mx + width - mg, my + mg + rad), new PointF(mx + width - mg, my + height - mg - rad));

            // same code as above, with a rotation.
            if ((roundedcorners & Paths.Corner.BottomRight) == Paths.Corner.BottomRight)
                p.AddArc(new RectangleF(mx + width - mg - 2 * rad, my + height - mg - 2 * rad, 2 * rad, 2 * rad), 0, 90);
            else
            {
                p.AddLine(new PointF(mx + width - mg, my + height - mg - rad), new PointF(mx + width - mg, my + height - mg));
                p.AddLine(new PointF(mx + width - mg, my + height - mg), new PointF(mx + width - mg - rad, my + height - mg));
            }

            // side of rectangle
            p.AddLine(new PointF(mx + width - mg - rad, my + height - mg), new PointF(mx + mg + rad, my + height - mg));

            // same code as above, with a rotation.
            if ((roundedcorners & Paths.Corner.BottomLeft) == Paths.Corner.BottomLeft)
                p.AddArc(new RectangleF(mx + mg, my + height - mg - 2 * rad, 2 * rad, 2 * rad), 90, 90);
            else
            {
                p.AddLine(new PointF(mx + mg + rad, my + height - mg), new PointF(mx + mg, my + height - mg));
                p.AddLine(new PointF(mx + mg, my + height - mg), new PointF(mx + mg, my + height - mg - rad));
            }
            // final side of rectangle (closes figure)
            p.AddLine(new PointF(mx + mg, my + height - mg - rad), new PointF(mx + mg, my + mg + rad));
            // CloseFigure joins the end of the left edge back to the top-left start point.
            p.CloseFigure();
            
            // The caller owns the returned path and must dispose it.
            return p;
        }
    }
}
