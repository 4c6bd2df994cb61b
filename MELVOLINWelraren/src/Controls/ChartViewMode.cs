/*
 * Lists the spans a chart can show, numbered from one day up to one year.
 */
using System.Windows;

namespace MELVOLIN.Welraren.Controls
{
    public enum ChartViewMode
    {
        Day = 0,
        Week = 1,
        TwoWeek = 2,
        Month = 3,
        TwoMonth = 4,
        ThreeMonth = 5,
        Year = 6,
    }
}
