using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MELVOLIN.Welraren.Controls
{
    /// <summary>
    /// The readings of a range in time order, drawn as TimeLineGraph draws them, with the range's
    /// first and last date under the line.
    /// </summary>
    public class DateLineGraph : TimeLineGraph
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Values == null || Values.Count == 0) return;

            var start = new FormattedText(StartDate.ToShortDateString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, Brushes.Black);
            drawingContext.DrawText(start, new Point(Left, ActualHeight - Bottom + 5));
            var end = new FormattedText(EndDate.ToShortDateString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, Brushes.Black);
            end.TextAlignment = TextAlignment.Right;
            drawingContext.DrawText(end, new Point(ActualWidth - 10, ActualHeight - Bottom + 5));
        }
    }
}
