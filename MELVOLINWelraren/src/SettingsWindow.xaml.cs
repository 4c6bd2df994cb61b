/*
 * Edits a copy of an account and saves it only when the user confirms. The constructor clones the
 * account, binds the copy to the form and loads the meal and sleep times from the original into
 * the time pickers. Save checks the minimum and maximum values against the configured limits for
 * the selected unit. If they pass, it copies the password and times into the copy, stores it
 * through the database, and sets DialogResult to true only on success. Toggling the unit box
 * rewrites both values in the other unit, using a factor of 18.
 */
using System;
using System.Windows;


namespace MELVOLIN.Welraren
{
    /// <summary>
    /// SettingsWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingsWindow : Window
    {
        #region Properties
        public Engine.Account OriginalAccount { get; set; }

        public Engine.Account Result { get; set; }
        #endregion

        #region Constructors
        public SettingsWindow(Engine.Account account)
        {
            this.OriginalAccount = account;
            // Work on a clone so the original account stays untouched unless saving succeeds; the
            // copy's password starts empty and is filled from the password box only at save.
            this.Result = account.Clone();
            this.Result.Password = string.Empty;
            // Set before InitializeComponent so the XAML bindings resolve against the copy from
            // the start.
            this.DataContext = this.Result;

            InitializeComponent();

            // Handlers are attached after InitializeComponent because the named controls exist
            // only from then on.
            PART_Save.Click += PART_Save_Click;
            PART_IsMgDl.Checked += PART_IsMgDl_Checked;
            PART_IsMgDl.Unchecked += PART_IsMgDl_Unchecked;

            PART_Breafast.SelectedHour = OriginalAccount.Breafast.Hours;
            PART_Breafast.SelectedMinute = OriginalAccount.Breafast.Minutes;
            PART_Lunch.SelectedHour = OriginalAccount.Lunch.Hours;
            PART_Lunch.SelectedMinute = OriginalAccount.Lunch.Minutes;
            PART_Dinner.SelectedHour = OriginalAccount.Dinner.Hours;
            PART_Dinner.SelectedMinute = OriginalAccount.Dinner.Minutes;
            PART_Sleep.SelectedHour = OriginalAccount.Sleep.Hours;
            PART_Sleep.SelectedMinute = OriginalAccount.Sleep.Minutes;
        }
        #endregion

        #region Event Handlers
        private void PART_Save_Click(object sender, RoutedEventArgs e)
        {
            double min, max;
            double.TryParse(PART_ManagementMinimum.Text, out min);
            double.TryParse(PART_ManagementMaximum.Text, out max);

            // The minimum must not fall below the lower limit of the current unit, and the maximum
            // must not exceed its upper limit; only then is the order of the two checked.
            if (Result.IsMg && (Properties.Settings.Default.MinValueMg > min || Properties.Settings.Default.MaxValueMg < max))
            {
                MessageBox.Show(string.Format(LanguageProvider.Instance["Account_Validation_MinMax"],
                    Properties.Settings.Default.MinValueMg, Properties.Settings.Default.MaxValueMg), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (!Result.IsMg && (Properties.Settings.Default.MinValueMmol > min || Properties.Settings.Default.MaxValueMmol < max))
            {
                MessageBox.Show(string.Format(LanguageProvider.Instance["Account_Validation_MinMax"],
                    Properties.Settings.Default.MinValueMmol, Properties.Settings.Default.MaxValueMmol), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (min > max)
            {
                MessageBox.Show(LanguageProvider.Instance["Account_Validation_MinLargeThanMax"],
                                "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                Result.Password = PART_Password.Password;
                Result.Breafast = PART_Breafast.SelectedTime;
                Result.Lunch = PART_Lunch.SelectedTime;
                Result.Dinner = PART_Dinner.SelectedTime;
                Result.Sleep = PART_Sleep.SelectedTime;

                // DialogResult is set only on success, so a failed update keeps the window open
                // for another try.
                if (Engine.DB.Instance.UpdateAccount(Result))
                {
                    LanguageProvider.Instance["Account_SuccessSetting"].Information("Welraren");
                    DialogResult = true;
                }
                else
                {
                    LanguageProvider.Instance["Account_FailSetting"].Information("Welraren");
                }
            }
        }

        private void PART_IsMgDl_Checked(object sender, RoutedEventArgs e)
        {
            OnUpdateMinMax();
        }

        private void PART_IsMgDl_Unchecked(object sender, RoutedEventArgs e)
        {
            OnUpdateMinMax();
        }

        private void OnUpdateMinMax()
        {
            double tempMin;
            double tempMax;
            // A text that fails to parse converts as 0 instead of throwing, as in Save.
            double.TryParse(PART_ManagementMinimum.Text, out tempMin);
            double.TryParse(PART_ManagementMaximum.Text, out tempMax);

            if (PART_IsMgDl.IsChecked == true)
            {
                // Converts into the first unit: 5.5 × 18 = 99, rounded to a whole number.
                Result.Min = Math.Round(tempMin * 18, 0);
                Result.Max = Math.Round(tempMax * 18, 0);
            }
            else
            {
                // Converts into the second unit with one decimal: 100 / 18 ≈ 5.56 becomes 5.6, and
                // converting back gives 100.8, rounded to 101.
                Result.Min = Math.Round(tempMin / 18, 1);
                Result.Max = Math.Round(tempMax / 18, 1);
            }

            // Writing the converted values back into the text boxes means Save validates them
            // against the new unit's limits.
            PART_ManagementMinimum.Text = Result.Min.ToString();
            PART_ManagementMaximum.Text = Result.Max.ToString();
        }
        #endregion
    }
}
