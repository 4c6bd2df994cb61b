/*
 * These tests check account and reading storage through DB.Instance against the userinfo.db file
 * in the test folder. Rows persist between runs, so every test makes accounts under fresh unique
 * names and never depends on the file being empty. The assembly-wide CollectionBehavior attribute
 * turns off parallel test runs, so these tests and the device tests never use the shared
 * singletons or the database file at the same time.
 */
using System;
using System.Linq;
using MELVOLIN.Welraren.Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELVOLINWelraren.Tests
{
    /// <summary>
    /// Accounts and readings through DB.Instance, on the real userinfo.db in the test folder.
    /// </summary>
    public class StorageTests
    {
        private static string NewName()
        {
            // A fresh 32-digit Guid keeps names unique across runs, and the single quote puts a
            // quote character in every stored name.
            return "user'" + Guid.NewGuid().ToString("N");
        }

        private static int Create(string name, string password)
        {
            // All accounts get the same settings, which the login test reads back, and the
            // returned id is expected to be zero or more.
            return DB.Instance.CreateAccount(name, password, 4.5, 8.2, true, TimeSpan.FromHours(7), TimeSpan.FromHours(12),
                TimeSpan.FromHours(18.5), TimeSpan.FromHours(23), false);
        }

        [Fact]
        public void CreateAccount_StoresIt_AndTheNameIsThenTaken()
        {
            string name = NewName();
            Assert.False(DB.Instance.ExistsUserName(name));

            Assert.True(Create(name, "secret") >= 0);

            Assert.True(DB.Instance.ExistsUserName(name));
        }

        [Fact]
        public void LoginAccount_GivesSettingsAndReadingsNewestFirst_WrongPasswordGivesNull()
        {
            string name = NewName();
            int id = Create(name, "secret");
            // The readings are inserted out of date order, so the day order 3, 2, 1 checked below
            // comes from sorting, not from insert order.
            DB.Instance.InsertValue(id, new DateTime(2024, 3, 1, 8, 0, 0), DataFlags.BeforeMeal | DataFlags.Breakfast, 101, 0, true);
            DB.Instance.InsertValue(id, new DateTime(2024, 3, 3, 8, 0, 0), DataFlags.AfterMeal, 180.5, 1200, true);
            DB.Instance.InsertValue(id, new DateTime(2024, 3, 2, 8, 0, 0), DataFlags.None, 95, 0, true);

            Assert.Null(DB.Instance.LoginAccount(name, "wrong"));
            Account account = DB.Instance.LoginAccount(name, "secret");

            Assert.Equal(id, account.Id);
            Assert.Equal(name, account.Name);
            // Login does not return the stored password; it comes back empty.
            Assert.Equal("", account.Password);
            Assert.Equal(4.5, account.Min);
            Assert.Equal(8.2, account.Max);
            Assert.True(account.UseTimePreset);
            Assert.Equal(TimeSpan.FromHours(18.5), account.Dinner);
            Assert.False(account.IsMg);
            Assert.True(account.SyncDeviceTime);
            Assert.Equal(new[] { 3, 2, 1 }, account.Datas.Select(d => d.DateTime.Day));
            Data newest = account.Datas[0];
            Assert.Equal(180.5, newest.Value);
            Assert.Equal(1200, newest.Step);
            Assert.True(newest.IsAfterMeal);
            // GetUnitValue(false) divides by 18, so 180.5 becomes about 10.03.
            Assert.Equal(180.5 / 18, newest.GetUnitValue(false));
            // Freshly loaded readings start unmodified.
            Assert.False(newest.IsUIModified);

            // Two passwords of other letters than ASCII's are told apart.
            string other = NewName();
            Create(other, "비밀번호");
            Assert.Null(DB.Instance.LoginAccount(other, "암호문자"));
            Assert.NotNull(DB.Instance.LoginAccount(other, "비밀번호"));
        }

        [Fact]
        public void UpdateAccount_StoresTheChanges_AndKeepsThePasswordWhenNoneIsGiven()
        {
            string name = NewName();
            Create(name, "secret");
            // The changes are made on a clone of the logged-in account, which is then saved.
            Account account = DB.Instance.LoginAccount(name, "secret").Clone();
            account.Min = 80;
            account.Max = 140;
            account.IsMg = true;
            account.Lunch = new TimeSpan(13, 30, 0);
            account.SyncDeviceTime = false;

            // The clone still carries the empty password from login, and logging in with "secret"
            // afterwards shows that an empty password leaves the stored one unchanged.
            Assert.True(DB.Instance.UpdateAccount(account));

            Account stored = DB.Instance.LoginAccount(name, "secret");
            Assert.Equal(80, stored.Min);
            Assert.Equal(140, stored.Max);
            Assert.True(stored.IsMg);
            Assert.Equal(new TimeSpan(13, 30, 0), stored.Lunch);
            Assert.False(stored.SyncDeviceTime);

            // A non-empty password replaces the stored one.
            stored.Password = "changed";
            Assert.True(DB.Instance.UpdateAccount(stored));
            Assert.Null(DB.Instance.LoginAccount(name, "secret"));
            Assert.NotNull(DB.Instance.LoginAccount(name, "changed"));
        }

        [Fact]
        public void Readings_AreStored_HiddenAndReflagged_AndRefreshDataShowsIt()
        {
            string name = NewName();
            int id = Create(name, "secret");
            Account account = DB.Instance.LoginAccount(name, "secret");
            int dataId = DB.Instance.InsertValue(id, new DateTime(2024, 5, 6, 7, 8, 9), DataFlags.None, 120, 0, true);
            Assert.True(dataId >= 0);

            string changed = null;
            // Keeps only the last property name raised, so RefreshData must announce Datas.
            account.PropertyChanged += (s, e) => changed = e.PropertyName;
            account.RefreshData();
            Assert.Equal("Datas", changed);
            Data data = account.Datas.Single();
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), data.DateTime);

            // The program hides a reading by its IsShow, which marks it for Save.
            data.IsShow = false;
            Assert.True(data.IsUIModified);
            // Setting IsShow does not write it by itself; the database update is a separate call.
            Assert.True(DB.Instance.UpdateDataIsShow(data.Id, data.IsShow));
            // UpdateEvent replaces the reading's flags as a whole.
            Assert.True(DB.Instance.UpdateEvent(data.Id, DataFlags.AfterMeal | DataFlags.Dinner));

            Data stored = DB.Instance.LoginAccount(name, "secret").Datas.Single();
            Assert.False(stored.IsShow);
            // A reload builds new Data objects, so the modified mark is cleared.
            Assert.False(stored.IsUIModified);
            Assert.Equal(DataFlags.AfterMeal | DataFlags.Dinner, stored.Flags);
        }
    }
}
