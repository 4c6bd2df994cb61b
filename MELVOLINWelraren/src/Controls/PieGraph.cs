/*
 * Sums the values, fits a circle into the left half of the element and walks the dictionary once,
 * drawing each entry's slice and its legend row in the same pass, so a slice and its legend box
 * share colour index i. Each slice starts where the previous one ended, carried in angle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MELVOLIN.Welraren.Controls
{
    /// <summary>
    /// Draws each value's share of the total as a slice, with a legend of labels and shares to the
    /// right. Slices take BarGraph's colours in the order the labels were added.
    /// </summary>
    public class PieGraph : FrameworkElement
    {
        public Dictionary<string, double> Values { get; private set; }

        public PieGraph()
        {
            Values = new Dictionary<string, double>();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double total = Values.Values.Sum();
            // The circle gets at most half the width, so the legend fits to its right; e.g. 400 by
            // 200 gives min(200, 200) / 2 - 5 = 95, centred at (100, 100).
            double radius = Math.Min(ActualWidth / 2, ActualHeight) / 2 - 5;
            // Nothing is drawn when the total is zero or less, or when there is no room for a
            // circle.
            if (total <= 0 || radius <= 0) return;

            var center = new Point(radius + 5, ActualHeight / 2);
            // Slices run clockwise from twelve o'clock.
            double angle = -90;
            int i = 0;
            foreach (var value in Values)
            {
                var brush = BarGraph.BarBrushes[i % BarGraph.BarBrushes.Length];
                double sweep = value.Value / total * 360;
                // A value that holds the whole total is drawn as a full circle, since an arc from
                // a point back to that same point spans nothing.
                if (sweep >= 360)
                {
                    drawingContext.DrawEllipse(brush, null, center, radius, radius);
                }
                else if (sweep > 0)
                {
                    var geometry = new StreamGeometry();
                    using (var context = geometry.Open())
                    {
                        context.BeginFigure(center, true, true);
                        context.LineTo(PointAt(center, radius, angle), true, false);
                        // isLargeArc is set past 180 degrees so WPF takes the long way round
                        // between the two end points.
                        context.ArcTo(PointAt(center, radius, angle + sweep), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true, false);
                    }
                    drawingContext.DrawGeometry(brush, null, geometry);
                }
                // A legend row is drawn for every entry, including those whose share gives no
                // slice.
                angle += sweep;

                // Legend: a colour box, the label and the share.
                var legendTop = 10 + i * 20;
                // The legend starts 15 past the circle's right edge, e.g. at 100 + 95 + 15 = 210
                // for the size above, with one 20-high row per entry.
                drawingContext.DrawRectangle(brush, null, new Rect(center.X + radius + 15, legendTop + 3, 10, 10));
                var text = new FormattedText(string.Format("{0} {1:P0}", value.Key, value.Value / total), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, Brushes.Black);
                drawingContext.DrawText(text, new Point(center.X + radius + 30, legendTop));
                i++;
            }
        }

        private static Point PointAt(Point center, double radius, double angle)
        {
            // Degrees to radians; y grows downward on screen, so growing angles turn clockwise and
            // -90 is the top of the circle.
            double radian = angle * Math.PI / 180;
            return new Point(center.X + radius * Math.Cos(radian), center.Y + radius * Math.Sin(radian));
        }
    }
}
