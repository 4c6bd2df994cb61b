/*
 * Builds a glucose report for one account over a date range. The data constructor fills localized
 * labels from LanguageProvider.Instance and writes each value as text. It counts readings inside
 * and outside the goal range and by meal timing, and averages them per group. The same numbers go
 * to three graph controls: PART_TotalGraph, PART_MealGraph and PART_AvgGraph. account.IsMg picks
 * the unit used by every GetUnitValue call and the unit label, and the constructor passes it to
 * WelrarenViewModel at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using MELVOLIN.Welraren.Engine;
using MELVOLIN.Welraren.Controls;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// Interaction logic for ReportPage.xaml
    /// </summary>
    public partial class ReportPage : UserControl
    {
        /// <summary>
        /// The parameterless constructor loads the XAML. The data constructor chains to it so the
        /// PART_ elements exist before they are assigned.
        /// </summary>
        public ReportPage()
        {
            InitializeComponent();
        }

        public ReportPage(Account account, List<Data> datas, DateTime startDate, DateTime endDate)
            : this()
        {
            var IsMgUnit = account.IsMg;
            var UnitDesc = IsMgUnit ? "mg/dL" : "mmol/L";

            // Partial days are dropped, so a start and end 7.5 days apart give 7. This number
            // fills the title and the average labels.
            var datesCount = (int)Math.Floor((endDate - startDate).TotalDays);

            PART_Title.Text = string.Format(LanguageProvider.Instance["Report_Title"], datesCount);

            PART_Range.Text = LanguageProvider.Instance["Report_Range"];
            PART_Range_Value.Text = string.Format("{0} ~ {1}", startDate.ToShortDateString(), endDate.ToShortDateString());

            PART_Name.Text = LanguageProvider.Instance["Report_Name"];
            PART_Name_Value.Text = account.Name;

            PART_Summery.Text = LanguageProvider.Instance["Report_Summery"];

            PART_Goal.Text = LanguageProvider.Instance["Report_Goal"];
            PART_Goal_Value.Text = string.Format("{0} ~ {1} {2}", account.Min, account.Max, UnitDesc);

            PART_TotalCount.Text = LanguageProvider.Instance["Report_TotalCount"];
            PART_TotalCount_Value.Text = string.Format(LanguageProvider.Instance["Report_CountFormat"], datas.Count);

            PART_GoalCount.Text = LanguageProvider.Instance["Report_GoalCount"] + " : ";
            // Both bounds are strict. With Min 70 and Max 140, a reading of 70 or 140 is outside
            // the goal and 100 is inside. The counts are doubles, so the ratio below is
            // floating-point division: 3 of 4 gives 0.75. An empty list gives 0/0, which is NaN
            // rather than an exception.
            double goalCount = datas.Count(d => d.GetUnitValue(IsMgUnit) > account.Min && d.GetUnitValue(IsMgUnit) < account.Max);
            PART_GoalCount_Value.Text = string.Format(LanguageProvider.Instance["Report_CountWithPercentFormat"], goalCount, (goalCount / datas.Count));
            // Graph entries are keyed by the localized label text, and indexer assignment sets or
            // overwrites that key.
            PART_TotalGraph.Values[LanguageProvider.Instance["Report_GoalCount"]] = goalCount;

            PART_NoGoalCount.Text = LanguageProvider.Instance["Report_NoGoalCount"] + " : ";
            // This is the exact complement of the goal test by De Morgan's law, so boundary values
            // land here and the goal and off-goal counts always add up to datas.Count.
            double noGoalCount = datas.Count(d => !(d.GetUnitValue(IsMgUnit) > account.Min) || !(d.GetUnitValue(IsMgUnit) < account.Max));
            PART_NoGoalCount_Value.Text = string.Format(LanguageProvider.Instance["Report_CountWithPercentFormat"], noGoalCount, (noGoalCount / datas.Count));
            PART_TotalGraph.Values[LanguageProvider.Instance["Report_NoGoalCount"]] = noGoalCount;

            PART_BeforeMealCount.Text = LanguageProvider.Instance["Report_BeforeMealCount"] + " : ";
            double beforeMealCount = datas.Count(d => d.IsBeforeMeal);
            PART_BeforeMealCount_Value.Text = string.Format(LanguageProvider.Instance["Report_CountWithPercentFormat"], beforeMealCount, (beforeMealCount / datas.Count));
            PART_MealGraph.Values[LanguageProvider.Instance["Report_BeforeMealCount"]] = beforeMealCount;
            
            PART_AfterMealCount.Text = LanguageProvider.Instance["Report_AfterMealCount"] + " : ";
            double afterMealCount = datas.Count(d => d.IsAfterMeal);
            PART_AfterMealCount_Value.Text = string.Format(LanguageProvider.Instance["Report_CountWithPercentFormat"], afterMealCount, (afterMealCount / datas.Count));
            PART_MealGraph.Values[LanguageProvider.Instance["Report_AfterMealCount"]] = afterMealCount;
            
            PART_ETCCount.Text = LanguageProvider.Instance["Report_ETC"] + " :";
            // The other group holds readings with neither meal flag. The three meal counts add up
            // to the total only when no reading has both flags.
            double etcMealCount = datas.Count(d => !d.IsBeforeMeal && !d.IsAfterMeal);
            PART_ETCCount_Value.Text = string.Format(LanguageProvider.Instance["Report_CountWithPercentFormat"], etcMealCount, (etcMealCount / datas.Count));
            PART_MealGraph.Values[LanguageProvider.Instance["Report_ETC"]] = etcMealCount;
            
            PART_AvgSummery.Text = LanguageProvider.Instance["Report_AvgSummery"];

            PART_Avg.Text = string.Format(LanguageProvider.Instance["Report_Avg"], datesCount);
            // The cast to double? makes Average return null for an empty group instead of
            // throwing, so the text then shows only the unit. The pattern gives one decimal and
            // group separators, for example 1234.56 becomes "1,234.6" under a culture that uses
            // those separators.
            PART_Avg_Value.Text = string.Format("{0:###,##0.#} {1}", datas.Average(d => (double?)d.GetUnitValue(IsMgUnit)), UnitDesc);
            
            PART_BeforeMealAvg.Text = string.Format(LanguageProvider.Instance["Report_BeforeMealAvg"], datesCount);
            PART_BeforeMealAvg_Value.Text = string.Format("{0:###,##0.#} {1}", datas.Where(d => d.IsBeforeMeal).Average(d => (double?)d.GetUnitValue(IsMgUnit)), UnitDesc);

            PART_AfterMealAvg.Text = string.Format(LanguageProvider.Instance["Report_AfterMealAvg"], datesCount);
            PART_AfterMealAvg_Value.Text = string.Format("{0:###,##0.#} {1}", datas.Where(d => d.IsAfterMeal).Average(d => (double?)d.GetUnitValue(IsMgUnit)), UnitDesc);
            
            PART_ETCAvg.Text = string.Format(LanguageProvider.Instance["Report_ETCAvg"], datesCount);
            PART_ETCAvg_Value.Text = string.Format("{0:###,##0.#} {1}", datas.Where(d => !d.IsBeforeMeal && !d.IsAfterMeal).Average(d => (double?)d.GetUnitValue(IsMgUnit)), UnitDesc);
            
            // PART_AvgGraph.Values is positional, so the order of the Add calls matters. The
            // eleven values are: overall, before meal, after meal, other, then before and after
            // for breakfast, lunch and dinner, then HYPO. The ?? 0d turns an empty group's null
            // average into 0.
            PART_AvgGraph.Values.Add(datas.Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);
            PART_AvgGraph.Values.Add(datas.Where(d => d.IsBeforeMeal).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);
            PART_AvgGraph.Values.Add(datas.Where(d => d.IsAfterMeal).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);
            PART_AvgGraph.Values.Add(datas.Where(d => !d.IsBeforeMeal && !d.IsAfterMeal).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);

            // HasFlag checks that the Breakfast bit is set, so readings that also carry other
            // flags still count here.
            PART_AvgGraph.Values.Add(datas
                .Where(d => d.IsBeforeMeal && d.Flags.HasFlag(DataFlags.Breakfast)).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);
            PART_AvgGraph.Values.Add(datas
                .Where(d => d.IsAfterMeal && d.Flags.HasFlag(DataFlags.Breakfast)).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);

            PART_AvgGraph.Values.Add(datas
                .Where(d => d.IsBeforeMeal && d.Flags.HasFlag(DataFlags.Lunch)).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);
            PART_AvgGraph.Values.Add(datas
                .Where(d => d.IsAfterMeal && d.Flags.HasFlag(DataFlags.Lunch)).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);

            PART_AvgGraph.Values.Add(datas
                .Where(d => d.IsBeforeMeal && d.Flags.HasFlag(DataFlags.Dinner)).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);
            PART_AvgGraph.Values.Add(datas
                .Where(d => d.IsAfterMeal && d.Flags.HasFlag(DataFlags.Dinner)).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);

            // The HYPO average ignores meal timing and takes every reading with that flag.
            PART_AvgGraph.Values.Add(datas
                .Where(d => d.Flags.HasFlag(DataFlags.HYPO)).Average(d => (double?)d.GetUnitValue(IsMgUnit)) ?? 0d);

            // This runs after all values and graphs are filled and passes the account's unit
            // choice to WelrarenViewModel for this control.
            WelrarenViewModel.SetIsMgUnit(this, account.IsMg);
            
        }
    }
}
