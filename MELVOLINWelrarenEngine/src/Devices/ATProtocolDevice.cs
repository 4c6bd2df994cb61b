/*
 * Carries out each meter operation as one AT command: Request sends it through the base class and
 * returns the reply's value as the protocol helper extracts it. GetDatas asks for the record count
 * and then fetches the records one by one by number. Subclasses can read other record layouts by
 * overriding ConvertResponseToData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MELVOLIN.Welraren.Engine.Devices
{
    /// <summary>
    /// A meter that speaks the AT protocol (see ATProtocolHelper).
    /// </summary>
    public abstract class ATProtocolDevice : DeviceBase<ATProtocolHelper>
    {
        private string Request(string command)
        {
            return ProtocolHelper.ExtractData(InvokeCommand(BuildCommand(command)));
        }

        public override string GetDeviceStatus()
        {
            return Request("STAT");
        }

        public override int GetCountOfDatas()
        {
            int count;
            // A reply that is not a number, such as the empty value for "ERROR", leaves count at
            // 0, so GetDatas fetches nothing.
            int.TryParse(Request("CNT"), out count);
            return count;
        }

        /// <summary>
        /// Reads every stored record, oldest first; records that do not convert are left out.
        /// </summary>
        public override List<Data> GetDatas(Action<int, int> progress)
        {
            List<Data> datas = new List<Data>();
            int count = GetCountOfDatas();
            // Records are numbered from 1; progress is reported after every fetch, including
            // records that did not convert, so done ends equal to total.
            for (int i = 1; i <= count; i++)
            {
                Data data = ConvertResponseToData(Request("REC=" + i));
                if (data != null)
                    datas.Add(data);
                if (progress != null)
                    progress(i, count);
            }
            return datas;
        }

        public override bool SetTime(DateTime dateTime)
        {
            // The clock command takes a two-digit year; the result is true only for an "OK" reply.
            return Request("TIME=" + dateTime.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture)) == "OK";
        }

        public override void InsertSampleData(int value)
        {
            Request("SAMPLE=" + value);
        }

        public override void DeleteMemory()
        {
            Request("CLR");
        }

        /// <summary>
        /// The default record: yyyyMMddHHmmss,value,flags,step, e.g. "20240315083000,105,16,0"
        /// (value in mg/dL, flags as DataFlags). Null when it does not read so.
        /// </summary>
        protected virtual Data ConvertResponseToData(string result)
        {
            // An empty reply splits into one field and returns null.
            string[] fields = result.Split(',');
            DateTime dateTime;
            double value;
            int flags, step;
            if (fields.Length != 4
                || !DateTime.TryParseExact(fields[0], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime)
                || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || !int.TryParse(fields[2], out flags)
                || !int.TryParse(fields[3], out step))
                return null;

            Data data = new Data(dateTime, value, step);
            // The number is cast as it stands, so bits that DataFlags does not name are kept.
            data.Flags = (DataFlags)flags;
            return data;
        }
    }
}
