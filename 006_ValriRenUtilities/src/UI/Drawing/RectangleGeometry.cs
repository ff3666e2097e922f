using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ValriRen.Utilities.UI.Drawing
{
    /// <summary>
    /// used to sort a list of sizes in ascending order
    /// </summary>
    public class CompareSizeAscending : IComparer<Size>
    {
        /// <summary>
        /// ascending compare of a list of sizes.
        /// </summary>
        /// <param name="r1">first size</param>
        /// <param name="r2">second size</param>
        /// <returns>Result of compare</returns>
        public int Compare(Size r1, Size r2)
        {
            // Multiply the two rectangles' widths by their heights.
            int A1 = r1.Width * r1.Height;
            // Areas are int products, so a size whose area exceeds int.MaxValue wraps in the
            // default unchecked context.
            int A2 = r2.Width * r2.Height;

            // Compare the areas.
            int result = (0);
            // The three tests are exclusive, giving -1, 0 or 1 like A1.CompareTo(A2). Equal areas
            // compare as 0, and List.Sort is unstable, so sizes of the same area come back in no
            // fixed order.
            if (A1 < A2) result = (-1);
            if (A1 == A2) result = (0);
            if (A1 > A2) result = (1);

            return result;
        }
    }

    /// <summary>
    /// used to sort a list of sizes in descending order
    /// </summary>
    public class CompareSizeDescending : IComparer<Size>
    {
        /// <summary>
        /// descending compare of a list of sizes.
        /// </summary>
        /// <param name="r2">first size</param>
        /// <param name="r1">second size</param>
        /// <returns>Result of compare</returns>
        public int Compare(Size r2, Size r1)
        {
            // Multiply the two rectangles' widths by their heights.
            int A1 = r1.Width * r1.Height;
            // The parameters are declared as (r2, r1) but A1 is taken from r1, which reverses the
            // comparison so larger areas sort first.
            int A2 = r2.Width * r2.Height;

            // Compare the areas.
            int result = 0;
            if (A1 < A2) result = (-1);
            if (A1 == A2) result = (0);
            if (A1 > A2) result = (1);

            return result;
        }
    }

    /// <summary>
    /// used to sort a list of rectangles in ascending order
    /// </summary>
    public class CompareRectangleAscending : IComparer<Rectangle>
    {
        /// <summary>
        /// ascending compare of a list of rectangles.
        /// </summary>
        /// <param name="r1">first rectangle</param>
        /// <param name="r2">second rectangle</param>
        /// <returns>Result of compare</returns>
        public int Compare(Rectangle r1, Rectangle r2)
        {
            // Multiply the two rectangles' widths by their heights.
            int A1 = r1.Width * r1.Height;
            // Ordering is by area only, so rectangles at different positions with the same area
            // compare equal.
            int A2 = r2.Width * r2.Height;

            // Compare the areas.
            int result = (0);
            if (A1 < A2) result = (-1);
            if (A1 == A2) result = (0);
            if (A1 > A2) result = (1);

            return result;
        }
    }


    /// <summary>
    /// used to sort a list of rectangles in descending order
    /// </summary>
    public class CompareRectangleDescending : IComparer<Rectangle>
    {
        /// <summary>
        /// descending compare of a list of rectangles.
        /// </summary>
        /// <param name="r2">first rectangle</param>
        /// <param name="r1">second rectangle</param>
        /// <returns>Result of compare</returns>
        public int Compare(Rectangle r2, Rectangle r1)
        {
            // Multiply the two rectangles' widths by their heights.
            int A1 = r1.Width * r1.Height;
            // As in the size version, the swapped parameter names reverse the order so the largest
            // area comes first.
            int A2 = r2.Width * r2.Height;

            // Compare the areas.
            int result = 0;
            if (A1 < A2) result = (-1);
            if (A1 == A2) result = (0);
            if (A1 > A2) result = (1);

            return result;
        }
    }


    /// <summary>
    /// sides class, used for various functions
    /// </summary>
    public class Sides
    {
        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>
        /// The top.
        /// </value>
        public int Top { get; set; }
        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>
        /// The left.
        /// </value>
        public int Left { get; set; }
        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        /// <value>
        /// The right.
        /// </value>
        public int Right { get; set; }
        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>
        /// The bottom.
        /// </value>
        public int Bottom { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Sides"/> class.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        public Sides(int left, int top, int right, int bottom)
        {
            // Arguments are in left, top, right, bottom order, as with Rectangle.FromLTRB.
            Top = top;
            Left = left;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sides"/> class.
        /// </summary>
        public Sides()
        {
            Top = 0;
            Left = 0;
            Right = 0;
            Bottom = 0;
        }
    }

    /// <summary>
    /// Rectangle Geometry Routines, a mixture of well known variants combined
    /// together with some additional ones specific to this application.
    /// </summary>
    public class RectangleGeometry
    {
        /// <summary>
        /// function to sort a list of rectangles in descending order
        /// </summary>
        /// <param name="rects">list of rectangles to sort</param>
        /// <returns>largest rectangle</returns>
        public Rectangle GetLargest(List<Rectangle> rects)
        {
            // This sorts the caller's list in place, so its order is changed after the call. An
            // empty list gives an all-zero rectangle.
            if (rects.Count > 0)
            {
                rects.Sort(new CompareRectangleDescending());
                return rects[0];
            }
            else
                return new Rectangle();

        }


        /// <summary>
        /// Gets the smallest rect.
        /// </summary>
        /// <param name="rects">The rects.</param>
        /// <returns>smallest rectangle</returns>
        public Rectangle GetSmallest(List<Rectangle> rects)
        {
            // This sorts the caller's list in place, smallest area first. An empty list gives an
            // all-zero rectangle.
            if (rects.Count > 0)
            {
                rects.Sort(new CompareRectangleAscending());
                return rects[0];
            }
            else
                return new Rectangle();
        }

        /// <summary>
        /// function to sort a list of sizes in descending order
        /// </summary>
        /// <param name="rects">list of sizes to sort</param>
        /// <returns>largest size</returns>
        public Size GetLargest(List<Size> rects)
        {
            // This sorts the caller's list in place, largest area first. An empty list gives an
            // all-zero size.
            if (rects.Count > 0)
            {
                rects.Sort(new CompareSizeDescending());
                return rects[0];
            }
            else
                return new Size();
        }
        /// <summary>
        /// function to sort a list of sizes in ascending order
        /// </summary>
        /// <param name="rects">list of sizes to sort</param>
        /// <returns>smallest size</returns>
        public Size GetSmallest(List<Size> rects)
        {
            // This sorts the caller's list in place, smallest area first. An empty list gives an
            // all-zero size.
            if (rects.Count > 0)
            {
                rects.Sort(new CompareSizeAscending());
                return rects[0];
            }
            else
                return new Size();
        }

        /// <summary>
        /// helper function to resize and translate a rectangle
        /// from one sized display/image to another sized 
        /// display/image.
        /// </summary>
        /// <param name="old_canval_size">the current canvas size of rectangle</param>
        /// <param name="new_canvas_size">the canvas size to translate it to</param>
        /// <param name="rectangle">a rectangle specific to the "old canvas size"</param>
        /// <returns>a rectangle specific to the new canvas size</returns>
        public Rectangle ScaleRectangle(Size old_canval_size, Size new_canvas_size, Rectangle rectangle)
        {
            // Scaling is per axis. For example, old 100x50 and new 200x100 give 2 and 2, so
            // (10,10,20,20) becomes (20,20,40,40). Position and size are scaled together, with no
            // separate translation.
            Matrix myMatrix = new Matrix();

            float scalex = ((float)new_canvas_size.Width / (float)old_canval_size.Width);
            float scaley = ((float)new_canvas_size.Height / (float)old_canval_size.Height);

            myMatrix.Scale(scalex, scaley, MatrixOrder.Append);

            // since there is no a grahpic drawing surface available outside of a relevent
            // control, we have to attach it to something that would not be drawn, and will
            // still give us the proper drawing surface dimensions.
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            using (System.Drawing.Graphics g = form.CreateGraphics())
            {
                g.Transform = myMatrix;

                System.Drawing.Drawing2D.GraphicsPath myPath = new GraphicsPath();

                myPath.AddRectangle(rectangle);
                // Scaling is applied to the path's own points, and those are what get read back below.
                myPath.Transform(myMatrix);

                Point[] points = new Point[4];
                Rectangle newR = new Rectangle();

                // A rectangle path has four corners. Any other count leaves four zero points, which
                // still pass IsPointsRectangle and give an all-zero rectangle.
                if (myPath.PathPoints.Length == 4)
                {
                    for (int i = 0; i < myPath.PathPoints.Length; i++)
                    {
                        // Point.Ceiling rounds each corner up, so 10.2 becomes 11. Because both
                        // corners round up, the width or height can differ by one from the exactly
                        // scaled value.
                        points[i] = Point.Ceiling(myPath.PathPoints[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        points[i] = new Point();
                    }
                }
                // The path corners come in the order top-left, top-right, bottom-right, bottom-left,
                // which is the order IsPointsRectangle checks.
                newR = GetRectangleFromPoints(points);

                return newR;
            }
        }

        /// <summary>
        /// helper function to get the four points describing a rectangle.
        /// </summary>
        /// <param name="rect">a rectangle to work on.</param>
        /// <returns>four points that describe the passed in rectangle.</returns>
        public Point[] GetPointsFromRectangle(Rectangle rect)
        {
            // The order is top-left, top-right, bottom-right, bottom-left. IsPointsRectangle and
            // GetRectangleFromPoints index the array by this order. Right and Bottom are X+Width
            // and Y+Height.
            Point[] points = new Point[4];

            points[0] = new Point(rect.X, rect.Y);
            points[1] = new Point(rect.Right, rect.Y);
            points[2] = new Point(rect.Right, rect.Bottom);
            points[3] = new Point(rect.X, rect.Bottom);

            return points;
        }

        /// <summary>
        /// helper function to check to see that this an array of four points
        /// that make up a rectangle
        /// </summary>
        /// <param name="points">an array of 4 points</param>
        /// <returns>true if this points describes a rectangle, false otherwise</returns>
        public bool IsPointsRectangle(Point[] points)
        {
            bool b = false;
            // This checks only that the four points are axis aligned in the corner order above.
            // Four equal points also pass.
            if (points.Length == 4)
            {
                if (points[0].X == points[3].X &&
                    points[0].Y == points[1].Y &&
                    points[1].X == points[2].X &&
                    points[2].Y == points[3].Y)
                {
                    b = true;
                }
            }
            return b;
        }

        /// <summary>
        /// helper function to gets a rectangle from following 4 points.
        /// </summary>
        /// <param name="points">The four points describing the rectangle</param>
        /// <returns>a rectangle</returns>
        public Rectangle GetRectangleFromPoints(Point[] points)
        {
            if (IsPointsRectangle(points))
            {
                // Corner 0 is read as left/top and corner 2 as right/bottom. Points with those
                // corners swapped give a negative width or height.
                return Rectangle.FromLTRB(points[0].X, points[0].Y, points[2].X, points[2].Y);
            }
            else
                return new Rectangle();
        }

        /// <summary>
        /// function to check if a point is in a list of rectangles.
        /// </summary>
        /// <param name="point">the X,Y coordinates to check.</param>
        /// <param name="rects">a list of rectangle to test it with.</param>
        /// <returns>true if the point is inside the list of rectangles, false otherwise.</returns>
        public bool IsPointInside(Point point, List<Rectangle> rects)
        {
            bool b = false;
            for (int i = 0; i < rects.Count; i++)
            {
                // An empty list gives false.
                if (rects[i].Contains(point))
                {
                    b = true;
                    break;
                }
            }
            return b;
        }


        /// <summary>
        /// helper function that splits a rectangle at the Y axios
        /// in relation to the point passed in.  It adjusts the height
        /// of the rectangle to point.Y, and adds another rectangle
        /// for the remainder.
        /// </summary>
        /// <param name="point">the X/Y axis to cut along</param>
        /// <param name="rect">the rectangle to split or slice</param>
        /// <returns>two rectangles independantly describing the slice</returns>
        public Rectangle[] SplitRectangleAtY(Point point, Rectangle rect)
        {
            Rectangle[] new_rects = new Rectangle[2];

            // Only point.Y is used. For example, Y=10 with Height=30 cut at 25 gives heights 15
            // and 15. A cut outside Y..Bottom gives a negative height.
            new_rects[0] = new Rectangle(rect.Location, new Size(rect.Width, point.Y - rect.Location.Y));
            new_rects[1] = new Rectangle(new Point(rect.Location.X, point.Y), new Size(rect.Width, rect.Bottom - point.Y));

            return new_rects;
        }


        /// <summary>
        /// function that merges rectangles at the Y-Axis.
        /// X values and widths have to be equal for the 
        /// merge take place.  All rectangles, this applies to
        /// that have equal X values and Widths are merged
        /// into one larger rectangle.
        /// </summary>
        /// <param name="rectangles">a list of rectangles to merge</param>
        public void MergeYAxisIntersectingRectangles(ref List<Rectangle> rectangles)
        {
            // Two rectangles with the same X and Width whose edges touch vertically are replaced
            // by their union. For example, (0,0,10,5) and (0,5,10,5) become (0,0,10,10). This
            // repeats until no such pair remains. After the first merge the caller's variable
            // refers to a new list, and the list passed in is not modified.
            int pass_limit = rectangles.Count;
            int number_of_rects = rectangles.Count;
            List<Rectangle> new_List = new List<Rectangle>();
            int hit_rect = (-1);

            for (int i = 0; i < pass_limit; i++)
            {
                Rectangle union = new Rectangle();

                for (int j = 0; j < number_of_rects; j++)
                {
                    if (j != i)
                    {
                        // Only exact edge contact counts. Overlapping rectangles are not merged
                        // here.
                        if ((rectangles[i].Bottom == rectangles[j].Y) ||
                           (rectangles[i].Y == rectangles[j].Bottom))
                        {
                            if ((rectangles[i].X == rectangles[j].X) &&
                               (rectangles[i].Width == rectangles[j].Width))
                            {
                                union = Rectangle.Union(rectangles[i], rectangles[j]);
                                hit_rect = j;
                                break;
                            }
                        }
                    }
                }
                if (hit_rect > -1)
                {
                    // The rebuilt list puts the union first and keeps the other rectangles in
                    // their previous order.
                    new_List = new List<Rectangle>();
                    new_List.Add(union);
                    for (int k = 0; k < rectangles.Count; k++)
                    {
                        if (k != i)
                        {
                            if (k != hit_rect)
                                new_List.Add(rectangles[k]);
                        }
                    }
                    rectangles = new_List;
                    pass_limit = rectangles.Count;
                    number_of_rects = rectangles.Count;
                    // -1 because the loop increment brings the scan back to index 0 over the
                    // rebuilt list.
                    i = -1;
                    hit_rect = -1;
                }
            }
        }


        /// <summary>
        /// function to compare the Y axis of a rectangle(excluding the
        /// Height) against a single Y axis point.  This is in relation or frame of
        /// reference to a single point.  This function will tell wether a point is inside,
        /// false is returned for (outside or positive both axis), as well as for 
        /// (Top Axis, and Bottom Axis values).  This function is to be used when
        /// you have already determined wether a point is in or outside a rectangle and
        /// then want to know wether it is on the Y-Axis or not measured from 
        /// rect.Y to rect.Bottom ranges.
        /// </summary>
        /// <param name="point">Xaxis Point to be relative to</param>
        /// <param name="rect">rectangle containing the Yaxis values</param>
        /// <returns>true if the point is inside the rectangles Y axis, false otherwise</returns>
        public bool IsPointInsideYAxis(Point point, Rectangle rect)
        {
            // The comparison is strict, so a point exactly on Y or Bottom is outside.
            // YAxisScanLineSlice depends on this to avoid cutting a rectangle at its own edge into
            // a zero-height piece.
            return rect.Y < point.Y && rect.Bottom > point.Y;
        }


        /// <summary>
        /// function to test wether a point lies inside a rectangle,
        /// using the rectangle's own containment test.
        /// </summary>
        /// <param name="point">the point to test with</param>
        /// <param name="rect">the containing rectangle</param>
        /// <returns>true if the point is contained in the rectangle, false otherwise</returns>
        public bool IsPointOnOrInsideYAxis(Point point, Rectangle rect)
        {
            // Rectangle.Contains includes the top and left edges and excludes the right and bottom
            // edges.
            return rect.Contains(point);
        }






        /// <summary>
        /// helper function to get a list of all the Y axis,
        /// the param "both_axis" will give you Y coords and Height coords
        /// </summary>
        /// <param name="rectangles">the list of rectangles in which to find Y axis</param>
        /// <param name="both_axis">set the range for Y coords, if true, includes height (Y and Bottom)</param>
        /// <returns>a unique list of rectangle Y axis</returns>
        private List<int> GetRectangleYAxis(List<Rectangle> rectangles, bool both_axis)
        {
            // Values are kept in first-seen order without duplicates. The Contains check makes
            // this quadratic in the number of rectangles.
            List<int> list = new List<int>();
            foreach (Rectangle rect in rectangles)
            {
                if (!list.Contains(rect.Y))
                {
                    list.Add(rect.Y);
                }
                if (both_axis)
                {
                    if (!list.Contains(rect.Bottom)) list.Add(rect.Bottom);
                }
            }
            return list;
        }


        /// <summary>
        /// helper function to get a list of all the X axis,
        /// the param "both_axis" will give you X coords and Width coords
        /// </summary>
        /// <param name="rectangles">the list of rectangles in which to find X axis</param>
        /// <param name="both_axis">set the range for X coords, if true, includes width (X and Right)</param>
        /// <returns>a unique list of rectangle X axis</returns>
        private List<int> GetRectangleXAxis(List<Rectangle> rectangles, bool both_axis)
        {
            List<int> list = new List<int>();
            foreach (Rectangle rect in rectangles)
            {
                if (!list.Contains(rect.X))
                    list.Add(rect.X);

                if (both_axis)
                {
                    if (!list.Contains(rect.Right))
                        list.Add(rect.Right);
                }
            }
            return list;
        }

        /// <summary>
        /// find the union/s in the list
        /// </summary>
        /// <param name="rects">the list of rectangles</param>
        /// <returns>a list of unions or intersections if any.</returns>
        private List<Rectangle> FindUnions(List<Rectangle> rects)
        {
            // Two intersecting rectangles are repeatedly replaced by their union, with the rest of
            // the list kept after it. IntersectsWith is false for rectangles that only share an
            // edge, so adjacent slices stay separate.
            List<Rectangle> union = new List<Rectangle>();
            int pass_limit = rects.Count;
            int number_of_rects = rects.Count;

            for (int i = 0; i < pass_limit; i++)
            {
                for (int j = 0; j < number_of_rects; j++)
                {
                    if (i != j)
                    {
                        if (rects[i].IntersectsWith(rects[j]))
                        {
                            Rectangle r = Rectangle.Union(rects[i], rects[j]);
                            union.Add(r);
                            for (int k = 0; k < rects.Count; k++)
                            {
                                if (k != i)
                                {
                                    if (k != j)
                                        union.Add(rects[k]);
                                }
                            }

                            // rects now refers to the rebuilt list. union gets a fresh list below
                            // before any further reads.
                            rects = union;
                            break;
                        }
                        else
                        {
                            if (union.Count > 0)
                            {
                                break;
                            }
                        }
                    }
                }

                if (union.Count > 0)
                {
                    union = new List<Rectangle>();
                    i = 0;
                    pass_limit = rects.Count;
                    number_of_rects = rects.Count;
                }
            }

            return rects;
        }


        /// <summary>
        /// This function returns an ordered list of rectangles split and sliced
        /// at each Y Axis.  The list is ordered from top to bottom and from left
        /// to right.
        /// </summary>
        /// <param name="rects">the list of rectangles to slice</param>
        /// <returns>an ordered list of slices rectangles with a Yaxis scan line</returns>
        public List<Rectangle> YAxisScanLineSlice(List<Rectangle> rects)
        {
            // This removes from and adds to the caller's list. For example, (0,0,10,20) and
            // (20,10,10,20) give edges 0, 20, 10 and 30. Edge 20 cuts the second rectangle and
            // edge 10 cuts the first. The result is rows Y=0: (0,0,10,10); Y=10: (0,10,10,10) and
            // (20,10,10,10); Y=20: (20,20,10,10).
            List<int> YAxis = GetRectangleYAxis(rects, true);

            // iterate through the Y axis,
            // looking for a hit in the 
            // current rectangle.
            while (YAxis.Count > 0)
            {
                int number_of_rects = rects.Count;
                bool ctl = false;
                for (int i = 0; i < number_of_rects; i++)
                {
                    Rectangle rect = rects[i];
                    // X is irrelevant, because IsPointInsideYAxis reads only Y.
                    Point p = new Point(0, YAxis[0]);
                    if (IsPointInsideYAxis(p, rect))
                    {
                        ctl = true;
                        Rectangle[] new_rects = SplitRectangleAtY(p, rect);
                        // we have to reset the list of the current rectangle Y Axis now
                        // because we have split them, so we will just remove it from the list
                        // and remove the cut Y's that are now the new Y coords.
                        rects.RemoveAt(i);
                        rects.AddRange(new_rects);
                        // The list changed, so the scan restarts for the same edge. Pieces added
                        // at the end are checked against it again.
                        break;
                    }
                }
                if (!ctl)
                {
                    // An edge is dropped only once no rectangle strictly straddles it, which ends
                    // the loop.
                    YAxis.RemoveAt(0);
                }
            }

            // extract the Ysplit rects Y axis only, and 
            // extract the X axis for each Y axis and reorder ascending
            YAxis = GetRectangleYAxis(rects, false);
            // After slicing, every piece's top is one of the collected edges, so grouping by Y
            // covers all pieces.
            YAxis.Sort();
            List<Rectangle> Y_split_rects = new List<Rectangle>();

            // for each Y axis, get and order the X coords, append to resultant set.
            for (int i = 0; i < YAxis.Count; i++)
            {
                List<Rectangle> equal_Y_rects = new List<Rectangle>();
                foreach (Rectangle rect in rects)
                {
                    if (rect.Location.Y == YAxis[i])
                    {
                        equal_Y_rects.Add(rect);
                    }
                }
                if (equal_Y_rects.Count > 0)
                {
                    List<Rectangle> union_list = FindUnions(equal_Y_rects);
                    // X values are distinct after GetRectangleXAxis, so rectangles sharing an X
                    // are added together once for that value.
                    if (union_list.Count > 1)
                    {
                        List<int> XAxis = GetRectangleXAxis(union_list, false);
                        XAxis.Sort();
                        List<Rectangle> ordered_by_X = new List<Rectangle>();
                        for (int j = 0; j < XAxis.Count; j++)
                        {
                            foreach (Rectangle rect in union_list)
                            {
                                if (XAxis[j] == rect.X)
                                    ordered_by_X.Add(rect);
                            }
                        }
                        union_list = ordered_by_X;
                    }
                    Y_split_rects.AddRange(union_list);
                }
            }
            return Y_split_rects;
        }
    }
}
