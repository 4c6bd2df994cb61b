using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MELVOLIN.Welraren.Controls
{
    /// <summary>
    /// Draws Values in their order as a line of points, evenly spaced, over a value scale from 0
    /// with five labelled lines, in the unit of WelrarenViewModel.IsMgUnit.
    /// </summary>
    public class TimeLineGraph : FrameworkElement
    {
        protected const double Left = 50;
        protected const double Bottom = 30;

        public List<double> Values { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double height = ActualHeight - Bottom;
            double width = ActualWidth - Left - 10;
            if (Values == null || Values.Count == 0 || height <= 0 || width <= 0) return;

            // The extra 20% keeps the highest point below the top line.
            double max = Values.Max() * 1.2;
            if (max <= 0) return;
            string format = WelrarenViewModel.GetIsMgUnit(this) ? "###,##0" : "###,##0.#";
            var pen = new Pen(Brushes.LightGray, 1);

            for (int i = 0; i <= 4; i++)
            {
                double y = height - height * i / 4;
                drawingContext.DrawLine(pen, new Point(Left, y), new Point(Left + width, y));
                var label = new FormattedText((max * i / 4).ToString(format), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, Brushes.Black);
                label.TextAlignment = TextAlignment.Right;
                drawingContext.DrawText(label, new Point(Left - 5, y - label.Height / 2));
            }

            // A single value sits in the middle.
            double step = Values.Count > 1 ? width / (Values.Count - 1) : 0;
            var points = Values.Select((v, i) => new Point(Left + (Values.Count > 1 ? i * step : width / 2), height - v / max * height)).ToList();
            var linePen = new Pen(BarGraph.BarBrushes[6], 1.5);
            for (int i = 1; i < points.Count; i++)
            {
                drawingContext.DrawLine(linePen, points[i - 1], points[i]);
            }
            foreach (var point in points)
            {
                drawingContext.DrawEllipse(BarGraph.BarBrushes[6], null, point, 3, 3);
            }
        }
    }
}
