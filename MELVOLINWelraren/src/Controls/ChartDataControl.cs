/*
 * Paints an empty chart frame: a white plot area with a 60-pixel axis column to its left and a
 * 50-pixel strip below it, tick marks, a two-level grid and vertical-axis labels every 100 pixels.
 * The static constructor builds each tiled brush once and freezes it, so every instance shares
 * them. OnRender only sizes rectangles to the control and lets the tiling repeat the lines. The
 * vertical ticks, grid and labels share one offset that lines them up with the control's bottom
 * edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

namespace MELVOLIN.Welraren.Controls
{
    public class ChartDataControl : FrameworkElement
    {
        /// <summary>
        /// Tile brushes: grid lines every 10 and 50 pixels in two greys, and tick marks in two
        /// blue-greys.
        /// </summary>
        private static Brush _smallGridBrush;

        private static Brush _largeGridBrush;

        private static Brush _yAxisSmallTickBrush;

        private static Brush _yAxisLargeTickBrush;

        private static Brush _xAxisSmallTickBrush;

        private static Brush _xAxisLargeTickBrush;

        private static Brush _axisBackgroundBrush;

        static ChartDataControl()
        {
            _axisBackgroundBrush = new SolidColorBrush(Color.FromRgb(245,245,245));

            Drawing drawing = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(246, 247, 248)), 1), Geometry.Parse("M0,0 L0,10 10,10"));
            // Freezing makes drawings and brushes read-only, which lets these static instances be
            // shared by every control.
            drawing.Freeze();

            _smallGridBrush = new DrawingBrush(drawing) 
            { 
                ViewportUnits = BrushMappingMode.Absolute, 
                Viewport = new System.Windows.Rect(0, 0, 10, 10), 
                TileMode = TileMode.Tile 
            };
            _smallGridBrush.Freeze();

            drawing = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(223,223,223)), 1), Geometry.Parse("M0,0 L0,50 50,50"));
            drawing.Freeze();

            _largeGridBrush = new DrawingBrush(drawing)
            {
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new System.Windows.Rect(0, 0, 50, 50),
                TileMode = TileMode.Tile
            };
            _largeGridBrush.Freeze();

            drawing = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(165, 182, 199)), 1), Geometry.Parse("M0,10 L10,10"));
            drawing.Freeze();

            // Viewbox equals the Viewport in absolute units, so the tile maps one-to-one and the
            // line stays on the tile's bottom edge. The 7-pixel-wide rectangle this brush fills
            // sets the tick length.
            _yAxisSmallTickBrush = new DrawingBrush(drawing)
            {
                Viewbox = new System.Windows.Rect(0, 0, 10, 10),
                ViewboxUnits = BrushMappingMode.Absolute,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new System.Windows.Rect(0, 0, 10, 10),
                TileMode = TileMode.Tile
            };
            _yAxisSmallTickBrush.Freeze();

            drawing = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(120, 140, 161)), 1), Geometry.Parse("M0,50 L50,50"));
            drawing.Freeze();

            _yAxisLargeTickBrush = new DrawingBrush(drawing)
            {
                Viewbox = new System.Windows.Rect(0, 0, 50, 50),
                ViewboxUnits = BrushMappingMode.Absolute,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new System.Windows.Rect(0, 0, 50, 50),
                TileMode = TileMode.Tile
            };
            _yAxisLargeTickBrush.Freeze();

            // Vertical line on the tile's right edge, giving ticks that hang below the plot; the
            // rectangles filled, 7 and 13 pixels tall, set their lengths.
            drawing = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(165, 182, 199)), 1), Geometry.Parse("M10,0 L10,10"));
            drawing.Freeze();

            _xAxisSmallTickBrush = new DrawingBrush(drawing)
            {
                Viewbox = new System.Windows.Rect(0, 0, 10, 10),
                ViewboxUnits = BrushMappingMode.Absolute,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new System.Windows.Rect(0, 0, 10, 10),
                TileMode = TileMode.Tile
            };
            _xAxisSmallTickBrush.Freeze();

            drawing = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(120,140,161)), 1), Geometry.Parse("M50,0 L50,50"));
            drawing.Freeze();

            _xAxisLargeTickBrush = new DrawingBrush(drawing)
            {
                Viewbox = new System.Windows.Rect(0, 0, 50, 50),
                ViewboxUnits = BrushMappingMode.Absolute,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport = new System.Windows.Rect(0, 0, 50, 50),
                TileMode = TileMode.Tile
            };
            _xAxisLargeTickBrush.Freeze();
        }
        
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Fills the area left over after the axis column and strip. A control narrower than 60
            // or shorter than 50 gets an empty area, as Rect takes no negative size.
            Rect plotRect = new Rect(60, 0, Math.Max(0, this.ActualWidth - 60), Math.Max(0, this.ActualHeight - 50));

            drawingContext.DrawRectangle(Brushes.White, null, plotRect);

            drawingContext.DrawRectangle(_axisBackgroundBrush, null, new Rect(0, 0, 60, plotRect.Height));
            drawingContext.DrawRectangle(_axisBackgroundBrush, null, new Rect(60, plotRect.Height, plotRect.Width, 50));

            // Shifts the tiling origin down so the 50-pixel lattice meets the control's bottom
            // edge. With ActualHeight 430, yOffset is 30 and large lines fall every 50 pixels from
            // 30 to 430, including 380, the plot's bottom.
            var yOffset = ActualHeight % 100d;

            drawingContext.PushTransform(new TranslateTransform(61, 0));

            drawingContext.DrawRectangle(_xAxisSmallTickBrush, null, new Rect(0, plotRect.Height, plotRect.Width, 7));
            drawingContext.DrawRectangle(_xAxisLargeTickBrush, null, new Rect(0, plotRect.Height, plotRect.Width, 13));

            DrawXAxisTicks(drawingContext);

            drawingContext.Pop();

            // Moving the origin by yOffset while drawing the rectangles at -yOffset keeps them on
            // the same screen area but anchors the absolute-unit tiles at yOffset.
            drawingContext.PushTransform(new TranslateTransform(0, yOffset));
            
            drawingContext.DrawRectangle(_yAxisSmallTickBrush, null, new Rect(53, -yOffset, 7, plotRect.Height));
            // Small ticks span x 53 to 60 and large ones 47 to 60, so both end at the plot's left
            // edge.
            drawingContext.DrawRectangle(_yAxisLargeTickBrush, null, new Rect(47, -yOffset, 13, plotRect.Height));
            
            DrawYAxisValues(drawingContext, yOffset);

            drawingContext.PushTransform(new TranslateTransform(60, 0));

            drawingContext.DrawRectangle(_smallGridBrush, null, new Rect(0, -yOffset, plotRect.Width, plotRect.Height));
            drawingContext.DrawRectangle(_largeGridBrush, null, new Rect(0, -yOffset, plotRect.Width, plotRect.Height));
            
            drawingContext.Pop();

            drawingContext.Pop();

            base.OnRender(drawingContext);
        }

        private void DrawXAxisTicks(DrawingContext drawingContext)
        {
        }

        /// <summary>
        /// Writes the labels 100, 200 and so on up to floor(ActualHeight / 100) times 100; a
        /// control under 100 pixels tall gets none.
        /// </summary>
        protected void DrawYAxisValues(DrawingContext drawingContext, double yOffset)
        {
            var count = (int)(ActualHeight / 100);

            for (int i = 1; i <= count; i++)
            {
                var val = i * 100;

                var formattedText = new FormattedText(val.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial Bold"), 14, new SolidColorBrush(Color.FromRgb(105, 118,131)));

                formattedText.TextAlignment = TextAlignment.Right;

                // Subtracting yOffset cancels the pushed translation, so each label is centered at
                // screen y = ActualHeight - val, on a large grid line. With height 430, label 100
                // sits at y 330, and its right edge stops at x 45, just left of the large ticks.
                drawingContext.DrawText(formattedText, new Point(45, ActualHeight - formattedText.Height / 2 - val - yOffset));
            }
        }
    }
}
