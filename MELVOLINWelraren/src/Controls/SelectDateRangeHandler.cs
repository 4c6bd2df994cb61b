/*
 * Declares a callback that takes the start and end dates of a range.
 */
using System;

namespace MELVOLIN.Welraren.Controls
{
    public delegate void SelectDateRangeHandler(DateTime startDate, DateTime endDate);
}
