/*
 * Builds two icons as geometries sized for a 20-by-20 area: a magnifying glass and a downward
 * chevron. Each getter creates new objects on every read, so no two callers share an instance.
 */
using System.Windows;
using System.Windows.Media;

namespace lordeTo.Icons.PathIcons
{
    public static class weldaVoPathIcons
    {
        public static Geometry weldaVoMagnifyingGlassIconW20H20
        {
            get
            {
                // The handle runs from (1,19) to (7,12). That end is about 7.07 from the lens
                // centre (12,7), so it meets the circle of radius 7.
                LineGeometry line = new LineGeometry();
                line.StartPoint = new Point(1, 19);
                line.EndPoint = new Point(7, 12);

                EllipseGeometry ellipse = new EllipseGeometry();
                ellipse.Center = new Point(12, 7);
                ellipse.RadiusX = 7;
                ellipse.RadiusY = 7;

                return new GeometryGroup() { Children = { line, ellipse } };
            }
        }
        public static Geometry weldaVoDownArrowIconW20H20
        {
            get
            {
                // The chevron's two strokes meet at the bottom near (8,18) to (9,18), with arms
                // rising to y=8 at each side.
                LineGeometry line1 = new LineGeometry();
                line1.StartPoint = new Point(1, 8);
                line1.EndPoint = new Point(9, 18);

                LineGeometry line2 = new LineGeometry();
                line2.StartPoint = new Point(8, 18);
                line2.EndPoint = new Point(18, 8);

                return new GeometryGroup() { Children = { line1, line2 } };
            }
        }
    }
}
