using System;
using System.Data;
using System.IO;
using System.Linq;
using Extensions;
using MyDashBoardNS;
using Xunit;

namespace Dashboard.Tests
{
    public class ModelTests : StandInTest
    {
        /// <summary>
        /// Fixed day from which every time is built, e.g. "10.30" on this day is expected back as
        /// Day plus 10 hours 30 minutes.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 9);

        /// <summary>
        /// An id of 0 adds a new entry, while an existing ID edits that entry, as the edit test
        /// shows by still finding one row for the day.
        /// </summary>
        private static void SaveTask(DateTime day, string from, string info, string status, int id = 0)
        {
            var model = new MyDashboardM();
            Assert.True(model.SaveTaskBoardDetails(new MyDashboard { TaskBoardEntryId = id, Today = day, FromTime = from, ToTime = "", TaskBoardInfo = info, Status = status }), model.ActionMsg);
        }

        /// <summary>
        /// Whichever filter fields are set pick the rows, and the view the model loaded into dvData
        /// is returned.
        /// </summary>
        private static DataView Tasks(MyDashboard filter)
        {
            var model = new MyDashboardM();
            Assert.True(model.GetTaskBoardEntryList(filter));
            return model.dvData;
        }

        /// <summary>
        /// Private content is encrypted before it is saved, so reads return ciphertext until
        /// Decrypt is called on it.
        /// </summary>
        private static void SaveLibrary(string keywords, string content, bool isPrivate)
        {
            var model = new SmartLibraryM();
            Assert.True(model.SaveLibraryDetails(new SmartLibrary { Keywords = keywords, Content = isPrivate ? content.Encrypt() : content, IsPrivate = isPrivate }), model.ActionMsg);
        }

        [Fact]
        public void Start_ChecksTheDatabase()
        {
            var model = new MyDashboardM();
            // The empty string is expected to pass, while a server on port 1 with a two-second
            // timeout must fail and leave a message.
            Assert.True(model.DBValidation(""));

            Assert.False(model.DBValidation("Data Source=127.0.0.1,1;Initial Catalog=MyDashboard;User ID=a;Password=b;Connect Timeout=2"));
            Assert.NotEqual("", model.ActionMsg);
        }

        [Fact]
        public void TaskBoard_SavesListsForTheDayAndEdits()
        {
            // From time "10.30" is read as hours.minutes, and the empty ToTime is stored as
            // DBNull.
            SaveTask(Day, "10.30", "Write report", "Pending");

            DataView today = Tasks(new MyDashboard { Today = Day });
            Assert.Equal(1, today.Count);
            // Compared as long, so SrNo must come back as Int64, not Int32.
            Assert.Equal(1L, today[0]["SrNo"]);
            Assert.Equal(Day.AddHours(10).AddMinutes(30), today[0]["TaskFromDate"]);
            Assert.Equal(DBNull.Value, today[0]["TaskToDate"]);
            // Filtering by Today matches only that day, so the next day has no rows.
            Assert.Equal(0, Tasks(new MyDashboard { Today = Day.AddDays(1) }).Count);

            int id = today[0]["ID"].ToInt();
            // Saving with the existing ID updates text, status and time in place, so the day still
            // holds one row.
            SaveTask(Day, "11.00", "Write final report", "completed", id);
            DataView edited = Tasks(new MyDashboard { TaskBoardEntryId = id });
            Assert.Equal("Write final report", edited[0]["TaskInfo"]);
            Assert.Equal("completed", edited[0]["Status"]);
            Assert.Equal(1, Tasks(new MyDashboard { Today = Day }).Count);

            var model = new MyDashboardM();
            // A from time that does not parse must fail with a message and write nothing.
            Assert.False(model.SaveTaskBoardDetails(new MyDashboard { Today = Day, FromTime = "soon", ToTime = "", TaskBoardInfo = "Later", Status = "Pending" }));
            Assert.NotEqual("", model.ActionMsg);
            Assert.Equal(1, Tasks(new MyDashboard { Today = Day }).Count);
        }

