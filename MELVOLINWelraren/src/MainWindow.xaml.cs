/*
 * Builds one view model and lets logging in, the settings dialog and the meter's connection events
 * all feed it. A log-in or an accepted settings dialog goes through SetAccount, which puts the
 * account's unit and limits on the window. A download starts from whichever comes second, log-in
 * or connection, as each checks whether the other has happened. A date range picked on the chart
 * becomes two report pages built from the account's shown readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MELVOLIN.Welraren.Engine;
using MELVOLIN.Welraren.Engine.Devices;
using MELVOLIN.Welraren.Extensions;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// Logs in and joins the account's readings to the calendar, the chart, the reports and the
    /// raw list, and the meter that DeviceManager finds to the account.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly WelrarenViewModel _viewModel = new WelrarenViewModel();

        public MainWindow()
        {
            // The view model is set first, so the XAML's bindings resolve against it from the
            // start.
            DataContext = _viewModel;

            InitializeComponent();

            // The commands belong to the logged-in content, so none runs before log-in.
            _viewModel.InitializeCommands(PART_Content.CommandBindings);

            PART_Name.Focus();

            // The manager's events arrive on this window's thread.
            DeviceManager manager = DeviceManager.Instance;
            // The context is set before the handlers are attached, and the manager is enabled only
            // after all five are in place.
            manager._context = new DispatcherSynchronizationContext(Dispatcher);
            manager.Connecting += Manager_Connecting;
            manager.Connected += Manager_Connected;
            manager.Disconnecting += Manager_Disconnecting;
            manager.Disconnected += Manager_Disconnected;
            manager.ConnectionFail += Manager_ConnectionFail;
            manager.IsEnabled = true;
        }

        private void PART_Login_Click(object sender, RoutedEventArgs e)
        {
            Account account = DB.Instance.LoginAccount(PART_Name.Text, PART_Password.Password);
            // A failed log-in shows a warning and leaves the content locked.
            if (account == null)
            {
                LanguageProvider.Instance["Login_Fail"].Warning();
                return;
            }
            // The password box is cleared only after a successful log-in.
            PART_Password.Clear();
            SetAccount(account);

            // A meter that connected before log-in is read now.
            if (_viewModel.Device != null)
                DownloadDatas(_viewModel.Device);
        }

        private void PART_Register_Click(object sender, RoutedEventArgs e)
        {
            new RegisterWindow { Owner = this }.ShowDialog();
        }

        private void PART_Settings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settings = new SettingsWindow(_viewModel.Account) { Owner = this };
            // Only an accepted dialog replaces the account and applies its unit and limits again.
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
            // Hidden readings (IsShow false) are left out of both report pages.
            var datas = account.Datas.Where(d => d.IsShow && d.DateTime.IsBetween(startDate, endDate)).ToList();

            PART_Reports.Children.Clear();
            PART_Reports.Children.Add(new ReportPage(account, datas, startDate, endDate));
            PART_Reports.Children.Add(new AverageReportPage(datas, startDate, endDate, account.IsMg) { Height = 500 });
            PART_ReportTab.IsSelected = true;
        }

        private void Manager_Connecting(DeviceManager manager, string driver)
        {
            _viewModel.Message = string.Format(LanguageProvider.Instance["Device_Connecting"], driver);
        }

        private void Manager_Connected(DeviceManager manager, DeviceBase device)
        {
            _viewModel.Device = device;
            _viewModel.IsConnected = true;
            _viewModel.Message = string.Format(LanguageProvider.Instance["Device_Connected"], device.DeviceType);

            // Without an account the download waits until log-in.
            if (_viewModel.Account != null)
                DownloadDatas(device);
        }

        private void Manager_Disconnecting(DeviceManager manager, string driver)
        {
            _viewModel.Message = string.Format(LanguageProvider.Instance["Device_Disconnecting"], driver);
        }

        private void Manager_Disconnected(DeviceManager manager, DeviceBase device)
        {
            // With Device back to null, a later log-in starts no download.
            _viewModel.Device = null;
            _viewModel.IsConnected = false;
            _viewModel.Message = LanguageProvider.Instance["Device_Disconnected"];
        }

        private void Manager_ConnectionFail(DeviceManager manager, string deviceType, string serial)
        {
            _viewModel.Message = LanguageProvider.Instance["Device_ConnectionFail"];
        }

        /// <summary>
        /// Reads the meter's records off this thread, then stores those the account does not hold
        /// yet (same time and value) and sets the meter's clock when the account says so.
        /// </summary>
        private async void DownloadDatas(DeviceBase device)
        {
            Account account = _viewModel.Account;
            // Reading runs on a pool thread so the window keeps responding; the progress callback
            // is called on that thread, so it posts the message through Dispatcher.BeginInvoke.
            List<Data> datas = await Task.Run(() =>
            {
                List<Data> result = device.GetDatas((done, total) => Dispatcher.BeginInvoke(new Action(() =>
                    _viewModel.Message = string.Format(LanguageProvider.Instance["Device_Downloading"], done, total))));
                // The clock is set only after all records are read.
                if (account.SyncDeviceTime)
                    device.SetTime(DateTime.Now);
                return result;
            });

            // After the await the method is back on the window's thread, where account.Datas is
            // read and the message is set.
            int count = 0;
            foreach (Data data in datas)
            {
                // A record counts as held when a stored reading has the same time and value: a
                // record at 08:00 with 105 is skipped if 08:00 with 105 is stored, but stored if
                // only 08:00 with 110 is.
                if (account.Datas.Any(d => d.DateTime == data.DateTime && d.Value == data.Value)) continue;
                DB.Instance.InsertValue(account.Id, data.DateTime, data.Flags, data.Value, data.Step, true);
                count++;
            }
            // Reloading replaces Datas, which raises PropertyChanged, so bound views show the new
            // readings.
            account.RefreshData();
            _viewModel.Message = string.Format(LanguageProvider.Instance["Device_Downloaded"], count);
        }
    }
}
