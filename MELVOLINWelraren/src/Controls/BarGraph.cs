/*
 * Draws a bar chart on a 300-pixel-tall plot. OnRender scales every entry of Values against the
 * largest one and draws seven labeled horizontal lines. It then flips the drawing vertically so
 * each bar rises from the bottom line.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MELVOLIN.Welraren.Controls
{
    public class BarGraph : FrameworkElement
    {
        /// <summary>
        /// Left x of each bar slot, before the 10-pixel shift applied to the bars; index i pairs
        /// with BarBrushes[i], giving 11 slots.
        /// </summary>
        static int[] offsets = new int[] { 30, 80, 130, 180, 250, 300, 370, 420, 490, 540, 610 };

        public static Brush[] BarBrushes = new Brush[] { Brushes.Red, Brushes.HotPink, Brushes.Orange, Brushes.Yellow, Brushes.Green, Brushes.Teal, Brushes.Blue, Brushes.SkyBlue, Brushes.DarkBlue, Brushes.Purple, Brushes.Gray };

        public List<double> Values { get; private set; }

        public BarGraph()
        {
            Values = new List<double>();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Values == null || Values.Count == 0) return;

            // Leaves 20% headroom: a largest value of 50 gives max 60, valuePerPixel 0.2, a top
            // label of 60 and a bar 250 pixels tall.
            double max = Values.Max() * 1.2;

            double valuePerPixel = max / 300;

            // Small ranges keep one decimal, so labels such as 3.3 and 2.7 stay distinct.
            string format = max < 5 ? "###,##0.#" : "###,##0";

            var pen = new Pen(Brushes.Black, 1);

            // Draw the Lines
            for (int i = 0; i < 7; i++)
            {
                // Line i sits at y = i*50, so the top line shows 6*50*valuePerPixel and the bottom
                // line (y = 300) shows 0.
                var label = (6 - i) * 50 * valuePerPixel;

                drawingContext.DrawLine(pen, new Point(30, i * 50), new Point(ActualWidth, i * 50));

                var formattedText = new FormattedText(label.ToString(format), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black);

                formattedText.TextAlignment = TextAlignment.Right;

                // With right alignment the point is the text's right edge, so labels end at x =
                // 25, left of the lines that start at 30, and sit centered on their line.
                drawingContext.DrawText(formattedText, new Point(25, i * 50 - formattedText.Height / 2));
            }

            // Mirrors about y = 150, mapping y to 300 - y, so bars of height
            // Values[i]/valuePerPixel grow upward from the zero line.
            drawingContext.PushTransform(new ScaleTransform(1, -1) { CenterX = 0, CenterY = 150 });

            drawingContext.PushTransform(new TranslateTransform(10, 0));
            // Draw the bars

            for (int i = 0; i < Values.Count; i++)
            {
                drawingContext.DrawRectangle(BarBrushes[i], null, new Rect(offsets[i], 0, 40, Values[i] / valuePerPixel));
                // A half-transparent white copy over the colored bar lightens its color; the Pop
                // below ends only the opacity.
                drawingContext.PushOpacity(.5);
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(offsets[i], 0, 40, Values[i] / valuePerPixel));
                drawingContext.Pop();
            }

            // Undo the translation first, then the mirror, in reverse order of pushing.
            drawingContext.Pop();
        
            drawingContext.Pop();
        }
    }
}