        [Fact]
        public void TaskHistory_FiltersByDatesTextAndStatus()
        {
            // The apostrophe in O'Brien checks that search text is quoted before it reaches SQL.
            SaveTask(Day.AddDays(-3), "09.00", "Call O'Brien", "Pending");
            SaveTask(Day, "09.00", "Review plan", "completed");
            SaveTask(Day.AddDays(3), "09.00", "Call O'Brien again", "completed");

            // Both ends of the range count: -3 to Day gives 2 rows, and StartTime alone gives Day
            // and Day+3. Adding Status "completed" to the O'Brien search leaves only the Day+3
            // entry.
            Assert.Equal(2, Tasks(new MyDashboard { StartTime = Day.AddDays(-3), EndTime = Day }).Count);
            Assert.Equal(2, Tasks(new MyDashboard { StartTime = Day }).Count);
            Assert.Equal(2, Tasks(new MyDashboard { SearchText = "O'Brien" }).Count);
            Assert.Equal(1, Tasks(new MyDashboard { StartTime = Day.AddDays(-3), EndTime = Day.AddDays(3), SearchText = "O'Brien", Status = "completed" }).Count);
        }

        [Fact]
        public void Reminders_SaveUpdateAndList()
        {
            var model = new MyDashboardM();
            // Status is stored as text code "2", and the update to "3" must keep StartDate and not
            // add a row.
            var reminder = new Reminder { Subject = "Pay rent", StartDate = Day.AddHours(9), EndDate = Day.AddDays(1).AddHours(9), Status = "2", Priority = "Normal", ReminderType = "", Active = true };
            Assert.True(model.SaveReminders(reminder), model.ActionMsg);
            Assert.True(model.GetRemindersList());
            Assert.Equal("2", model.dvData[0]["Status"]);
            Assert.Equal(Day.AddHours(9), model.dvData[0]["StartDate"]);

            // Setting RecordId to the read-back ID turns the next save into an update.
            reminder.RecordId = model.dvData[0]["ID"].ToInt();
            reminder.Status = "3";
            Assert.True(model.SaveReminders(reminder), model.ActionMsg);
            Assert.True(model.GetRemindersList());
            Assert.Equal(1, model.dvData.Count);
            Assert.Equal("3", model.dvData[0]["Status"]);
            Assert.Equal(Day.AddHours(9), model.dvData[0]["StartDate"]);
        }

        [Fact]
        public void MobileDevice_SavedAndReadBack()
        {
            var model = new MobileComDetailsM();
            // The apostrophe checks quoting. A second save adds a row (count 2), and
            // GetDeviceDetails returns the newer device.
            Assert.True(model.SaveDeviceDetails(new MobileComDetails { DeviceName = "Nokia's phone", DeviceAddress = "0012A5B6C7D8" }));

            MobileComDetails device = model.GetDeviceDetails();
            Assert.Equal("Nokia's phone", device.DeviceName);
            Assert.Equal("0012A5B6C7D8", device.DeviceAddress);

            Assert.True(model.SaveDeviceDetails(new MobileComDetails { DeviceName = "Work phone", DeviceAddress = "00AA11BB22CC" }));
            device = model.GetDeviceDetails();
            Assert.Equal(2, model.dvData.Count);
            Assert.Equal("Work phone", device.DeviceName);
            Assert.Equal("00AA11BB22CC", device.DeviceAddress);
        }

        [Fact]
        public void SmartLibrary_SavesSearchesAndKeepsPrivateContentEncrypted()
        {
            // Over 9000 characters, so the test checks that long content comes back whole.
            string recipe = "Flour, eggs and milk" + new string('.', 9000);
            SaveLibrary("recipe pancakes", recipe, false);
            SaveLibrary("bank pin", "4321", true);
            var model = new SmartLibraryM();

            Assert.True(model.GetLibraryList(new SmartLibrary { Keywords = "pancakes" }));
            Assert.Equal(1, model.dvData.Count);
            Assert.Equal(recipe, model.dvData[0]["Content"]);

            Assert.True(model.GetLibraryList(new SmartLibrary()));
            // RowFilter works on the view in memory. Private rows keep their ciphertext, and only
            // Decrypt gives back "4321".
            model.dvData.RowFilter = "IsPrivate=1";
            Assert.Equal(1, model.dvData.Count);
            Assert.NotEqual("4321", model.dvData[0]["Content"]);
            Assert.Equal("4321", model.dvData[0]["Content"].ToStringFromObject().Decrypt());
            // Public rows may have IsPrivate null or 0, so both count.
            model.dvData.RowFilter = "(IsPrivate is null or IsPrivate =0)";
            Assert.Equal("recipe pancakes", model.dvData.Cast<DataRowView>().Single()["Keywords"]);
        }

