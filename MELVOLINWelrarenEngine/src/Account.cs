using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MELVOLIN.Welraren.Engine
{
    /// <summary>
    /// One person's account. Min and Max are in the account's unit (IsMg); Datas come newest
    /// first.
    /// </summary>
    public class Account : INotifyPropertyChanged
    {
        private List<Data> _datas = new List<Data>();

        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public bool UseTimePreset { get; set; }
        public TimeSpan Breafast { get; set; }
        public TimeSpan Lunch { get; set; }
        public TimeSpan Dinner { get; set; }
        public TimeSpan Sleep { get; set; }
        public bool IsMg { get; set; }
        public bool SyncDeviceTime { get; set; }
        public string Device { get; set; }

        /// <summary>
        /// A new list raises PropertyChanged, so bound views show it; changes inside the list do
        /// not.
        /// </summary>
        public List<Data> Datas
        {
            get { return _datas; }
            set
            {
                _datas = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Datas"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A copy to edit; it shares the readings and none of the original's listeners.
        /// </summary>
        public Account Clone()
        {
            Account account = (Account)MemberwiseClone();
            account.PropertyChanged = null;
            return account;
        }

        /// <summary>
        /// Reads the account's readings again from the database.
        /// </summary>
        public void RefreshData()
        {
            Datas = DB.Instance.GetDatas(Id);
        }
    }
}
