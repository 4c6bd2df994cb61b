/*
 * Extends the WPF Calendar with a week mode and with per-day data. Each day button in the month
 * grid gets the attached Value set to the visible Data records for its date, taken from
 * ItemsSource. Selecting a date sets the attached, inherited SelectedWeek, a Sunday-to-Saturday
 * range. Changing SelectedWeek fills the seven PART_WeekDays buttons by copying each date's list
 * from the matching month button. Template parts are found on Loaded, and updates before that
 * return early. Wheel and button input move between months or weeks, either through
 * WelrarenViewModel commands or through ApplySelectedWeek.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MELVOLIN.Welraren.Engine;
using MELVOLIN.Welraren.Utils;
using System.Windows.Input;
using System.ComponentModel;

namespace MELVOLIN.Welraren.Controls
{
    public class CalendarView : Calendar
    {
        /// <summary>
        /// Inherits lets elements inside the template read the week through GetSelectedWeek on
        /// themselves.
        /// </summary>
        public static readonly DependencyProperty SelectedWeekProperty = DependencyProperty.RegisterAttached("SelectedWeek", typeof(Week), typeof(CalendarView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(Object), typeof(CalendarView), new PropertyMetadata("Test"));

        #region SelectedWeek
        public static Week GetSelectedWeek(DependencyObject obj) { return (Week)obj.GetValue(SelectedWeekProperty);}
        public static void SetSelectedWeek(DependencyObject obj, Week value) { obj.SetValue(SelectedWeekProperty, value); }
        #endregion
        #region Value
        /// <summary>
        /// These static overloads share their names with DependencyObject's methods. Calls in this
        /// class that pass a DependencyProperty reach the instance methods, and calls that pass an
        /// element reach these.
        /// </summary>
        public static Object GetValue(DependencyObject obj) { return obj.GetValue(ValueProperty); }
        public static void SetValue(DependencyObject obj, Object value) { obj.SetValue(ValueProperty, value); }
        #endregion

        private Grid PART_MonthView;
        private System.Windows.Controls.Primitives.CalendarItem PART_CalendarItem;
        private Grid PART_WeekDays;
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<MELVOLIN.Welraren.Engine.Data>), typeof(CalendarView), new PropertyMetadata(null));
        #region ItemsSource
        public IEnumerable<MELVOLIN.Welraren.Engine.Data> ItemsSource
        {
            get { return (IEnumerable<MELVOLIN.Welraren.Engine.Data>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        #endregion
        /// <summary>
        /// Enumerated again on every use and empty until PART_MonthView is found on Loaded.
        /// </summary>
        private IEnumerable<System.Windows.Controls.Primitives.CalendarDayButton> CalendarDayButtons
        {
            get
            {
                if (PART_MonthView != null)
                {
                    foreach (System.Windows.Controls.Primitives.CalendarDayButton child in PART_MonthView.Children.OfType<System.Windows.Controls.Primitives.CalendarDayButton>())
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Dates from Sunday 00:00 through Saturday 23:59:59.6. Example: a Wednesday (DayOfWeek 3)
        /// gives deltaStart -3, which is Sunday, and deltaEnd 3, which is Saturday plus 23.9999
        /// hours.
        /// </summary>
        public class Week
        {
            public DateTime StartDate { get; private set; }
            public DateTime EndDate { get; private set; }

            private Week(DateTime input)
            {
                int deltaStart = 0 - (int)input.DayOfWeek;
                DateTime date = input.AddDays(deltaStart);
                StartDate = date.Date;

                int deltaEnd = 6 - (int)input.DayOfWeek;
                date = input.AddDays(deltaEnd);
                date = date.Date;
                EndDate = date.AddHours(23.9999);
            }
            /// <summary>
            /// A null date yields a null week, which setting SelectedWeek treats as leaving week
            /// mode.
            /// </summary>
            public static Week Create(DateTime? input)
            {
                if (!input.HasValue) return null;
                return new Week(input.Value);
            }
            public Week PrevWeek()
            {
                // StartDate is a Sunday, so shifting it by 7 days lands on a Sunday again and the
                // constructor keeps it as the start.
                return new Week(this.StartDate.AddDays(-7));
            }
            public Week NextWeek()
            {
                return new Week(this.StartDate.AddDays(7));
            }

            public bool Contains(DateTime date)
            {
                // Both ends are inclusive.
                return StartDate <= date && EndDate >= date;
            }

            public override string ToString()
            {
                return StartDate.ToShortDateString() + " ~ " + EndDate.ToShortDateString();
            }
        }

        static CalendarView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CalendarView),
                 new FrameworkPropertyMetadata(typeof(CalendarView)));
        }
        public CalendarView()
            : base()
        {
            // Template parts are not looked up here but in the Loaded handler.
            this.Loaded += new RoutedEventHandler(CalendarView_Loaded);
            SelectionMode = CalendarSelectionMode.SingleDate;
        }

        /// <summary>
        /// The parts are resolved once, guarded by PART_CalendarItem being null. On the first load,
        /// OnUpdateDatas runs before the parts exist, so it finds no buttons and does nothing.
        /// </summary>
        private void CalendarView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            OnUpdateDatas();

            if (PART_CalendarItem == null)
            {
                PART_CalendarItem = GetTemplateChild("PART_CalendarItem") as System.Windows.Controls.Primitives.CalendarItem;
                if (PART_CalendarItem == null) return;

                PART_MonthView = PART_CalendarItem.FindChild<Grid>("PART_MonthView");
                PART_WeekDays = PART_CalendarItem.FindChild<Grid>("PART_WeekDays");
                // The template must supply PART_WeekBack, PART_Today, PART_WeekNextButton and
                // PART_WeekPreviousButton, because the Click subscriptions below dereference them.
                PART_CalendarItem.FindChild<Button>("PART_WeekBack").Click += PART_WeekBack_Click;
                PART_CalendarItem.FindChild<Button>("PART_Today").Click += PART_Today_Click;
                PART_CalendarItem.FindChild<Button>("PART_WeekNextButton").Click += PART_WeekNextButton_Click;
                PART_CalendarItem.FindChild<Button>("PART_WeekPreviousButton").Click += PART_WeekPreviousButton_Click;

                foreach (System.Windows.Controls.Primitives.CalendarDayButton child in CalendarDayButtons)
                {
                    // A day button's DataContext is its date, so when the displayed month changes,
                    // each button refilters its data for the new date.
                    child.DataContextChanged += new DependencyPropertyChangedEventHandler(dayButton_DataContextChanged);
                    OnUpdateDayButton(child);
                }
                // A week selected before loading is shown now that its parts are found.
                OnUpdateWeekView();
            }
        }
        private void PART_Today_Click(object sender, RoutedEventArgs e)
        {
            // Only the visible month moves, and the selection stays as it is.
            DisplayDate = System.DateTime.Now;
        }
        private void PART_WeekNextButton_Click(object sender, RoutedEventArgs e)
        {
            // The week buttons do nothing outside week mode.
            if (GetSelectedWeek(this) == null) return;
            this.ApplySelectedWeek(GetSelectedWeek(this).NextWeek());
        }
        private void PART_WeekPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetSelectedWeek(this) == null) return;
            this.ApplySelectedWeek(GetSelectedWeek(this).PrevWeek());
        }
        /// <summary>
        /// Setting SelectedDate recomputes SelectedWeek through OnPropertyChanged. The explicit set
        /// at the end still stores the week when SelectedDate already equals StartDate and so
        /// raises no change. DisplayDate shows the month of the week's Sunday, so a week starting
        /// on the 28th shows that month.
        /// </summary>
        public void ApplySelectedWeek(Week week)
        {
            if (week != null)
            {
                SelectedDate = week.StartDate;
                DisplayDate = new DateTime((SelectedDate.Value).Year, (SelectedDate.Value).Month, 1);
            }
            else
            {
                SelectedDate = null;
            }
            SetSelectedWeek(this, week);
        }
        private void PART_WeekBack_Click(object sender, RoutedEventArgs e)
        {
            ApplySelectedWeek(null);
        }

        private System.Windows.Controls.Primitives.CalendarDayButton GetCalendarDayButton(DateTime date)
        {
            // Dates are compared by their date part only. The result is null when the displayed
            // grid has no button for that date.
            return this.CalendarDayButtons.FirstOrDefault(c => c.DataContext is DateTime && ((DateTime)c.DataContext).Date.Equals(date.Date));
        }
        private void InvalidateCalendarDayButtons()
        {
            if (CalendarDayButtons == null) return;
            foreach (System.Windows.Controls.Primitives.CalendarDayButton child in CalendarDayButtons)
            {
                // Only the sender is read, so empty event args are enough.
                dayButton_DataContextChanged(child, default(DependencyPropertyChangedEventArgs));
            }
        }
        #region OnUpdateDayButton
        private void dayButton_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FrameworkElement)) return;
            OnUpdateDayButton(sender as FrameworkElement);
        }
        private void OnUpdateDayButton(FrameworkElement target)
        {
            // Grid cells whose DataContext is not a date are skipped.
            if (!(target.DataContext is DateTime)) return;
            DateTime current = (DateTime)target.DataContext;

            if (ItemsSource == null) return;

            // Each call builds a new list holding the records that have IsShow set and fall on
            // this date. An empty list means the date has no records.
            List<MELVOLIN.Welraren.Engine.Data> datas = ItemsSource.Where(d => d.IsShow && d.DateTime.Date == current.Date).ToList();

            SetValue(target, datas);
        }
        #endregion
        /// <summary>
        /// A positive Delta (wheel away from the user) goes back a month, or a week in week mode.
        /// The week commands receive this calendar as their parameter.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            if (CalendarView.GetSelectedWeek(this) == null)
            {
                if (e.Delta > 0)
                {
                    WelrarenViewModel.PreviousMonthCommand.Execute(null, this);
                }
                else
                {
                    WelrarenViewModel.NextMonthCommand.Execute(null, this);
                }
            }
            else
            {
                if (e.Delta > 0)
                {
                    WelrarenViewModel.PreviousWeekCommand.Execute(this, this);
                }
                else
                {
                    WelrarenViewModel.NextWeekCommand.Execute(this, this);
                }
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Any left click inside the calendar leaves week mode, after the base Calendar has
            // handled the click.
            if (CalendarView.GetSelectedWeek(this) != null)
            {
                this.ApplySelectedWeek(null);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ItemsSourceProperty)
            {
                OnUpdateDatas();
            }
            else if (e.Property == SelectedDateProperty)
            {
                SetSelectedWeek(this, Week.Create(this.SelectedDate));
            }
            else if (e.Property == SelectedWeekProperty)
            {
                OnUpdateWeekView();
            }
        }

        private void OnUpdateDatas()
        {
            // Before loading, the day buttons do not exist yet, and the Loaded handler calls this
            // method itself.
            if (!this.IsLoaded) return;
            InvalidateCalendarDayButtons();
            OnUpdateWeekView();
        }

        /// <summary>
        /// Weeks start on Sunday, and week 1 is the first week with at least four days in the new
        /// year. Example: if January 1 is a Friday, that week holds only two days of the new year,
        /// so January 1 counts as the previous year's last week.
        /// </summary>
        public static int WeekOfYear(DateTime date)
        {
            System.Globalization.GregorianCalendar calendar = new System.Globalization.GregorianCalendar(System.Globalization.GregorianCalendarTypes.Localized);
            return calendar.GetWeekOfYear(date, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Sunday);
        }
        private void OnUpdateWeekView()
        {
            Week week = GetSelectedWeek(this);
            // Before loading, PART_WeekDays is not found yet. Loaded calls this again.
            if (week == null || PART_WeekDays == null) return;

            // PART_WeekDays must hold CalendarDayButtons at child indexes 0 to 6, in order from
            // Sunday to Saturday.
            for (int i = 0; i < 7; i++)
            {
                DateTime current = week.StartDate.AddDays(i);

                FrameworkElement targetElement = this.GetCalendarDayButton(current);

                System.Windows.Controls.Primitives.CalendarDayButton target = PART_WeekDays.Children[i] as System.Windows.Controls.Primitives.CalendarDayButton;
                target.Content = current;
                if (targetElement != null)
                {
                    // The week buttons show the same list objects as the month buttons. A date
                    // that no month button currently shows gets null.
                    SetValue(target, GetValue(targetElement));
                }
                else
                {
                    SetValue(target, null);
                }
            }

            // The mouse capture is released from whatever element holds it once the week buttons
            // are filled.
            if (Mouse.Captured != null)
            {
                Mouse.Captured.ReleaseMouseCapture();
            }
        }
    }
}