        [Fact]
        public void PrivateLibrary_PasswordCheckedAgainstSettings()
        {
            var library = new SmartLibraryM();
            // Without saved settings, validation fails with a hint to configure a password. Once
            // settings exist, a wrong password gives "oooopss!!!!" and the saved one passes.
            Assert.False(library.ValidateUserPassword(new Settings { NewPassword = "secret1" }));
            Assert.Contains("configure your password", library.ActionMsg);

            Assert.True(new MyDashboardM().SaveSettings(new Settings { YourName = "Asha", YourEmail = "asha@example.com", NewPassword = "secret1" }));
            Assert.False(library.ValidateUserPassword(new Settings { NewPassword = "secret2" }));
            Assert.Equal("oooopss!!!!", library.ActionMsg);
            Assert.True(library.ValidateUserPassword(new Settings { NewPassword = "secret1" }));
        }

        [Fact]
        public void TagsCloud_ListsDistinctMiddleLengthKeywords()
        {
            SaveLibrary("travel checklist passport", "Pack the passport", false);
            // "passport" appears in both entries but must be listed once, and
            // "extraordinarilylongword" must be left out.
            SaveLibrary("passport renewal office extraordinarilylongword", "Form 12", false);

            var model = new SmartLibraryM();
            Assert.True(model.GetSmartLibTagsCloud());
            // Sorted here because the query's row order is not relied on.
            string[] tags = model.dvData.Cast<DataRowView>().Select(r => (string)r["Data"]).OrderBy(t => t).ToArray();
            Assert.Equal(new[] { "checklist", "office", "passport", "renewal", "travel" }, tags);
        }

        [Fact]
        public void Options_SavedTwiceAndReadInLoadDefaultsOrder()
        {
            var model = new MyDashboardM();
            // The second save changes name, email and password. The third omits NewPassword, and
            // the stored password must still be secret2.
            Assert.True(model.SaveSettings(new Settings { YourName = "Asha", YourEmail = "asha@example.com", NewPassword = "secret1" }), model.ActionMsg);
            Assert.True(model.SaveSettings(new Settings { YourName = "Asha K", YourEmail = "asha.k@example.com", NewPassword = "secret2" }), model.ActionMsg);
            Assert.True(model.SaveSettings(new Settings { YourName = "Asha K", YourEmail = "asha.k@example.com" }), model.ActionMsg);
            // Adds device rows to Settings, which the RowFilter below must exclude.
            new MobileComDetailsM().SaveDeviceDetails(new MobileComDetails { DeviceName = "Phone", DeviceAddress = "001122334455" });

            Assert.True(model.GetSettings(new Settings()));
            DataView settings = model.dvData;
            // Rows are expected in the order YourName, YourEmail, Password.
            settings.RowFilter = "[Column] in ('YourName','YourEmail','Password')";
            Assert.Equal(3, settings.Count);
            Assert.Equal("Asha K", settings[0]["Value"]);
            Assert.Equal("asha.k@example.com", settings[1]["Value"]);
            // The stored password is not plain text, and the OldPwd setter is what turns it back
            // into secret2.
            Assert.NotEqual("secret2", settings[2]["Value"]);
            UserInfo.OldPwd = settings[2]["Value"].ToStringFromObject();
            Assert.Equal("secret2", UserInfo.OldPwd);
        }

        [Fact]
        public void Backup_WritesTheFileAndReportsAMissingFolder()
        {
            var model = new MyDashboardM();
            SaveTask(Day, "10.30", "Before backup", "Pending");
            // The folder is passed with a trailing backslash. Exactly one TaskDashBoardDBB_*.bak
            // file must appear, and a folder that does not exist must fail with a message.
            Assert.True(model.DBBackup(Folder + "\\"), model.ActionMsg);
            Assert.Single(Directory.GetFiles(Folder, "TaskDashBoardDBB_*.bak"));

            Assert.False(model.DBBackup(Path.Combine(Folder, "missing")));
            Assert.Contains("folder does not exist", model.ActionMsg);
        }
    }
}
