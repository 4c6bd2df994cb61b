/*
 * Builds a report page from a list of readings, with one graph of every reading in time order over
 * the date range and another averaging readings by hour of day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MELVOLIN.Welraren.Engine;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// AverageReportPage.xaml 的交互逻辑
    /// </summary>
    public partial class AverageReportPage : UserControl
    {
        public AverageReportPage()
        {
            InitializeComponent();
        }
        public AverageReportPage(List<Data> datas,DateTime startDate, DateTime endDate,bool isMg):this()
        {
            // Only whole days count, so a range of 6.75 days shows 6 in the title.
            int days = (int)Math.Floor((endDate - startDate).TotalDays);
            PART_DayTitle.Text = string.Format(LanguageProvider.Instance["Report_DaysValueGraph"], days);
            PART_TimeTitle.Text = LanguageProvider.Instance["Report_TimeValueGraph"];
            List<Double> DaysValues = datas.OrderBy(d => d.DateTime).Select(d => d.GetUnitValue(isMg)).ToList();
            // Readings from all dates share one bucket per hour, and hours without readings are
            // skipped, so an index here need not match the hour.
            List<Double> TimeValues = datas.GroupBy(d => d.DateTime.Hour).OrderBy(g => g.Key).Select(g => g.Average(d => d.GetUnitValue(isMg))).ToList();
            PART_DayGraph.Values = DaysValues;
            PART_TimeGraph.Values = TimeValues;
            PART_DayGraph.StartDate = startDate;
            PART_DayGraph.EndDate = endDate;
            WelrarenViewModel.SetIsMgUnit(this, isMg);
        }
    }
}
