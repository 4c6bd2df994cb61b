/*
 * Parses one fixed-width 27-character meter record into a Data reading, with the date and time, a
 * meal-period code and a three-digit value at fixed offsets.
 */
using System;
using System.IO.Ports;

namespace MELVOLIN.Welraren.Engine.Devices
{
    [DeviceExport("310", "310", "MELVOLIN.Welraren.Engine.Devices.Images.Gmate Origin.png")]
    public class GmateOrigin : ATProtocolDevice
    {
        protected override Data ConvertResponseToData(string result)
        {
            // Any other length returns null before the fixed Substring offsets below could run
            // past the end.
            if (result.Length != 27) return null;

            String recordNumber = result.Substring(0, 4);
            String action = result.Substring(4, 3);

            String year = result.Substring(7, 2);
            String month = result.Substring(9, 2);
            String day = result.Substring(11, 2);

            String hour = result.Substring(13, 2);
            String minute = result.Substring(15, 2);
            String second = result.Substring(17, 2);

            String count = result.Substring(19, 2);
            String tag = result.Substring(21, 1);
            String period = result.Substring(22, 2);

            String value = result.Substring(24, 3);

            #region Record
            Data data = new Data();
            // The two-digit year is taken as 20xx. A malformed date drops the record as null.
            DateTime dateTime;
            if (!DateTime.TryParse(String.Format("20{0}-{1}-{2} {3}:{4}:{5}", year, month, day, hour, minute, second), out dateTime)) return null;
            data.DateTime = dateTime;
            // Only codes 00, 01 and 02 set Flags; any other code leaves whatever new Data()
            // assigned.
            if (period == "00")
            {
                data.Flags = DataFlags.None;
            }
            else if (period == "01")
            {
                data.Flags = DataFlags.BeforeMeal;
            }
            else if (period == "02")
            {
                data.Flags = DataFlags.AfterMeal;
            }
            // The last three characters, for example "123", give 123.0; non-numeric text makes
            // Double.Parse throw instead of returning null.
            data.Value = Double.Parse(value);
            #endregion

            return data;
        }
    }
}
