/*
 * Formats a reading for a MultiBinding, taking the reading and the unit flag and returning text.
 */
using System;
using System.Windows.Data;
using MELVOLIN.Welraren.Engine;

namespace MELVOLIN.Welraren.Converters
{
    /// <summary>
    /// Shows a reading (values[0]) in the unit of values[1], WelrarenViewModel.IsMgUnit.
    /// </summary>
    public class DataToUnitValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var data = values[0] as Data;
            // A missing reading, or a flag that is not yet a bool, such as an unset binding value,
            // shows as empty text.
            if (data == null || !(values[1] is bool)) return string.Empty;
            var isMg = (bool)values[1];
            // mg/dL is shown whole, mmol/L with one decimal: a stored 105 shows "105" or "5.8".
            return data.GetUnitValue(isMg).ToString(isMg ? "0" : "0.0", culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way display is supported; nothing is converted back.
            return null;
        }
    }
}
