/*
 * View model for a calendar of an account's data records. Dependency properties hold the selected
 * year and month, the display date, connection state, the device, a message and the account.
 * Inheritable attached properties pass unit and range settings down the element tree.
 * OnPropertyChanged keeps SelectedYear/SelectedMonth and DisplayDate in step. InitializeCommands
 * must be called before the routed commands do anything. Their handlers jump between months or
 * weeks that hold data, export all records to CSV, and save IsShow edits.
 */
using System;
using System.Linq;
using System.Windows;
using System.Text;
using System.Windows.Input;
using MELVOLIN.Welraren.Engine;
using MELVOLIN.Welraren.Engine.Devices;
using Microsoft.Win32;
using System.Windows.Controls;
using MELVOLIN.Welraren.Controls;
using System.IO;
using MELVOLIN.Welraren.Utils;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// Being a DependencyObject lets these properties take bindings and report changes through
    /// OnPropertyChanged.
    /// </summary>
    public class WelrarenViewModel : DependencyObject
    {
        public static RoutedCommand PreviousMonthCommand = new RoutedCommand("PreviousMonthCommand", typeof(WelrarenViewModel));
        public static RoutedCommand NextMonthCommand = new RoutedCommand("NextMonthCommand", typeof(WelrarenViewModel));

        public static RoutedCommand PreviousWeekCommand = new RoutedCommand("PreviousWeekCommand", typeof(WelrarenViewModel));
        public static RoutedCommand NextWeekCommand = new RoutedCommand("NextWeekCommand", typeof(WelrarenViewModel));

        public static RoutedCommand ExportRawDataCommand = new RoutedCommand("ExportRawDataCommand", typeof(WelrarenViewModel));

        /// <summary>
        /// Bit values that can be combined, for example Lunch | AfterMeal = 0x22. HasStep and
        /// Direct sit in higher bits.
        /// </summary>
        public enum RawdataMode
        {
            None = 0,
            Breakfast = 0x1,
            Lunch = 0x2,
            Dinner = 0x4,
            Sleep = 0x8,
            BeforeMeal = 0x10,
            AfterMeal = 0x20,
            HasStep = 0x100,
            Direct = 0x1000
        }

        /// <summary>
        /// The default comes from the clock once, when the type is initialized, so every instance
        /// starts with that year.
        /// </summary>
        public static readonly DependencyProperty SelectedYearProperty =
            DependencyProperty.Register("SelectedYear", typeof(int), typeof(WelrarenViewModel), new PropertyMetadata(DateTime.Now.Year));
        public int SelectedYear
        {
            get { return (int)GetValue(SelectedYearProperty); }
            set { SetValue(SelectedYearProperty, value); }
        }

        public static readonly DependencyProperty SelectedMonthProperty =
            DependencyProperty.Register("SelectedMonth", typeof(int), typeof(WelrarenViewModel), new PropertyMetadata(DateTime.Now.Month));
        public int SelectedMonth
        {
            get { return (int)GetValue(SelectedMonthProperty); }
            set { SetValue(SelectedMonthProperty, value); }
        }

        /// <summary>
        /// The default includes the time of day, unlike the first-of-month dates that
        /// OnPropertyChanged writes.
        /// </summary>
        public static readonly DependencyProperty DisplayDateProperty =
            DependencyProperty.Register("DisplayDate", typeof(DateTime), typeof(WelrarenViewModel), new PropertyMetadata(DateTime.Now));
        public DateTime DisplayDate
        {
            get { return (DateTime)GetValue(DisplayDateProperty); }
            set { SetValue(DisplayDateProperty, value); }
        }

        public static readonly DependencyProperty IsConnectedProperty =
            DependencyProperty.Register("IsConnected", typeof(bool), typeof(WelrarenViewModel), new PropertyMetadata(false));
        public bool IsConnected
        {
            get { return (bool)GetValue(IsConnectedProperty); }
            set { SetValue(IsConnectedProperty, value); }
        }

        public static readonly DependencyProperty DeviceProperty =
            DependencyProperty.Register("Device", typeof(DeviceBase), typeof(WelrarenViewModel), new PropertyMetadata(null));
        public DeviceBase Device
        {
            get { return (DeviceBase)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(WelrarenViewModel), new PropertyMetadata(null));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty AccountProperty =
            DependencyProperty.Register("Account", typeof(MELVOLIN.Welraren.Engine.Account), typeof(WelrarenViewModel), new PropertyMetadata(null));
        public Account Account
        {
            get { return (Account)GetValue(AccountProperty); }
            set { SetValue(AccountProperty, value); }
        }

        /// <summary>
        /// Inherits makes a value set on an ancestor apply to every descendant that does not set
        /// its own. The default is true.
        /// </summary>
        public static readonly DependencyProperty IsMgUnitProperty =
            DependencyProperty.RegisterAttached("IsMgUnit", typeof(bool), typeof(WelrarenViewModel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsMgUnit(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMgUnitProperty);
        }

        public static void SetIsMgUnit(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMgUnitProperty, value);
        }

        /// <summary>
        /// This and the three range properties below default to the widest doubles, so an unset
        /// value imposes no limit. All four are inheritable.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.RegisterAttached("Minimum", typeof(double), typeof(WelrarenViewModel), new FrameworkPropertyMetadata(Double.MinValue, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetMinimum(DependencyObject obj)
        {
            return (double)obj.GetValue(MinimumProperty);
        }

        public static void SetMinimum(DependencyObject obj, double value)
        {
            obj.SetValue(MinimumProperty, value);
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.RegisterAttached("Maximum", typeof(double), typeof(WelrarenViewModel), new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetMaximum(DependencyObject obj)
        {
            return (double)obj.GetValue(MaximumProperty);
        }

        public static void SetMaximum(DependencyObject obj, double value)
        {
            obj.SetValue(MaximumProperty, value);
        }

        public static readonly DependencyProperty MinimumValueProperty =
            DependencyProperty.RegisterAttached("MinimumValue", typeof(double), typeof(WelrarenViewModel), new FrameworkPropertyMetadata(Double.MinValue, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetMinimumValue(DependencyObject obj)
        {
            return (double)obj.GetValue(MinimumValueProperty);
        }

        public static void SetMinimumValue(DependencyObject obj, double value)
        {
            obj.SetValue(MinimumValueProperty, value);
        }

        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.RegisterAttached("MaximumValue", typeof(double), typeof(WelrarenViewModel), new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetMaximumValue(DependencyObject obj)
        {
            return (double)obj.GetValue(MaximumValueProperty);
        }

        public static void SetMaximumValue(DependencyObject obj, double value)
        {
            obj.SetValue(MaximumValueProperty, value);
        }

        public WelrarenViewModel()
        {
        }

        /// <summary>
        /// True while DisplayDate pushes its year and month outward, so the year/month branch does
        /// not rebuild DisplayDate partway through.
        /// </summary>
        private bool IsDisplayDateUpdating = false;
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SelectedYearProperty || e.Property == SelectedMonthProperty)
            {
                if (IsDisplayDateUpdating == false)
                {
                    // Example: DisplayDate on day 15 of month 3 with SelectedMonth set to 4
                    // becomes day 1 of month 4. Setting the month back to 3 then changes nothing
                    // further.
                    if (SelectedYear != this.DisplayDate.Year || SelectedMonth != this.DisplayDate.Month)
                    {
                        this.DisplayDate = new DateTime(SelectedYear, SelectedMonth, 1);
                    }
                }
            }
            else if (e.Property == DisplayDateProperty)
            {
                // Without the flag, setting SelectedYear first would rebuild DisplayDate from the
                // new year and the still-old month. That would drop the day and could land in the
                // wrong month.
                IsDisplayDateUpdating = true;
                if (SelectedYear != this.DisplayDate.Year)
                    this.SelectedYear = DisplayDate.Year;

                if (SelectedMonth != this.DisplayDate.Month)
                    this.SelectedMonth = DisplayDate.Month;

                IsDisplayDateUpdating = false;
            }
        }

        /// <summary>
        /// Without this call the routed commands have no handlers. ApplicationCommands.Save is
        /// bound to saving IsShow edits.
        /// </summary>
        internal void InitializeCommands(CommandBindingCollection commandBindings)
        {
            commandBindings.Add(new CommandBinding(PreviousMonthCommand, OnExecutePreviousMonthCommand));
            commandBindings.Add(new CommandBinding(NextMonthCommand, OnExecuteNextMonthCommand));
            commandBindings.Add(new CommandBinding(PreviousWeekCommand, OnExecutePreviousWeekCommand));
            commandBindings.Add(new CommandBinding(NextWeekCommand, OnExecuteNextWeekCommand));
            commandBindings.Add(new CommandBinding(ExportRawDataCommand, OnExecuteExportRawDataCommand));
            commandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnExecuteRawDataUpdateCommand));
        }

        private void OnExecuteExportRawDataCommand(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = "csv file|*.csv";
            saveFile.DefaultExt = ".csv";
            saveFile.OverwritePrompt = true;
            saveFile.AddExtension = true;

            // Cancelling the dialog writes nothing.
            if (saveFile.ShowDialog() == false)
                return;

            StringBuilder csv = new StringBuilder();
            // Header 추가
            csv.AppendLine(@"""DateTime"",""Value"",""Step"",""Flags""");

            foreach (var data in Account.Datas)
            {
                // Each record becomes one line of quoted fields. The format uses the current
                // culture, so date and number text follows the user's settings.
                csv.AppendFormat(@"""{0}"",""{1}"",""{2}"",""{3}""", data.DateTime, data.Value, data.Step, data.Flags.ToString());
                csv.AppendLine();
            }

            if (File.Exists(saveFile.FileName))
                File.Delete(saveFile.FileName);

            // Encoding.UTF8 makes WriteAllText start the file with a byte-order mark.
            File.WriteAllText(saveFile.FileName, csv.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Only records flagged IsUIModified are written. Each flag is cleared after its update so
        /// a second Save skips it, and the account data is refreshed at the end.
        /// </summary>
        private void OnExecuteRawDataUpdateCommand(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var data in Account.Datas.Where(d => d.IsUIModified))
            {
                MELVOLIN.Welraren.Engine.DB.Instance.UpdateDataIsShow(data.Id, data.IsShow);
                data.IsUIModified = false;
            }
            Account.RefreshData();
        }

        /// <summary>
        /// Jumps to the month of the earliest record on or after the first day of the next month,
        /// skipping empty months. Example: selected month 3 with records only in months 2 and 6
        /// goes to month 6. With no later record, the localized message is shown through
        /// Information.
        /// </summary>
        private void OnExecuteNextMonthCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var currentMonth = new DateTime(SelectedYear, SelectedMonth, 1).AddMonths(1);
            var laterDates = Account.Datas.Select(d => d.DateTime).Where(d => d >= currentMonth);
            if (laterDates.Any() == true)
            {
                var nextMonth = laterDates.Min();
                SelectedYear = nextMonth.Year;
                SelectedMonth = nextMonth.Month;
            }
            else { 
                LanguageProvider.Instance["MessageBox_EmptyAfterItem"].Information("Welraren"); 
            }
        }

        /// <summary>
        /// Uses the latest record strictly before the first day of the selected month, which lands
        /// on the nearest earlier month holding data.
        /// </summary>
        private void OnExecutePreviousMonthCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var currentMonth = new DateTime(SelectedYear, SelectedMonth, 1);
            var earlierDates = Account.Datas.Select(d => d.DateTime).Where(d => d < currentMonth);
            if (earlierDates.Any() == true)
            {
                var previousMonth = earlierDates.Max();
                SelectedYear = previousMonth.Year;
                SelectedMonth = previousMonth.Month;
            }
            else
            {
                LanguageProvider.Instance["MessageBox_EmptyBeforeItem"].Information("Welraren");
            }
        }

        /// <summary>
        /// The command parameter must be the CalendarView. The new week is built by Week.Create
        /// from the earliest record after the selected week's EndDate.
        /// </summary>
        private void OnExecuteNextWeekCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var calendarView = e.Parameter as CalendarView;
            var currentWeek = CalendarView.GetSelectedWeek(calendarView);
            var laterDates = Account.Datas.Select(d => d.DateTime).Where(d => d > currentWeek.EndDate);
            if (laterDates.Any() == true)
            {
                var nextDay = laterDates.Min();
                var nextWeek = CalendarView.Week.Create(nextDay);
                calendarView.ApplySelectedWeek(nextWeek);
            }
            else
            {
                LanguageProvider.Instance["MessageBox_EmptyAfterItem"].Information("Welraren");
            }
        }

        /// <summary>
        /// Mirrors the next-week handler. It uses the latest record before the selected week's
        /// StartDate, or shows the before-item message when there is none.
        /// </summary>
        private void OnExecutePreviousWeekCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var calendarView = e.Parameter as CalendarView;
            var currentWeek = CalendarView.GetSelectedWeek(calendarView);
            var earlierDates = Account.Datas.Select(d => d.DateTime).Where(d => d < currentWeek.StartDate);
            if (earlierDates.Any() == true)
            {
                var previousDay = earlierDates.Max();
                var previousWeek = CalendarView.Week.Create(previousDay);
                calendarView.ApplySelectedWeek(previousWeek);
            }
            else
            {
                LanguageProvider.Instance["MessageBox_EmptyBeforeItem"].Information("Welraren");
            }
        }
    }
}
