/*
 * Maps a day-name string to a header brush. The current culture's shortest Sunday name gets a red
 * brush and its shortest Saturday name a blue one. Any other value gets the gray-blue default,
 * including null or a non-string, since string.Equals(object) is then false. Converting back is
 * not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace MELVOLIN.Welraren.Converters
{
    public class DayOfWeekStringToBrushConverter : IValueConverter
    {
        /// <summary>
        /// These brushes are static, so every converter instance and every binding that uses them
        /// shares them.
        /// </summary>
        static readonly SolidColorBrush _sunday = new SolidColorBrush(Color.FromRgb(255, 95, 95));
        static readonly SolidColorBrush _saturday = new SolidColorBrush(Color.FromRgb(81, 145, 209));
        static readonly SolidColorBrush _default = new SolidColorBrush(Color.FromRgb(105, 118, 131));

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Compares against the current culture's shortest names, which CalendarItem titles the
            // days with; index 0 is Sunday and index 6 is Saturday.
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortestDayNames[0].Equals(value))
            {
                return _sunday;
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortestDayNames[6].Equals(value))
            {
                return _saturday;
            }

            return _default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null for any input, so this converter only fits one-way bindings.
            return null;
        }

        #endregion
    }
}
