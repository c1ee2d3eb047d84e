/*
 * Helpers shared by the Gantt controls: loading XAML from embedded resources, reading modifier
 * keys, walking visual trees, plane geometry, row reuse for scrolling lists, and placing an
 * element inside its parent's layout slot. The geometry methods build on each other: ClipLine
 * calls GetSegmentIntersection, which finds where the two infinite lines cross with
 * GetLineIntersection and then keeps the point only if GetScalar and GetSquareDistance show it
 * lies on both segments. GetLastFittingRow gives the last index that UpdateDisplayedRows is then
 * asked to fill. Every method is static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;

namespace ILOG.Controls.Gantt
{
    internal static class ElementUtil
    {
        // XAML resource loader
        public static Object LoadXamlFromResource(String name)
        {
            // Resources are looked up in the assembly that defines GanttBar.
            return LoadXamlFromResource(typeof(GanttBar), name);
        }

        public static Object LoadXamlFromResource(Type type, String name)
        {
            // The name must match the manifest resource name exactly; the whole stream is read as
            // text and closed before the XAML is parsed.
            Stream stream = type.Assembly.GetManifestResourceStream(name);
            String xaml = null;
            if (stream != null)
            {
                xaml = new StreamReader(stream).ReadToEnd();
                stream.Close();
            }
            return XamlReader.Parse(xaml);
        }

        public static void GetMetaKeyState(out bool ctrl, out bool shift)
        {
            // Each flag is tested on its own, so both can be true at once when Ctrl and Shift are
            // held together.
            ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        internal static void FixToolTipsBug(FrameworkElement element)
        {
            // Copies the visual parent's DataContext onto a tooltip that is a FrameworkElement,
            // then repeats this for every FrameworkElement below it in the visual tree.
            FrameworkElement toolTipElement = ToolTipService.GetToolTip(element) as FrameworkElement;
            FrameworkElement parentElement = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (toolTipElement != null && parentElement != null)
            {
                toolTipElement.DataContext = parentElement.DataContext;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < childrenCount; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null)
                {
                    FixToolTipsBug(child);
                }
            }
        }

        internal static FrameworkElement FindElement(DependencyObject obj, string name)
        {
            // Depth-first search that checks the node itself before its children, so the first
            // match in tree order wins; nodes that are not FrameworkElements are still searched
            // through, and null is returned when nothing matches.
            FrameworkElement element = obj as FrameworkElement;
            if (element != null && element.Name == name)
            {
                return element;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                element = FindElement(child, name);
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Compute the scalar product of two vectors
        /// </summary>
        public static double GetScalar(Point a1, Point a2, Point b1, Point b2)
        {
            // Dot product of the vectors a1→a2 and b1→b2; for example (1,0) and (0,1) give 0,
            // meaning they are perpendicular.
            double a = a2.X - a1.X;
            double b = a2.Y - a1.Y;
            double c = b2.X - b1.X;
            double d = b2.Y - b1.Y;
            return a * c + b * d;
        }

        public static double GetSquareDistance(Point p1, Point p2)
        {
            // The square is kept, with no square root, because callers compare it against dot
            // products, which are also in squared units.
            double a = p2.X - p1.X;
            double b = p2.Y - p1.Y;
            return a * a + b * b;
        }

        public static bool GetSegmentIntersection(out Point result, Point p1SA, Point p2SA, Point p1SB, Point p2SB)
        {
            if (!GetLineIntersection(out result, p1SA.X, p1SA.Y, p2SA.X, p2SA.Y,
                p1SB.X, p1SB.Y, p2SB.X, p2SB.Y))
            {
                return false;
            }
            // The crossing lies on segment A only when the projection of A1→P onto A1→A2 is
            // between 0 and |A1A2|²; for A=(0,0)-(2,0) and P=(3,0) it is 6, which is over 4, so
            // the method returns false.
            double val = GetSquareDistance(p1SA, p2SA);
            double dist = GetScalar(p1SA, p2SA, p1SA, result);
            if (dist < 0 || dist > val)
            {
                return false;
            }
            val = GetSquareDistance(p1SB, p2SB);
            dist = GetScalar(p1SB, p2SB, p1SB, result);
            if (dist < 0 || dist > val)
            {
                return false;
            }
            return true;
        }

        public static bool GetLineIntersection(out Point result, double ax1, double ay1, double ax2, double ay2,
            double bx1, double by1, double bx2, double by2)
        {
            double dax = ax2-ax1;
            double day = ay2-ay1;
            double dbx = bx2-bx1;
            double dby = by2-by1;
            // Equal products mean the cross product is zero, so the lines are parallel or
            // collinear and there is no single crossing; result is then left at (0,0).
            double dxaxb = dax*dby;
            double dxbxa = dbx*day;
            result = new Point();
            if (dxaxb == dxbxa) return false;

            // For a vertical or horizontal line the coordinate is taken straight from it rather
            // than from the general formula.
            if (ax1 == ax2)
            {
                result.X = ax1;
            }
            else if (bx1 == bx2)
            {
                result.X = bx1;
            }
            else
            {
                // Example: A from (0,0) to (2,2) and B from (0,2) to (2,0) give dxaxb=-4 and
                // dxbxa=4, so X=(0+0+2·2·2)/8=1, and Y likewise works out to 1.
                result.X = ((ax1*dxbxa)-(bx1*dxaxb) + ((by1-ay1) * dax * (dbx))) / (dxbxa-dxaxb);
            }
            if (ay1 == ay2)
            {
                result.Y = ay1;
            }
            else if (by1 == by2)
            {
                result.Y = by1;
            }
            else
            {
                result.Y = ((ay1*dxaxb)-(by1*dxbxa) + ((bx1-ax1) * day * (dby))) / (dxaxb-dxbxa);
            }
            return true;
        }

        // Clips a segment against a rectangle.
        // Returns false if no part of the segment is within the rect.
        public static bool ClipLine(ref Point p1, ref Point p2, Rect rect)
        {
            // Don't clip if rect is empty.
            if (rect.IsEmpty)
            {
                return false;
            }

            bool p1In = rect.Contains(p1);
            bool p2In = rect.Contains(p2);

            // Both in -> not clipped
            if (p1In && p2In) 
            { 
                return true;
            }

            // Receives each crossing point found by GetSegmentIntersection.
            Point temp = new Point();

            if (p1In || p2In) 
            {
                // One endpoint inside, compute intersection with one edge. An edge whose line runs
                // through the inside endpoint would only give that endpoint back, so it is passed over.
                Point inside = p1In ? p1 : p2;
                // Edges are tried in the order top, right, bottom, left, and the first one the
                // segment crosses gives the new endpoint.
                if (!(inside.Y != rect.Y && GetSegmentIntersection(out temp, p1, p2,
                    new Point(rect.X, rect.Y), new Point(rect.X + rect.Width, rect.Y)))
                    && !(inside.X != rect.X + rect.Width && GetSegmentIntersection(out temp, p1, p2,
                    new Point(rect.X + rect.Width, rect.Y), new Point(rect.X + rect.Width, rect.Y + rect.Height)))
                    && !(inside.Y != rect.Y + rect.Height && GetSegmentIntersection(out temp, p1, p2,
                    new Point(rect.X + rect.Width, rect.Y + rect.Height), new Point(rect.X, rect.Y + rect.Height)))
                    && !(inside.X != rect.X && GetSegmentIntersection(out temp, p1, p2,
                    new Point(rect.X, rect.Y + rect.Height), new Point(rect.X, rect.Y))))
                {
                    return false;
                }
                else
                {
                    // The inside endpoint stays in place and the outside one is moved onto the
                    // edge.
                    if (p1In)
                    {
                        p2 = temp;
                    }
                    else
                    {
                        p1 = temp;
                    }
                    return true;
                }

            }
            else
            {
                // Both endpoints outside, compute complete intersection with rect 
                Point savep1 = p1;
                Point savep2 = p2;
                int intersectionCount = 0;
                // The corners run top-left, top-right, bottom-right, bottom-left, so edge i joins
                // corner i to corner (i+1) % 4.
                Point[] borders = new Point[] {
                        new Point(rect.X, rect.Y),
                        new Point(rect.X + rect.Width, rect.Y),
                        new Point(rect.X + rect.Width, rect.Y + rect.Height),
                        new Point(rect.X, rect.Y + rect.Height)
                    };

                for (int i = 0; i < 4; i++)
                {
                    if (GetSegmentIntersection(out temp, savep1, savep2,
                        borders[i], borders[(i + 1) % 4]))
                    {
                        if (intersectionCount == 0)
                        {
                            p1 = temp;
                            intersectionCount = 1;
                            // When the crossing is the edge's end corner, the next edge would
                            // report that same corner, so it is skipped.
                            if (temp == borders[(i + 1) % 4])
                            {
                                // lucky, this is a vertice
                                i++;
                            }
                        }
                        else if (intersectionCount == 1 && temp != p1)
                        {
                            p2 = temp;
                            return true;
                        }

                    }
                }
                if (intersectionCount == 0)
                {
                    // no intersection
                    return false;
                }
                else
                {
                    // With a single crossing, such as a segment that only touches a corner, the
                    // result shrinks to that one point.
                    if (intersectionCount == 1)
                    {
                        // lines along borders can be clipped
                        p2 = p1;
                    }
                    return true;
                }
            }

        }

        /// <summary>
        /// Returns the last of count rows that shows when rows from first fill height
        /// (first - 1 when none shows).
        /// </summary>
        internal static int GetLastFittingRow(int first, int count, double height, Func<int, double> rowHeight)
        {
            // Example: first=2, count=5, height=50, rows of 20 each: last goes 2, 3, 4 while y
            // goes 20, 40, 60, so the result is 4, the row that is only partly visible. A height
            // of 0 returns first-1.
            int last = first - 1;
            for (double y = 0; last + 1 < count && y < height; )
            {
                last++;
                y += rowHeight(last);
            }
            return last;
        }

        /// <summary>
        /// Gives each index from first to last a row, in order, reusing the displayed rows of the table
        /// and of the sheets. A displayed row already in that range keeps its index and is prepared
        /// again only when the rows are invalid; the other indexes take freed rows, then created ones,
        /// and the freed rows left over are removed.
        /// </summary>
        internal static List<TRow> UpdateDisplayedRows<TRow>(IEnumerable<TRow> displayedRows, Func<TRow, int> indexOf,
            int first, int last, bool rowsInvalid, Func<TRow> create, Action<int, TRow> prepare, Action<TRow> remove)
        {
            // Rows whose current index is inside first..last keep it; all others become free for
            // reuse.
            Dictionary<int, TRow> kept = new Dictionary<int, TRow>();
            Stack<TRow> free = new Stack<TRow>();
            foreach (TRow row in displayedRows)
            {
                int index = indexOf(row);
                if (index >= first && index <= last)
                {
                    kept[index] = row;
                }
                else
                {
                    free.Push(row);
                }
            }
            // Math.Max keeps the capacity at zero when last is below first; the range is then
            // empty and every displayed row is removed.
            List<TRow> rows = new List<TRow>(Math.Max(0, last - first + 1));
            for (int i = first; i <= last; i++)
            {
                TRow row;
                bool isKept = kept.TryGetValue(i, out row);
                if (!isKept)
                {
                    // Example: displayed rows at 3, 4 and 5 with the range 4..6: rows 4 and 5 are
                    // kept, and index 6 takes the row that was at 3 and is prepared for its new
                    // index.
                    row = free.Count != 0 ? free.Pop() : create();
                }
                if (!isKept || rowsInvalid)
                {
                    prepare(i, row);
                }
                rows.Add(row);
            }
            // Only freed rows that no index needed are removed.
            foreach (TRow row in free)
            {
                remove(row);
            }
            return rows;
        }

        /// <summary>
        /// Compute a children element bounding box relative to its parent
        /// </summary>
        public static Rect GetBBoxOfElementInParent(FrameworkElement element)
        {
            // The width and height come from RenderSize, so the result reflects the last completed
            // layout pass.
            Size size = element.RenderSize;
            double width = size.Width;
            double height = element.RenderSize.Height;

            // The layout slot includes the margins, which are taken off before the element is
            // aligned inside it.
            Rect layoutSlot = LayoutInformation.GetLayoutSlot(element);
            HorizontalAlignment ha = element.HorizontalAlignment;
            VerticalAlignment va = element.VerticalAlignment;
            Thickness margins = element.Margin;
            double left = 0;
            double top = 0;
            switch (ha)
            {
                case HorizontalAlignment.Center:
                    // Example: slot X=0 and Width=100, margins of 10 on each side, and width 40
                    // give 0+10+40-20=30.
                    left = layoutSlot.X + margins.Left + ((layoutSlot.Width - margins.Left - margins.Right) / 2) - (width / 2);
                    break;
                case HorizontalAlignment.Left:
                    left = layoutSlot.X + margins.Left;
                    break;
                case HorizontalAlignment.Right:
                    left = layoutSlot.Right - margins.Right - width;
                    break;
                case HorizontalAlignment.Stretch:
                    // With no explicit Width the element fills the slot, so it starts at the left
                    // margin; with a Width it is centred when it fits the space left between the
                    // margins and left-aligned when it does not.
                    if (double.IsNaN(element.Width))
                    {
                        left = layoutSlot.X + margins.Left;
                    }
                    else
                    {
                        double num = Math.Max(0.0, (layoutSlot.Width - margins.Left - margins.Right));
                        if (element.Width <= num)
                        {
                            left = layoutSlot.X + margins.Left + (num / 2) - (width / 2);
                        }
                        else
                        {
                            left = layoutSlot.X + margins.Left;
                        }
                    }
                    break;
            }
            switch (va)
            {
                case VerticalAlignment.Center:
                    top = layoutSlot.Y + margins.Top + ((layoutSlot.Height - margins.Top - margins.Bottom) / 2) - (height / 2);
                    break;
                case VerticalAlignment.Top:
                    top = layoutSlot.Y + margins.Top;
                    break;
                case VerticalAlignment.Bottom:
                    top = layoutSlot.Bottom - margins.Bottom - height;
                    break;
                case VerticalAlignment.Stretch:
                    // Same rule as the Stretch case for the width, applied to Height and the top
                    // and bottom margins.
                    if (double.IsNaN(element.Height))
                    {
                        top = layoutSlot.Y + margins.Top;
                    }
                    else
                    {
                        double num = Math.Max(0.0, (layoutSlot.Height - margins.Top - margins.Bottom));
                        if (element.Height <= num)
                        {
                            top = layoutSlot.Y + margins.Top + (num / 2) - (height / 2);
                        }
                        else
                        {
                            top = layoutSlot.Y + margins.Top;
                        }
                    }
                    break;
            }
            return new Rect(left, top, width, height);
        }
    }
}
