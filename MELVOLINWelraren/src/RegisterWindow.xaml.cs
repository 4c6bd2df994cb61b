/*
 * Collects a new account's details from the registration form, checks them in a fixed order, and
 * creates the account through the DB singleton. The unit checkbox rescales the minimum and maximum
 * fields, so the range the user entered follows the unit they chose. Registration validates
 * against whatever text those two fields hold at click time. A separate helper fills an account id
 * with 300 days of random measurements.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using MELVOLIN.Welraren.Engine;

using MELVOLIN.Welraren.Properties;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// RegisterWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// Shared by both CreateDummy overloads for the per-day counts, values, steps and hours.
        /// </summary>
        Random rand = new Random();
        
        public RegisterWindow()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(RegisterWindow_Loaded);

            // Both toggle directions go through OnUpdateMinMax, which converts the current field
            // values into the newly selected unit.
            PART_IsMgDl.Checked += new RoutedEventHandler(PART_IsMgDl_Checked);
            PART_IsMgDl.Unchecked += new RoutedEventHandler(PART_IsMgDl_Unchecked);

            PART_Register.Click += new RoutedEventHandler(PART_Register_Click);

            PART_UseTimePreset.IsChecked = true;
        }

        private void PART_Register_Click(object sender, RoutedEventArgs e)
        {
            // Each check stops at the first failure and focuses the offending field. The
            // existing-name check is the exception: it only warns.
            if (string.IsNullOrEmpty(PART_Name.Text))
            {
                LanguageProvider.Instance["Account_Validation_UserName"].Warning();
                PART_Name.Focus();
                return;
            }

            if (string.IsNullOrEmpty(PART_Password.Password))
            {
                LanguageProvider.Instance["Account_Validation_Password"].Warning();
                PART_Password.Focus();
                return;
            }

            // A mismatch moves focus to the first password box, not to the confirmation box.
            if (!PART_Password.Password.Equals(PART_PasswordConfirm.Password))
            {
                LanguageProvider.Instance["Account_Validation_PasswordConfirm"].Warning();
                PART_Password.Focus();
                return;
            }

            if (MELVOLIN.Welraren.Engine.DB.Instance.ExistsUserName(PART_Name.Text))
            {
                LanguageProvider.Instance["Account_Validation_AccountExists"].Warning();
                return;
            }

            // A field that fails to parse leaves its value at 0, and that 0 then meets the bounds
            // check below. For example, an empty minimum with mg/dL selected is rejected whenever
            // MinValueMg is above 0.
            double min, max;
            double.TryParse(PART_ManagementMinimum.Text, out min);
            double.TryParse(PART_ManagementMaximum.Text, out max);

            var isMgDl = PART_IsMgDl.IsChecked == true;

            // The range must sit inside the configured bounds for the chosen unit: min no lower
            // than the setting's minimum and max no higher than its maximum. Both bounds are
            // formatted into the warning text.
            if (isMgDl && (Properties.Settings.Default.MinValueMg > min || Properties.Settings.Default.MaxValueMg < max))
            {
                MessageBox.Show(string.Format(LanguageProvider.Instance["Account_Validation_MinMax"], Properties.Settings.Default.MinValueMg, Properties.Settings.Default.MaxValueMg), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }
            else if (!isMgDl && (Properties.Settings.Default.MinValueMmol > min || Properties.Settings.Default.MaxValueMmol < max))
            {
                MessageBox.Show(string.Format(LanguageProvider.Instance["Account_Validation_MinMax"], Properties.Settings.Default.MinValueMmol, Properties.Settings.Default.MaxValueMmol), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            // This only runs once both values are inside bounds, so an inverted range that is
            // still in bounds is caught here.
            if (min > max)
            {
                MessageBox.Show(LanguageProvider.Instance["Account_Validation_MinLargeThanMax"], "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }            

            // A negative result counts as failure. Zero or above shows success and closes the
            // window.
            var result = MELVOLIN.Welraren.Engine.DB.Instance.CreateAccount(PART_Name.Text, PART_Password.Password, min, max, PART_UseTimePreset.IsChecked == true, PART_Breafast.SelectedTime, PART_Lunch.SelectedTime, PART_Dinner.SelectedTime, PART_Sleep.SelectedTime, isMgDl);

            if (result < 0)
            {
                LanguageProvider.Instance["Account_Validation_Fail"].Warning();
            }
            else
            {
                LanguageProvider.Instance["Account_Validation_Success"].Information();

                Close();
            }
        }

        private void RegisterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            PART_Name.Focus();
        }

        /// <summary>
        /// Starts 300 days before now and adds 5 or 6 entries per day, since the upper bound of
        /// Next is exclusive. All entries are collected first and then inserted one at a time in
        /// date order.
        /// </summary>
        private void CreateDummy(int accountId)
        {
            List<Data> datas = new List<Data>();

            int count = 300;

            var date = DateTime.Now.AddDays(-count);
            for (int k = 0; k < count; k++)
            {
                var dummyCount = rand.Next(5, 7);
                for(int i=0; i < dummyCount; i++)
                {
                    datas.Add(CreateDummy(date));
                }

                date = date.AddDays(1);
            }

            foreach (var data in datas)
            {
                MELVOLIN.Welraren.Engine.DB.Instance.InsertValue(accountId, data.DateTime, data.Flags, data.Value, data.Step, data.IsShow);
            }
        }

        /// <summary>
        /// Produces a value of 100 to 149 and a step of 500 to 699, on a whole hour of the given
        /// day.
        /// </summary>
        private Data CreateDummy(DateTime date)
        {
            var data = new Data
            {
                Value = rand.Next(100, 150),
                DateTime = new DateTime(date.Year, date.Month, date.Day, rand.Next(0, 23), 0, 0),
                Step = rand.Next(500, 700)
            };

            DataFlags flags = 0;

            // The hour picks the meal slot: 0 to 5 is dawn, 6 to 11 breakfast, 12 to 17 lunch, and
            // 18 onward dinner.
            if (data.DateTime.Hour < 6)
                flags |= DataFlags.Dawn;
            else if (data.DateTime.Hour < 12)
                flags |= DataFlags.Breakfast;
            else if (data.DateTime.Hour < 18)
                flags |= DataFlags.Lunch;
            else
                flags |= DataFlags.Dinner;

            // Even hours count as before the meal and odd hours as after it. For example, hour 13
            // gives Lunch | AfterMeal | Measurment.
            flags |= data.DateTime.Hour % 2 == 0 ? DataFlags.BeforeMeal : DataFlags.AfterMeal;
            flags |= DataFlags.Measurment;
          
            data.Flags = flags;

            return data;
        }

        private void PART_IsMgDl_Checked(object sender, RoutedEventArgs e)
        {
            OnUpdateMinMax();
        }
        private void PART_IsMgDl_Unchecked(object sender, RoutedEventArgs e)
        {
            OnUpdateMinMax();
        }

        /// <summary>
        /// Reads the checkbox's new state. Switching to mg/dL multiplies by 18 and rounds to a
        /// whole number (5.5 becomes 99). Switching back divides by 18 and rounds to one decimal
        /// (99 becomes 5.5). A round trip can drift: 5.55 becomes 100, then 5.6. Unparseable text
        /// converts as 0.
        /// </summary>
        private void OnUpdateMinMax()
        {
            double min, max;
            double.TryParse(PART_ManagementMinimum.Text, out min);
            double.TryParse(PART_ManagementMaximum.Text, out max);

            if (PART_IsMgDl.IsChecked == true)
            {
                PART_ManagementMinimum.Text = Math.Round(min * 18d, 0).ToString();
                PART_ManagementMaximum.Text = Math.Round(max * 18d, 0).ToString();
            }
            else
            {
                PART_ManagementMinimum.Text = Math.Round(min / 18d, 1).ToString();
                PART_ManagementMaximum.Text = Math.Round(max / 18d, 1).ToString();
            }
        }
    }
}
