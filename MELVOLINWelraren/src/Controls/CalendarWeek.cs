/*
 * Shows one week by handing consecutive dates, starting at Week.StartDate, to the ContentPresenter
 * children of the template's PART_Days grid. The days are refilled when the template is applied
 * and whenever Week changes, whichever of these happens first.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MELVOLIN.Welraren.Controls
{
    public class CalendarWeek : Control
    {
        public static readonly DependencyProperty WeekProperty;

        static CalendarWeek()
        {
            WeekProperty = DependencyProperty.Register("Week", typeof(CalendarView.Week), typeof(CalendarWeek), new PropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CalendarWeek), new FrameworkPropertyMetadata(typeof(CalendarWeek)));
        }

        public CalendarView.Week Week
        {
            get { return (CalendarView.Week)GetValue(WeekProperty); }
            set { SetValue(WeekProperty, value); }
        }

        /// <summary>
        /// Stays null until OnApplyTemplate finds a Grid of this name, so Week changes before then
        /// fill nothing.
        /// </summary>
        private Grid PART_Days;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_Days = GetTemplateChild("PART_Days") as Grid;

            OnUpdateDays();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == WeekProperty)
            {
                OnUpdateDays();
            }
        }

        private void OnUpdateDays()
        {
            if (PART_Days == null || Week == null) return;

            int i = 0;

            // Presenters are taken in Children order, not by row or column; other child types are
            // skipped without using up a day.
            foreach (var presenter in PART_Days.Children.OfType<ContentPresenter>())
            {
                presenter.Content = Week.StartDate.AddDays(i++);
            }
        }
    }
}
