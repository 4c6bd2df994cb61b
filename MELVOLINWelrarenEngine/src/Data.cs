using System;
using System.Collections.Generic;

namespace MELVOLIN.Welraren.Engine
{
    /// <summary>
    /// One stored reading. Value is in mg/dL, as the meter gives it.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// DB sets the field directly, so loading a reading does not mark it as changed.
        /// </summary>
        internal bool _isShow = true;

        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public DataFlags Flags { get; set; }
        public double Value { get; set; }
        public int Step { get; set; }

        /// <summary>
        /// Setting it from the program marks the reading as changed, so Save writes only those.
        /// </summary>
        public bool IsShow
        {
            get { return _isShow; }
            set
            {
                if (_isShow == value) return;
                _isShow = value;
                IsUIModified = true;
            }
        }

        public bool IsUIModified { get; set; }

        /// <summary>
        /// The readings merged into one chart point.
        /// </summary>
        public List<Data> SubItems { get; set; }

        public bool IsBeforeMeal { get { return Flags.HasFlag(DataFlags.BeforeMeal); } }
        public bool IsAfterMeal { get { return Flags.HasFlag(DataFlags.AfterMeal); } }
        public bool HasStep { get { return Flags.HasFlag(DataFlags.HasStep); } }

        public Data()
        {
        }

        public Data(DateTime dateTime, double value, int step)
        {
            DateTime = dateTime;
            Value = value;
            Step = step;
        }

        /// <summary>
        /// mg/dL as stored, or mmol/L by the factor 18.
        /// </summary>
        public double GetUnitValue(bool isMg)
        {
            return isMg ? Value : Value / 18d;
        }
    }
}
