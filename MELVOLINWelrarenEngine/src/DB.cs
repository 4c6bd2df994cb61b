/*
 * Persists user accounts and their dated readings in a local SQLite file through one shared
 * instance. The first use of the class runs the private constructor, which creates the accounts
 * and datas tables if they are absent, so every public method can assume both exist. Writes build
 * a dictionary from column name to value and pass it to the SQLLite helper. Reads build SQL text,
 * get a DataTable back and cast each column into Account or Data objects. Passwords are stored
 * only as MD5 hex strings, and login compares the stored string with the hash of the supplied one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;

namespace MELVOLIN.Welraren.Engine
{
    public class DB
    {
        /// <summary>
        /// Created eagerly when the class is first used, so the tables exist before any caller
        /// reaches Instance.
        /// </summary>
        private static DB _instance = new DB();
        private readonly SQLLite _sqlLite;

        public static DB Instance
        {
            get
            {
                return _instance;
            }
        }

        public static string Connection
        {
            get
            {
                return "userinfo.db";
            }
        }

        private DB()
        {
            _sqlLite = new SQLLite(Connection);
            InitializeDatabase();
        }

        private void InitializeDatabase()
        {
            // Both statements use if not exists, so running this on every start leaves existing
            // tables and rows untouched. The breafast column is spelled this way, and the keys in
            // CreateAccount, UpdateAccount and LoginAccount must match it exactly.
            _sqlLite.ExecuteNonQuery(
               @"CREATE TABLE if not exists accounts(id INTEGER PRIMARY KEY, name TEXT, password TEXT, device TEXT, "+
                   "is_mg INTEGER, use_time_preset INTEGER, sleep NUMERIC, dinner NUMERIC, lunch NUMERIC, breafast NUMERIC, "+
                   "max NUMERIC, min NUMERIC, sync_time INTEGER);");
            _sqlLite.ExecuteNonQuery("CREATE TABLE if not exists datas (id INTEGER PRIMARY KEY AUTOINCREMENT, account INTEGER, flag INTEGER, value NUMERIC, step INTEGER, date DATE,show INTEGER);");
        }

        public int InsertValue(int accountId, DateTime date, DataFlags flags, double value, int step, bool isShow)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            columns["account"] = accountId;
            columns["flag"] = (int)flags;
            columns["value"] = value;
            columns["step"] = step;            
            // Seconds are the finest unit kept, so any fraction of a second in the DateTime is
            // dropped.
            columns["date"] = date.ToString("yyyy-MM-dd HH:mm:ss");
            // true is stored as 1 and false as 0, and GetDatas turns the value back with
            // Convert.ToBoolean.
            columns["show"] = Convert.ToInt32(isShow);
            return _sqlLite.Insert("datas", columns);
        }

        public bool UpdateDataIsShow(int dataId, bool isShow)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            columns["show"] = Convert.ToInt32(isShow);
            // Only the show column changes, and the row is chosen by its integer id.
            return _sqlLite.Update("datas", columns, "id = " + dataId);
        }

        public bool UpdateEvent(int dataId, DataFlags flags)
        {
            Dictionary<string, object> columns = new Dictionary<string, object>();
            columns["flag"] = (int)flags;
            return _sqlLite.Update("datas", columns, "id = " + dataId);
        }

        public int CreateAccount(string name, string password, double min, double max, bool useTimePreset, TimeSpan breafast, TimeSpan lunch, TimeSpan dinner, TimeSpan sleep, bool isMg)
        {
            Dictionary<string, object> column = new Dictionary<string, object>();
            column["name"] = name;
            column["password"] = CalculateMD5Hash(password);
            column["min"] = min;
            column["max"] = max;
            column["use_time_preset"] = Convert.ToInt32(useTimePreset);
            // Times of day are stored as tick counts, at 10,000,000 ticks per second. For example,
            // 07:30 becomes 270,000,000,000 ticks, and LoginAccount rebuilds it with
            // TimeSpan.FromTicks.
            column["breafast"] = breafast.Ticks;
            column["lunch"] = lunch.Ticks;
            column["dinner"] = dinner.Ticks;
            column["sleep"] = sleep.Ticks;
            column["is_mg"] = Convert.ToInt32(isMg);
            // New accounts start with device time sync turned on and no device set.
            column["sync_time"] = Convert.ToInt32(true);
            column["device"] = "";
            return _sqlLite.Insert("accounts", column);
        }

        public bool UpdateAccount(Account account)
        {
            Dictionary<string, object> column = new Dictionary<string, object>();
            column["name"] = account.Name;
            // An empty password leaves the stored hash unchanged. Because LoginAccount blanks
            // Password, saving a loaded account without setting a new password keeps the old login
            // working.
            if (!string.IsNullOrEmpty(account.Password))
            {
                column["password"] = CalculateMD5Hash(account.Password);
            }
            column["min"] = account.Min;
            column["max"] = account.Max;
            column["use_time_preset"] = Convert.ToInt32(account.UseTimePreset);
            column["breafast"] = account.Breafast.Ticks;
            column["lunch"] = account.Lunch.Ticks;
            column["dinner"] = account.Dinner.Ticks;
            column["sleep"] = account.Sleep.Ticks;
            column["is_mg"] = Convert.ToInt32(account.IsMg);
            column["sync_time"] = Convert.ToInt32(account.SyncDeviceTime);
            column["device"] = account.Device;
            return _sqlLite.Update("accounts", column, "id = " +  account.Id);
        }

        public bool ExistsUserName(string name)
        {
            long count = (long)_sqlLite.ExecuteScalar(string.Format("select count(*) from accounts where name = '{0}'", EscapeSql(name)));            
            // Returns true only when exactly one row matches. No match gives false, and so would
            // two or more rows with the same name.
            return count == 1;            
        }

        public Account LoginAccount(string name, string password)
        {
            // The query matches the stored hex string against the hash of the supplied password.
            // Both must come from CalculateMD5Hash, with its uppercase output, to compare equal.
            DataTable data = _sqlLite.GetDataTable(string.Format("select * from accounts where name = '{0}' and password = '{1}'", EscapeSql(name), CalculateMD5Hash(password)));
            if (data == null)
                return null;
            if (data.Rows.Count == 0)
                return null;
            try
            {
                DataRow row = data.Rows[0];
                Account account = new Account();
                // Integer columns come back as long and NUMERIC columns as decimal, which is why
                // the casts are doubled. A column of any other type throws, and the catch below
                // turns that into a null result.
                account.Id = (int)(long)row["id"];
                account.Name = (string)row["name"];
                account.Password = "";
                account.Min = (double)(decimal)row["min"];
                account.Max = (double)(decimal)row["max"];
                account.UseTimePreset = Convert.ToBoolean(row["use_time_preset"]);
                account.Breafast = TimeSpan.FromTicks((long)(decimal)row["breafast"]);
                account.Lunch = TimeSpan.FromTicks((long)(decimal)row["lunch"]);
                account.Dinner = TimeSpan.FromTicks((long)(decimal)row["dinner"]);
                account.Sleep = TimeSpan.FromTicks((long)(decimal)row["sleep"]);
                account.IsMg = Convert.ToBoolean(row["is_mg"]);
                account.SyncDeviceTime = Convert.ToBoolean(row["sync_time"]);
                account.Device = (string)row["device"];
                // Readings are loaded together with the account, newest first.
                account.Datas = GetDatas(account.Id);
                return account;
            }
            catch(Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// The account's readings, newest first.
        /// </summary>
        public List<Data> GetDatas(int accountId)
        {
            List<Data> datas = new List<Data>();
            // Because InsertValue writes dates as fixed-width text, ordering by date desc puts the
            // readings in reverse time order.
            DataTable datasTable = _sqlLite.GetDataTable(string.Format("select * from datas where account = {0} order by date desc", accountId));
            foreach(DataRow item in datasTable.Rows)
            {
                Data result = new Data();
                result.Id = (int)(long)item["id"];
                // The cast assumes the provider returns the DATE-declared column as a DateTime.
                result.DateTime = (DateTime)item["date"];
                result.Flags = (DataFlags)(int)(long)item["flag"];                    
                result.Value = (double)(decimal)item["value"];
                result.Step =(int) (long)item["step"];
                // This writes the field rather than a property and clears IsUIModified, so a
                // freshly loaded reading starts out unmodified.
                result._isShow = Convert.ToBoolean(item["show"]);
                result.IsUIModified = false;                    
                datas.Add(result);
            }
            return datas;
        }

        private static string EscapeSql(string value)
        {
            // Each single quote is doubled, so a'b becomes a''b and stays inside the quoted
            // literal. A null value is treated as an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        public string CalculateMD5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two uppercase hex digits, so 10 becomes 0A and the 16-byte
                // digest yields a 32-character string.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
