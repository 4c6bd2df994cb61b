using System;
using System.Linq;
using System.Windows;
using MELVOLIN.Welraren.Engine;
using MELVOLIN.Welraren.Extensions;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// Logs in and joins the account's readings to the calendar, the chart, the reports and the
    /// raw list.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly WelrarenViewModel _viewModel = new WelrarenViewModel();

        public MainWindow()
        {
            DataContext = _viewModel;
            _viewModel.InitializeCommands(CommandBindings);

            InitializeComponent();

            PART_Name.Focus();
        }

        private void PART_Login_Click(object sender, RoutedEventArgs e)
        {
            Account account = DB.Instance.LoginAccount(PART_Name.Text, PART_Password.Password);
            if (account == null)
            {
                LanguageProvider.Instance["Login_Fail"].Warning();
                return;
            }
            PART_Password.Clear();
            SetAccount(account);
        }

        private void PART_Register_Click(object sender, RoutedEventArgs e)
        {
            new RegisterWindow { Owner = this }.ShowDialog();
        }

        private void PART_Settings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settings = new SettingsWindow(_viewModel.Account) { Owner = this };
            if (settings.ShowDialog() == true)
            {
                SetAccount(settings.Result);
            }
        }

        /// <summary>
        /// The unit and the target range go on the window, so every display under it reads them.
        /// </summary>
        private void SetAccount(Account account)
        {
            _viewModel.Account = account;
            WelrarenViewModel.SetIsMgUnit(this, account.IsMg);
            WelrarenViewModel.SetMinimum(this, account.Min);
            WelrarenViewModel.SetMaximum(this, account.Max);
            PART_Content.IsEnabled = true;
            PART_Settings.IsEnabled = true;
        }

        private void PART_Chart_SelectDateRange(DateTime startDate, DateTime endDate)
        {
            Account account = _viewModel.Account;
            var datas = account.Datas.Where(d => d.IsShow && d.DateTime.IsBetween(startDate, endDate)).ToList();

            PART_Reports.Children.Clear();
            PART_Reports.Children.Add(new ReportPage(account, datas, startDate, endDate));
            PART_Reports.Children.Add(new AverageReportPage(datas, startDate, endDate, account.IsMg) { Height = 500 });
            PART_ReportTab.IsSelected = true;
        }
    }
}
