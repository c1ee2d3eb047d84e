/*
 * Draws the arrow for a scheduling constraint between two task bars in a Gantt sheet, using a
 * templated polyline for the route and a path for the head. For each end, a BarDefinitionsCache
 * fed with that end's task yields the first bar definition allowed to carry a link. The start and
 * finish bindings of that definition are copied onto internal date properties, so a change to a
 * task date only schedules a new arrange. ArrangeOverride finds each bar's rectangle: from the
 * on-screen bar presenter when its row is displayed, otherwise from the bound dates and the row
 * position. It then lets ComputeLinkPoints route orthogonal segments for the current
 * ConstraintType. Changes to the sheet's bar definitions arrive through the internal On...
 * methods, which mark the connection stale so that the next arrange rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// The template must supply a Polyline and a Path under these names; OnApplyTemplate looks them
    /// up, and routing writes the polyline's points and the path's render transform.
    /// </summary>
    [TemplatePart(Name = PolylineElement, Type = typeof(Polyline))]
    [TemplatePart(Name = ArrowElement, Type = typeof(Path))]
    public class ConstraintLink : Control
    {
        /// <summary>
        /// Callers do not set the four date properties here: EnsureBarDefinitionConnection binds
        /// them to the tasks through the connecting bar definitions, and each change only calls
        /// InvalidateArrange.
        /// </summary>
        internal static readonly DependencyProperty StartOfOriginProperty
            = DependencyProperty.Register("StartOfOrigin", typeof(DateTime),
                                          typeof(ConstraintLink),
                                          new PropertyMetadata(OnStartEndChanged));

        internal static readonly DependencyProperty FinishOfOriginProperty
            = DependencyProperty.Register("FinishOfOrigin", typeof(DateTime),
                                          typeof(ConstraintLink),
                                          new PropertyMetadata(OnStartEndChanged));

        internal static readonly DependencyProperty StartOfDestinationProperty
            = DependencyProperty.Register("StartOfDestination", typeof(DateTime),
                                          typeof(ConstraintLink),
                                          new PropertyMetadata(OnStartEndChanged));

        internal static readonly DependencyProperty FinishOfDestinationProperty
            = DependencyProperty.Register("FinishOfDestination", typeof(DateTime),
                                          typeof(ConstraintLink),
                                          new PropertyMetadata(OnStartEndChanged));

        /// <summary>
        /// Defaults to EndToStart; a change re-arranges, and ArrangeOverride compares the value
        /// with _latestType to decide whether the route must be recomputed.
        /// </summary>
        internal static readonly DependencyProperty ConstraintTypeProperty
            = DependencyProperty.Register("ConstraintType", typeof(ConstraintType),
                                          typeof(ConstraintLink),
                                          new PropertyMetadata(ConstraintType.EndToStart, OnConstraintTypeChanged));

        /// <summary>
        /// The Stroke properties only hold values and this class never reads them; the thickness
        /// used for pixel snapping comes from the polyline itself.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty
            = DependencyProperty.Register("Stroke", typeof(System.Windows.Media.Brush),
                                          typeof(ConstraintLink), null);

        /// <summary>
        /// Registered without metadata, so the default is the double default of 0.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty
            = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ConstraintLink), null);

        public static readonly DependencyProperty StrokeDashArrayProperty
            = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ConstraintLink), null);

        public static readonly DependencyProperty StrokeDashCapProperty
            = DependencyProperty.Register("StrokeDashCap", typeof(PenLineCap), typeof(ConstraintLink),
                                          new PropertyMetadata(PenLineCap.Flat));

        public static readonly DependencyProperty StrokeDashOffsetProperty
            = DependencyProperty.Register("StrokeDashOffset", typeof(double), typeof(ConstraintLink),
                                          new PropertyMetadata(0d));

        public static readonly DependencyProperty StrokeLineJoinProperty
            = DependencyProperty.Register("StrokeLineJoin", typeof(PenLineJoin), typeof(ConstraintLink),
                                          new PropertyMetadata(PenLineJoin.Miter));

        public static readonly DependencyProperty StrokeEndLineCapProperty
            = DependencyProperty.Register("StrokeEndLineCap", typeof(PenLineCap), typeof(ConstraintLink),
                                          new PropertyMetadata(PenLineCap.Flat));

        public static readonly DependencyProperty StrokeStartLineCapProperty
            = DependencyProperty.Register("StrokeStartLineCap", typeof(PenLineCap), typeof(ConstraintLink),
                                          new PropertyMetadata(PenLineCap.Flat));

        public static readonly DependencyProperty StrokeMiterLimitProperty
            = DependencyProperty.Register("StrokeMiterLimit", typeof(double), typeof(ConstraintLink),
                                          new PropertyMetadata(10d));

        /// <summary>
        /// Anchoring at the top-left keeps the link's origin on the parent's origin, so points
        /// computed in ConstraintsPresenter coordinates line up when drawn.
        /// </summary>
        public ConstraintLink()
        {
            DefaultStyleKey = typeof(ConstraintLink);
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;
        }

        /// <summary>
        /// Both caches are created with the sheet and tasks current at template time; later
        /// FromTask or ToTask changes reach them through the Source assignments in those setters.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _polyline = GetTemplateChild(PolylineElement) as Polyline;
            _arrow = GetTemplateChild(ArrowElement) as Path;
            _originBarDefinitions = new BarDefinitionsCache(OwningGanttSheet, FromTask);
            _originBarDefinitions.MatchingBarDefinitionChanged +=
                OnMatchingStylesChanged;
            _destinationBarDefinitions = new BarDefinitionsCache(OwningGanttSheet, ToTask);
            _destinationBarDefinitions.MatchingBarDefinitionChanged +=
                OnMatchingStylesChanged;
        }

        /// <summary>
        /// Only a newly matching definition that can carry a link marks the connection stale; a
        /// match that becomes null or non-connecting does not invalidate here.
        /// </summary>
        private void OnMatchingStylesChanged(object sender, BarDefinitionsCache.MatchingBarDefinitionChangedEventArgs e)
        {
            if (e.BarDefinition != null && e.BarDefinition.AllowConstraintLinkConnection)
            {
                InvalidateBarDefinitionConnection();
            }
        }

        internal GanttSheet OwningGanttSheet { get; set; }

        /// <summary>
        /// The tooltip workaround runs once per DataContext: the reference kept in _dataContext
        /// suppresses repeats until the context object changes.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (_dataContext != DataContext)
            {
                _dataContext = DataContext;
                ElementUtil.FixToolTipsBug(this);
            }
        }

        /// <summary>
        /// With an unbounded dimension, for example inside a scrolling or stacking panel, the link
        /// asks for no space. Otherwise it claims all available space, so its drawing area spans
        /// the sheet area. The base measure still runs so that the template parts are measured.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (Double.IsPositiveInfinity(availableSize.Width) ||
                Double.IsPositiveInfinity(availableSize.Height))
            {
                return new Size(0, 0);
            }
            base.MeasureOverride(availableSize);
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Without an owning sheet no rows can be resolved, so the base arrange result is
            // returned and the previous route stays as it was.
            var gs = OwningGanttSheet;
            Size result = base.ArrangeOverride(finalSize);
            if (gs == null) return result;
            // GetDisplayedRow yields a TaskSheetRow only for rows on screen; null means the bar
            // must be approximated from dates and row geometry instead.
            var dto = gs.GetDisplayedRow(FromIndex) as TaskSheetRow;
            var dtd = gs.GetDisplayedRow(ToIndex) as TaskSheetRow;
            bool fromDisplayed = (dto != null);
            bool toDisplayed = (dtd != null);

            Rect destinationBarBounds = new Rect();
            Rect originBarBounds = new Rect();
            // Runs before either end is measured, so StartBarDefinition, EndBarDefinition and the
            // date bindings match the current definitions.
            EnsureBarDefinitionConnection();
            var originStyle = StartBarDefinition;
            var destinationStyle = EndBarDefinition;
            // Row positions are measured within the whole sheet; subtracting the first displayed
            // row's position gives y inside the visible area, e.g. first row at 200 and target row
            // at 260 gives 60.
            double firstRowPos = gs.PositionFromRowIndex(gs.FirstDisplayedRowIndex);
            
            // The destination is resolved first. An end without a connecting bar definition
            // collapses the link and returns early, leaving the previous points in place.
            if (toDisplayed)
            {
                destinationBarBounds = GetBarBounds(dtd);
                if (destinationStyle == null)
                {
                    Visibility = Visibility.Collapsed;
                    return result;
                }
            }
            else if (destinationStyle != null)
            {
                // For an off-screen destination, the rectangle is rebuilt from the row's clipped
                // top and height and from the dates via GetClippedLocation. The width is floored
                // at 0, so a finish that maps left of the start gives an empty bar rather than a
                // negative width.
                double destinationBarHeight = gs.GetRowHeight(ToIndex);
                destinationBarBounds.Y = ClipVertically(OwningGanttSheet.PositionFromRowIndex(ToIndex)-firstRowPos, finalSize.Height);
                var destinationStart = StartOfDestination;
                var destinationEnd = FinishOfDestination;
                destinationBarBounds.X = gs.GetClippedLocation(destinationStart);
                destinationBarBounds.Height = destinationBarHeight;
                destinationBarBounds.Width = Math.Max(0,
                                                      gs.GetClippedLocation(destinationEnd) -
                                                      destinationBarBounds.X);
            }
            else
            {
                Visibility = Visibility.Collapsed;
                return result;
            }

            if (fromDisplayed)
            {
                // For a displayed row the bounds come from the realized bar presenter. A missing
                // connecting definition still collapses the link, even when a rectangle was found.
                originBarBounds = GetBarBounds(dto);
                if (originStyle == null)
                {
                    Visibility = Visibility.Collapsed;
                    return result;
                }
            }
            else
            {
                originStyle = StartBarDefinition;
                if (originStyle != null)
                {
                    // Mirrors the off-screen destination case above, using FromIndex and the
                    // origin dates.
                    double originBarHeight = gs.GetRowHeight(FromIndex);
                    originBarBounds.Y = ClipVertically(gs.PositionFromRowIndex(FromIndex)-firstRowPos, finalSize.Height);
                    var originStart = StartOfOrigin;
                    var originEnd = FinishOfOrigin;
                    originBarBounds.X = gs.GetClippedLocation(originStart);
                    originBarBounds.Height = originBarHeight;
                    originBarBounds.Width = Math.Max(0,
                                                     gs.GetClippedLocation(originEnd) -
                                                     originBarBounds.X);
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                    return result;
                }
            }

            // Routing runs only when either bar rectangle or the constraint type differs from the
            // previous arrange; unchanged inputs skip all point computation.
            if ((_destinationBarBounds != destinationBarBounds ||
                 _originBarBounds != originBarBounds ||
                 _latestType != ConstraintType))
            {
                _latestType = ConstraintType;
                _originBarBounds = originBarBounds;
                _destinationBarBounds = destinationBarBounds;

                // These are the clipped top edges of the two rows, not bar centres;
                // ComputeLinkPoints uses the larger one as the level of the detour segment.
                double fromY = ClipVertically(gs.PositionFromRowIndex(FromIndex)-firstRowPos, finalSize.Height);
                double toY = ClipVertically(gs.PositionFromRowIndex(ToIndex)-firstRowPos, finalSize.Height);

                var pc = ComputeLinkPoints(
                    originBarBounds, destinationBarBounds,
                    fromY, toY, fromDisplayed,
                    toDisplayed, destinationStyle);

                // Points are assigned only when their content differs, so an equal route does not
                // replace the polyline's collection.
                if (!SamePoints(_polyline.Points, pc))
                {
                    _polyline.Points = pc;
                }
            }
            // Getting here means both ends were resolved, so a link collapsed by an earlier
            // arrange is shown again.
            if (Visibility == Visibility.Collapsed)
            {
                Visibility = Visibility.Visible;
            }
            return result;
        }

        /// <summary>
        /// Returns the first definition in cache order that allows a link, or null; a null makes
        /// ArrangeOverride collapse the link.
        /// </summary>
        private BarDefinition GetConnectionBarDefinition(bool atOrigin)
        {
            BarDefinitionsCache cache = atOrigin ? _originBarDefinitions : _destinationBarDefinitions;
            foreach (BarDefinition barDefinition in cache)
            {
                if (barDefinition.AllowConstraintLinkConnection)
                {
                    return barDefinition;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the first bar presenter in the row whose definition allows a link. Its bounding
        /// box is taken relative to its parent; then only the top-left corner is transformed into
        /// the ConstraintsPresenter's coordinates, and width and height are kept. Returns
        /// Rect.Empty when no such presenter exists.
        /// </summary>
        private Rect GetBarBounds(TaskSheetRow row)
        {
            TimeItemPresenter tip = row.TimeItemPresenter;
            BarPresenter fromBar = null;
            foreach (BarPresenter barPresenter in tip.Children)
            {
                BarDefinition barDefinition = barPresenter.BarDefinition;
                if (barDefinition.AllowConstraintLinkConnection)
                {
                    fromBar = barPresenter;
                    break;
                }
            }
            if (fromBar != null)
            {
                var result = ElementUtil.GetBBoxOfElementInParent(fromBar.GanttBar);
                var gt = fromBar.TransformToVisual(Parent as ConstraintsPresenter);
                var pt = new Point(result.X, result.Y);
                pt = gt.Transform(pt);
                result.X = pt.X;
                result.Y = pt.Y;
                return result;
            }

            return Rect.Empty;
        }

        /// <summary>
        /// Each end attaches at the vertical centre of its bar's left edge (start) or right edge
        /// (end), as the constraint type selects. An end on a hidden row omits its final point, so
        /// the line starts or stops at the clipped edge. The arrow is positioned as a side effect.
        /// </summary>
        private PointCollection ComputeLinkPoints(Rect from, Rect to, double fromPosition, double toPosition, bool fromRowDisplayed, bool toRowDisplayed, BarDefinition destinationStyle)
        {
            // Length of the horizontal stubs that leave and enter bars, and the spacing between a
            // spine and a bar.
            const double connectionMargin = 10;
            double thickness = _polyline.StrokeThickness;
            var pc = new PointCollection();
            // maxPos is the lower of the two row tops (larger y) and is the height of the
            // horizontal detour in backward routes; ascending means the origin row lies above the
            // destination row.
            double maxPos = Math.Max(fromPosition, toPosition);
            var ascending = fromPosition < toPosition;

            MatrixTransform arrowMatrix = _arrow.RenderTransform as MatrixTransform;
            if (arrowMatrix == null) {
                arrowMatrix = new MatrixTransform();
                _arrow.RenderTransform = arrowMatrix;
            }

            switch (ConstraintType)
            {
                // Values not handled below fall through to this route as well.
                case ConstraintType.EndToStart:
                default:
                    {
                        Point fromPoint = new Point(from.Right, from.Y + from.Height / 2);
                        Point toPoint = new Point(to.X, to.Y + to.Height / 2);
                        double horizontalConnectionWidth = Math.Max(toPoint.X - fromPoint.X, connectionMargin);
                        double horConnectWideMargin = 5; // Min distance between end and start in default 
                        // A direct route is used when the destination starts at least 10 px after
                        // the origin ends, or starts at or after it while its right edge lies more
                        // than 5 px past the origin end. For example, origin right 100 and
                        // destination 104..150: 110<=104 fails, but 104>=100 and 105<150 hold.
                        if ((fromPoint.X + connectionMargin <= toPoint.X || 
                                (toPoint.X >= fromPoint.X && ((fromPoint.X + horConnectWideMargin) < to.Right))))
                        {
                            // In the example the vertical segment sits at max(104-100, 5) = 5 px
                            // past the origin, at x 105, which still lies over the destination
                            // bar.
                            if ((fromPoint.X + connectionMargin) > toPoint.X)
                            {
                                horizontalConnectionWidth = Math.Max(toPoint.X - fromPoint.X, horConnectWideMargin);
                            }
                            if (fromRowDisplayed)
                            {
                                pc.Add(ToPixelBoundary(fromPoint.X, fromPoint.Y, thickness));
                            }
                            pc.Add(ToPixelBoundary(fromPoint.X + horizontalConnectionWidth, fromPoint.Y, thickness));
                            // The drop stops on the destination's top edge when it is below, or
                            // its bottom edge when above, so the arrow meets the bar from outside
                            // rather than at its centre.
                            pc.Add(ToPixelBoundary(fromPoint.X + horizontalConnectionWidth, ((fromPoint.Y < toPoint.Y)
                                                                                                 ? to.Y
                                                                                                 : to.Bottom), thickness));
                            // The identity keeps the arrow as the template draws it for a bar
                            // below; the negated matrix turns it half a turn for a bar above.
                            if (fromPoint.Y < toPoint.Y)
                                PlaceArrow(1, 0, 0, 1, fromPoint.X + horizontalConnectionWidth, to.Y, thickness);
                            else
                                PlaceArrow(-1, 0, 0, -1, fromPoint.X + horizontalConnectionWidth, to.Bottom, thickness);
                        }
                        else
                        {
                            // Backward route. For example, origin right 200 (row top 0, centre 15)
                            // and destination start 120 (row top 30, centre 45) give (200,15),
                            // (210,15), (210,30), (110,30), (110,45), (120,45), before half-pixel
                            // snapping.
                            if (fromRowDisplayed)
                            {
                                pc.Add(ToPixelBoundary(fromPoint.X, fromPoint.Y, thickness));
                            }
                            // With the origin row hidden, its stub point is kept only when the
                            // origin lies above; otherwise the route starts on the detour level.
                            // The same rule, mirrored, applies to the destination below.
                            if (fromRowDisplayed || ascending)
                            {
                                pc.Add(ToPixelBoundary(fromPoint.X + connectionMargin, fromPoint.Y, thickness));
                            }
                            pc.Add(ToPixelBoundary(fromPoint.X + connectionMargin, maxPos, thickness));
                            pc.Add(ToPixelBoundary(toPoint.X - connectionMargin, maxPos, thickness));
                            if (toRowDisplayed || !ascending)
                            {
                                pc.Add(ToPixelBoundary(toPoint.X - connectionMargin, toPoint.Y, thickness));
                            }
                            // The last segment is draw for completion. Otherwise unconnected
                            // end of line may be visible
                            if (toRowDisplayed)
                            {
                                pc.Add(ToPixelBoundary(toPoint.X, toPoint.Y, thickness));
                            }
                            // This matrix maps (x,y) to (y,-x), a quarter turn from the downward
                            // orientation, so the head points right into the destination's start.
                            PlaceArrow(0, -1, 1, 0, toPoint.X, toPoint.Y, thickness);
                        }
                        break;
                    }
                case ConstraintType.StartToEnd:
                    {
                        Point fromPoint = new Point(from.X, from.Y + from.Height / 2);
                        Point toPoint = new Point(to.Right, to.Y + to.Height / 2);
                        // A straight route needs a gap of at least 20 px between destination end
                        // and origin start. For example, origin start 200 and destination end 170
                        // give 180<=190, so the points are (200,yf), (190,yf), (190,yt), (170,yt).
                        if (toPoint.X + connectionMargin <= fromPoint.X - connectionMargin)
                        {
                            //normal connection
                            if (fromRowDisplayed)
                            {
                                pc.Add(ToPixelBoundary(fromPoint.X, fromPoint.Y, thickness));
                            }
                            pc.Add(ToPixelBoundary(fromPoint.X - connectionMargin, fromPoint.Y, thickness));
                            pc.Add(ToPixelBoundary(fromPoint.X - connectionMargin, toPoint.Y, thickness));
                            if (toRowDisplayed)
                            {
                                pc.Add(ToPixelBoundary(toPoint.X, toPoint.Y, thickness));
                            }
                        }
                        else
                        {
                            // dummy connection
                            if (fromRowDisplayed)
                            {
                                pc.Add(ToPixelBoundary(fromPoint.X, fromPoint.Y, thickness));
                            }
                            if (fromRowDisplayed || ascending)
                            {
                                pc.Add(ToPixelBoundary(fromPoint.X - connectionMargin, fromPoint.Y, thickness));
                            }
                            pc.Add(ToPixelBoundary(fromPoint.X - connectionMargin, maxPos, thickness));
                            pc.Add(ToPixelBoundary(toPoint.X + connectionMargin, maxPos, thickness));
                            if (toRowDisplayed || !ascending)
                            {
                                pc.Add(ToPixelBoundary(toPoint.X + connectionMargin, toPoint.Y, thickness));
                            }
                            // The last segment is draw for completion. Otherwise unconnected
                            // end of line may be visible
                            if (toRowDisplayed)
                            {
                                pc.Add(ToPixelBoundary(toPoint.X, toPoint.Y, thickness));
                            }
                        }
                        // The matrix maps (x,y) to (-y,x), turning the head to point left into the
                        // destination's end, in both the normal and the detour route.
                        PlaceArrow(0, 1, -1, 0, toPoint.X, toPoint.Y, thickness);
                        break;
                    }
                case ConstraintType.StartToStart:
                    {
                        Point fromPoint = new Point(from.X, from.Y + from.Height / 2);
                        Point toPoint = new Point(to.X, to.Y + to.Height / 2);
                        // The spine sits 10 px left of the earlier start, e.g. starts 120 and 150
                        // put it at x 110, so this route needs no detour case.
                        double minimumX = Math.Min(fromPoint.X, toPoint.X);
                        if (fromRowDisplayed)
                        {
                            pc.Add(ToPixelBoundary(fromPoint.X, fromPoint.Y, thickness));
                        }
                        pc.Add(ToPixelBoundary(minimumX - connectionMargin, fromPoint.Y, thickness));
                        pc.Add(ToPixelBoundary(minimumX - connectionMargin, toPoint.Y, thickness));
                        if (toRowDisplayed)
                        {
                            pc.Add(ToPixelBoundary(toPoint.X, toPoint.Y, thickness));
                        }
                        PlaceArrow(0, -1, 1, 0, toPoint.X, toPoint.Y, thickness);
                        break;
                    }
                case ConstraintType.EndToEnd:
                    {
                        Point fromPoint = new Point(from.Right, from.Y + from.Height / 2);
                        Point toPoint = new Point(to.Right, to.Y + to.Height / 2);
                        // The spine sits 10 px right of the later end, so both horizontal segments
                        // run leftward into their bars.
                        double maximumX = Math.Max(fromPoint.X, toPoint.X);
                        if (fromRowDisplayed)
                        {
                            pc.Add(ToPixelBoundary(fromPoint.X, fromPoint.Y, thickness));
                        }
                        pc.Add(ToPixelBoundary(maximumX + connectionMargin, fromPoint.Y, thickness));
                        pc.Add(ToPixelBoundary(maximumX + connectionMargin, toPoint.Y, thickness));
                        if (toRowDisplayed)
                        {
                            pc.Add(ToPixelBoundary(toPoint.X, toPoint.Y, thickness));
                        }
                        PlaceArrow(0, 1, -1, 0, toPoint.X, toPoint.Y, thickness);
                        break;
                    }
            }
            return pc;
        }

        /// <summary>
        /// Replaces the arrow's transform: the 2x2 part orients the head and the offsets place its
        /// tip. Offsets are snapped like the line points, so the head meets the line on the same
        /// half-pixel.
        /// </summary>
        private void PlaceArrow(int m11, int m12, int m21, int m22, double dx, double dy, double thickness)
        {
            MatrixTransform arrowMatrix = new MatrixTransform();
            arrowMatrix.Matrix = new Matrix(m11, m12, m21, m22, ToPixelBoundary(dx, thickness), ToPixelBoundary(dy, thickness));
            _arrow.RenderTransform = arrowMatrix;
        }

        /// <summary>
        /// Null equals only null; otherwise the collections must have the same count and exactly
        /// equal points in the same order.
        /// </summary>
        private static bool SamePoints(PointCollection pc1, PointCollection pc2)
        {
            if (pc1 == null && pc2 == null)
            {
                return true;
            }
            if (pc1 == null && pc2 != null)
            {
                return false;
            }
            if (pc1 != null && pc2 == null)
            {
                return false;
            }
            if (pc1.Count != pc2.Count)
            {
                return false;
            }
            int i = 0;
            foreach (Point p in pc1)
            {
                if (p != pc2[i++])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For thickness up to 1, including the 0 default, the point snaps to a pixel centre so a
        /// thin line covers one device pixel row instead of blurring over two. Math.Round rounds
        /// halves to even: 10.3 gives 10.5, 10.5 gives 10.5, 11.5 gives 12.5. Thicker lines are
        /// returned unchanged.
        /// </summary>
        private static Point ToPixelBoundary(double x, double y, double thickness)
        {
            if (thickness > 1)
            {
                return new Point(x, y);
            }
            return new Point(Math.Round(x) + .5, Math.Round(y) + .5);
        }

        /// <summary>
        /// Single-coordinate form of the same snapping, used for the arrow offsets.
        /// </summary>
        private static double ToPixelBoundary(double a, double thickness)
        {
            if (thickness > 1)
            {
                return a;
            }
            return Math.Round(a) + .5;
        }

        /// <summary>
        /// Clamps y to the band from -100 to height+100, so far-away rows still yield coordinates
        /// just beyond the view. With height 400: -850 gives -100, 900 gives 500, and 60 stays 60.
        /// </summary>
        private static double ClipVertically(double y, double height)
        {
            const double margin = 100;
            y = Math.Max(-margin, y);
            y = Math.Min(y, height + margin);
            return y;
        }

        /// <summary>
        /// Results of the last EnsureBarDefinitionConnection; null means that end has no bar able
        /// to carry a link.
        /// </summary>
        private BarDefinition StartBarDefinition { get; set; }

        private BarDefinition EndBarDefinition { get; set; }

        /// <summary>
        /// The definitions and bindings are recomputed only after an invalidation. An end without a
        /// definition has its date values cleared, and the arrange that follows collapses the link
        /// anyway.
        /// </summary>
        private void EnsureBarDefinitionConnection()
        {
            if (!_barDefinitionConnectionValid)
            {
                StartBarDefinition = GetConnectionBarDefinition(true);
                EndBarDefinition = GetConnectionBarDefinition(false);
                if (StartBarDefinition != null)
                {
                    EstablishBinding(StartBarDefinition.FinishBinding, FromTask,
                                     FinishOfOriginProperty);
                    EstablishBinding(StartBarDefinition.StartBinding, FromTask,
                                     StartOfOriginProperty);
                }
                else
                {
                    ClearValue(FinishOfOriginProperty);
                    ClearValue(StartOfOriginProperty);
                }
                if (EndBarDefinition != null)
                {
                    EstablishBinding(EndBarDefinition.StartBinding, ToTask,
                                     StartOfDestinationProperty);
                    EstablishBinding(EndBarDefinition.FinishBinding, ToTask,
                                     FinishOfDestinationProperty);
                }
                else
                {
                    ClearValue(StartOfDestinationProperty);
                    ClearValue(FinishOfDestinationProperty);
                }
            }
            _barDefinitionConnectionValid = true;
        }

        /// <summary>
        /// A null binding returns early and leaves whatever value or binding the property already
        /// had.
        /// </summary>
        private void EstablishBinding(System.Windows.Data.Binding binding, object source, DependencyProperty property)
        {
            if (binding == null)
            {
                return;
            }
            // This copies only the path, converter, its parameter and culture into a new one-way
            // binding whose source is the given task. The bar definition's binding can then be
            // shared, while this link reads the dates of its own task.
            var copyStartBinding = new System.Windows.Data.Binding(binding.Path.Path) {
                                                                                        Source = source,
                                                                                        Mode =
                                                                                            BindingMode.OneWay,
                                                                                        Converter =
                                                                                            binding.Converter,
                                                                                        ConverterParameter =
                                                                                            binding.ConverterParameter,
                                                                                        ConverterCulture =
                                                                                            binding
                                                                                            .
                                                                                            ConverterCulture
                                                                                       };
            // SetBinding replaces any earlier binding on the property, so rebuilding the
            // connection does not stack bindings.
            SetBinding(property, copyStartBinding);
        }

        /// <summary>
        /// Both caches receive the same insert so that they stay index-aligned with the sheet's
        /// definition collection. Only a definition that can carry a link forces a rebuild.
        /// </summary>
        internal void OnBarDefinitionInserted(int index, BarDefinition barDefinition)
        {
            _originBarDefinitions.Insert(index, barDefinition);
            _destinationBarDefinitions.Insert(index, barDefinition);
            if (barDefinition.AllowConstraintLinkConnection)
            {
                InvalidateBarDefinitionConnection();
            }
        }

        /// <summary>
        /// Mirrors insertion: both caches drop the entry, and only a connecting definition forces a
        /// rebuild.
        /// </summary>
        internal void OnBarDefinitionRemoved(int index, BarDefinition barDefinition)
        {
            _originBarDefinitions.Remove(index, barDefinition);
            _destinationBarDefinitions.Remove(index, barDefinition);
            if (barDefinition.AllowConstraintLinkConnection)
            {
                InvalidateBarDefinitionConnection();
            }
        }

        /// <summary>
        /// Only connecting definitions have bindings copied onto this link, so changes to other
        /// definitions can be ignored.
        /// </summary>
        internal void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
        {
            if (barDefinition.AllowConstraintLinkConnection)
            {
                InvalidateBarDefinitionConnection();
            }
        }

        /// <summary>
        /// The flag changed in one direction or the other, and either direction can alter which
        /// definition connects, so the link is invalidated unconditionally.
        /// </summary>
        internal void OnBarDefinitionCanConnectConstraintsChanged(BarDefinition barDefinition)
        {
            InvalidateBarDefinitionConnection();
        }

        /// <summary>
        /// After a clear no definition remains; the next arrange finds none and collapses the link.
        /// </summary>
        internal void OnBarDefinitionCollectionCleared()
        {
            _originBarDefinitions.Clear();
            _destinationBarDefinitions.Clear();
            InvalidateBarDefinitionConnection();
        }

        /// <summary>
        /// Only the caches are told here; any invalidation arrives through OnMatchingStylesChanged.
        /// </summary>
        internal void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
        {
            _originBarDefinitions.OnConditionsChanged(barDefinition);
            _destinationBarDefinitions.OnConditionsChanged(barDefinition);
        }

        /// <summary>
        /// Shows the link again and forces the next arrange to rebind. That arrange may collapse it
        /// once more if an end still has no connecting bar.
        /// </summary>
        internal void InvalidateBarDefinitionConnection()
        {
            Visibility = Visibility.Visible;
            _barDefinitionConnectionValid = false;
            InvalidateArrange();
        }

        /// <summary>
        /// Detaches the link from its sheet and tasks. It clears date bindings, definitions,
        /// references and cache sources; the task fields are written directly, so the setters'
        /// invalidation does not run.
        /// </summary>
        internal void CleanUp()
        {
            ClearValue(StartOfDestinationProperty);
            ClearValue(StartOfOriginProperty);
            ClearValue(FinishOfDestinationProperty);
            ClearValue(FinishOfOriginProperty);
            ClearValue(ConstraintTypeProperty);
            EndBarDefinition = null;
            StartBarDefinition = null;
            OwningGanttSheet = null;
            DataContext = null;
            _fromTask = _toTask = null;
            if (_originBarDefinitions != null)
            {
                _originBarDefinitions.Source = null;
            }
            if (_destinationBarDefinitions != null)
            {
                _destinationBarDefinitions.Source = null;
            }
        }

        /// <summary>
        /// Row indices used for GetDisplayedRow and PositionFromRowIndex; they are independent of
        /// FromTask and ToTask, so callers must keep the two pairs consistent.
        /// </summary>
        internal int FromIndex { get; set; }

        internal int ToIndex { get; set; }

        /// <summary>
        /// The setter compares references; on a change it retargets the origin cache, if the
        /// template is applied, and marks the connection stale.
        /// </summary>
        internal object FromTask
        {
            get { return _fromTask; }
            set
            {
                if (value != _fromTask)
                {
                    _fromTask = value;
                    if (_originBarDefinitions != null)
                    {
                        _originBarDefinitions.Source = _fromTask;
                    }
                    InvalidateBarDefinitionConnection();
                }
            }
        }

        /// <summary>
        /// Same as FromTask, for the destination cache.
        /// </summary>
        internal object ToTask
        {
            get { return _toTask; }
            set
            {
                if (value != _toTask)
                {
                    _toTask = value;
                    if (_destinationBarDefinitions != null)
                    {
                        _destinationBarDefinitions.Source = _toTask;
                    }
                    InvalidateBarDefinitionConnection();
                }
            }
        }

        internal DateTime StartOfOrigin
        {
            get { return (DateTime) GetValue(StartOfOriginProperty); }
            set { SetValue(StartOfOriginProperty, value); }
        }

        internal DateTime FinishOfOrigin
        {
            get { return (DateTime) GetValue(FinishOfOriginProperty); }
            set { SetValue(FinishOfOriginProperty, value); }
        }

        internal DateTime StartOfDestination
        {
            get { return (DateTime) GetValue(StartOfDestinationProperty); }
            set { SetValue(StartOfDestinationProperty, value); }
        }

        internal DateTime FinishOfDestination
        {
            get { return (DateTime) GetValue(FinishOfDestinationProperty); }
            set { SetValue(FinishOfDestinationProperty, value); }
        }

        /// <summary>
        /// Shared change callback for all four date properties; it only forwards to the instance.
        /// </summary>
        private static void OnStartEndChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ConstraintLink link = source as ConstraintLink;
            link.OnStartFinishChanged();
        }

        private void OnStartFinishChanged()
        {
            InvalidateArrange();
        }

        internal ConstraintType ConstraintType
        {
            get { return (ConstraintType) GetValue(ConstraintTypeProperty); }
            set { SetValue(ConstraintTypeProperty, value); }
        }

        /// <summary>
        /// Only re-arranges; ArrangeOverride notices the new type through _latestType.
        /// </summary>
        private static void OnConstraintTypeChanged(DependencyObject obj,
                                                    DependencyPropertyChangedEventArgs e)
        {
            ConstraintLink link = (ConstraintLink) obj;
            link.InvalidateArrange();
        }

        public System.Windows.Media.Brush Stroke
        {
            get { return (System.Windows.Media.Brush) GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double) GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection) GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        public PenLineCap StrokeDashCap
        {
            get { return (PenLineCap) GetValue(StrokeDashCapProperty); }
            set { SetValue(StrokeDashCapProperty, value); }
        }

        public double StrokeDashOffset
        {
            get { return (double) GetValue(StrokeDashOffsetProperty); }
            set { SetValue(StrokeDashOffsetProperty, value); }
        }

        public PenLineJoin StrokeLineJoin
        {
            get { return (PenLineJoin) GetValue(StrokeLineJoinProperty); }
            set { SetValue(StrokeLineJoinProperty, value); }
        }

        public PenLineCap StrokeEndLineCap
        {
            get { return (PenLineCap) GetValue(StrokeEndLineCapProperty); }
            set { SetValue(StrokeEndLineCapProperty, value); }
        }

        public PenLineCap StrokeStartLineCap
        {
            get { return (PenLineCap) GetValue(StrokeStartLineCapProperty); }
            set { SetValue(StrokeStartLineCapProperty, value); }
        }

        public double StrokeMiterLimit
        {
            get { return (double) GetValue(StrokeMiterLimitProperty); }
            set { SetValue(StrokeMiterLimitProperty, value); }
        }

        #region Private members

        private Polyline _polyline;
        private Path _arrow;
        private const string PolylineElement = "PolylineElement";
        private const string ArrowElement = "ArrowElement";

        /// <summary>
        /// Inputs of the last routing; ArrangeOverride compares them to skip recomputing an
        /// unchanged route.
        /// </summary>
        private Rect _destinationBarBounds;
        private Rect _originBarBounds;
        private ConstraintType _latestType;

        private BarDefinitionsCache _originBarDefinitions;
        private BarDefinitionsCache _destinationBarDefinitions;

        private object _fromTask;
        private object _toTask;
        /// <summary>
        /// Starts false, so the first arrange builds the bar definitions and bindings.
        /// </summary>
        private bool _barDefinitionConnectionValid;
        /// <summary>
        /// Last DataContext seen on mouse enter, used only to run the tooltip workaround once per
        /// context.
        /// </summary>
        private object _dataContext;

        #endregion
    }
}
