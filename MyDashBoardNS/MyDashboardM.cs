/*
 * Stores and queries task board entries, reminders and application settings, and checks or backs
 * up the database, by building SQL text and handing it to DAC. MyDashboard, Settings and Reminder
 * are plain carriers, and MyDashboardM turns them into insert, update or select statements. Select
 * methods put their rows in dvData and return true, so callers should read dvData only after a
 * true result. Every method catches its own exceptions, logs them and returns false, leaving the
 * reason in ActionMsg where it sets one.
 */
using System;
using System.Text;
using DAL;
using Extensions;
using System.Data;
using MyDashBoardNS;

namespace MyDashBoardNS
{
    public class MyDashboard
    {
        /// <summary>
        /// Zero makes SaveTaskBoardDetails insert a new entry, and a positive value makes
        /// GetTaskBoardEntryList select that one row by ID.
        /// </summary>
        public int TaskBoardEntryId { get; set; }
        public DateTime Today { get; set; }
        /// <summary>
        /// Times are text such as "9.30"; SaveTaskBoardDetails turns dots into colons and appends
        /// seconds.
        /// </summary>
        public string FromTime { get; set; }
        public string ToTime { get; set; }
        public string TaskBoardInfo { get; set; }
        public string Status { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string SortColumn { get; set; }
        public string SearchText { get; set; }
       
    }

    public class Settings
    {
        public string YourName { get; set; }
        public string YourEmail { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
      
    }


    public class Reminder
    {
        public string Subject { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Priority { get; set; }
        public string Status { get; set; }
        public bool Active { get; set; }
        /// <summary>
        /// This is a plain field, unlike the other members, and zero makes SaveReminders insert
        /// instead of update.
        /// </summary>
        public int RecordId;
        public string ReminderType { get; set; }
    }
}

namespace MyDashBoardNS
{
    public class MyDashboardM
    {
        /// <summary>
        /// This is the name used in the BACKUP DATABASE statement of DBBackup.
        /// </summary>
        public string DatabaseName = "MyDashboard";
        public DataView dvData;
        public string ActionMsg = "";
        public bool SaveTaskBoardDetails(MyDashboard obj)
        {
            bool isSuccess = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                // On the insert path the new row is always created with Active set to 1.
                if (obj.TaskBoardEntryId == 0)
                {
                    sb.Append(" insert into TaskBoard (TaskFromDate,TaskToDate,TaskInfo,Active,Status) ");
                    // The date part is formatted yyyy-M-dd and the time gets ":00" seconds
                    // appended, so a FromTime of "9.30" gives "9:30:00". An empty ToTime becomes
                    // NULL, while a null ToTime or FromTime throws and ends in the catch.
                    sb.Append(" values ('" + obj.Today.ToString("yyyy-M-dd") + " " + obj.FromTime.Replace(".", ":").Replace("'", "''") + ":00',"
                        + (obj.ToTime != "" ? ("'" + obj.Today.ToString("yyyy-M-dd") + " " + obj.ToTime.Replace(" ", ":00").Replace(".", ":").Replace("'", "''") + ":00'") : "NULL")
                        + ","
                        + obj.TaskBoardInfo.ToSQLString()
                        + " ,1,'"
                        + (obj.Status ?? "").Replace("'", "''") + "' ) ");
                }
                else
                {
                    // The update mirrors the insert but leaves Active unchanged and targets the
                    // row given by TaskBoardEntryId.
                    sb.Append(" update TaskBoard SET  TaskFromDate = '" + obj.Today.ToString("yyyy-M-dd") + " " + obj.FromTime.Replace(".", ":").Replace("'", "''") + ":00',"
                       + "TaskToDate = " + (obj.ToTime != "" ? ("'" + obj.Today.ToString("yyyy-M-dd") + " " + obj.ToTime.Replace(" ", ":00").Replace(".", ":").Replace("'", "''") + ":00'") : "NULL")
                        + ",TaskInfo= " + obj.TaskBoardInfo.ToSQLString()
                        + ",Status = '"
                        + (obj.Status ?? "").Replace("'", "''") + "'");
                    sb.Append(" where id = " + obj.TaskBoardEntryId);
                }
                DAC _dc = new DAC();
                isSuccess = _dc.Save(sb.ToString());
                // ActionMsg is overwritten with the DAC message after every save, not only on
                // failure.
                ActionMsg = _dc.ErrorMsg;
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }

        public bool GetTaskBoardEntryList(MyDashboard obj)
        {
            bool isSuccess = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                // SrNo numbers the returned rows in ID order, and "where 1=1" lets every optional
                // filter below begin with "and".
                sb.Append(" select ID,TaskFromDate,TaskToDate,TaskInfo,Status" +
                    ",ROW_NUMBER() OVER (ORDER BY  ID) As SrNo from TaskBoard where 1=1 ");

                if (obj.Today != DateTime.MinValue)
                {
                    // A datediff in days equal to zero matches entries whose start falls on the
                    // same calendar day as Today.
                    sb.Append(" and datediff(dd,TaskFromDate, '" + obj.Today.Date.ToString("s") + "')=0 ");
                }

                if (obj.TaskBoardEntryId > 0)
                {
                    sb.Append(" and ID= " + obj.TaskBoardEntryId);
                }

                // A start bound counts only when it has a value other than DateTime.MinValue; when
                // both bounds are present the range filter uses TaskFromDate.
                if (obj.StartTime.HasValue &&  obj.StartTime.ToDateTime() != DateTime.MinValue )
                {
                    if (obj.EndTime.HasValue && obj.EndTime.ToDateTime() != DateTime.MinValue)
                    {
                        // Adding a day and subtracting a second turns an EndTime at midnight into
                        // 23:59:59 of that day, so the whole end day is included.
                        sb.Append(" and TaskFromDate between '" + obj.StartTime.ToDateTime().ToString("s") + "' and  '" + obj.EndTime.ToDateTime().AddDays(1).AddSeconds(-1).ToString("s") + "' ");
                    }
                    else
                    {
                        sb.Append(" and TaskFromDate>= '" + obj.StartTime.ToDateTime().ToString("s") + "'");
                    }
                }
                else if (obj.EndTime.HasValue && obj.EndTime.ToDateTime() != DateTime.MinValue)
                {
                    // With no start bound, the end bound is checked against TaskToDate instead of
                    // TaskFromDate.
                    sb.Append(" and TaskToDate <='" + obj.EndTime.ToDateTime().AddDays(1).AddSeconds(-1).ToString("s") + "' ");
                }

                if (obj.SearchText.IsNotNullAndEmpty())
                {
                    // Quotes are doubled and the text is wrapped in %, so any entry containing the
                    // search text matches.
                    sb.Append(" and TaskInfo like '%" + obj.SearchText.Replace("'", "''") + "%' ");
                }

                if (obj.Status.IsNotNullAndEmpty())
                {
                    sb.Append(" and status= " + obj.Status.ToSQLString());
                }

                DAC _dc = new DAC();
                if (_dc.Select(sb.ToString()))
                {
                    dvData = _dc.dvData;
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
            return isSuccess;
        }

        public bool SaveSettings(Settings obj)
        {
            bool isSuccess = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Each key gets an if-exists update, else insert block, so repeated saves keep one
                // row per key.
                sb.Append(" if exists( select [column] from Settings where [column]='YourName') update Settings set [Value]= "
                    + obj.YourName.ToSQLString() + "  where [Column]='YourName'  else insert into Settings([Column],[Value]) values ('YourName'," + obj.YourName.ToSQLString() + ") "
                   );
                sb.Append(" if exists( select [column] from Settings where [column]='YourEmail') update Settings set [Value]= "
                    + obj.YourEmail.ToSQLString() + "  where [Column]='YourEmail'  else insert into Settings([Column],[Value]) values ('YourEmail'," + obj.YourEmail.ToSQLString() + ") ");
                // coalesce keeps the stored password when the new encrypted value is SQL NULL, but
                // the insert branch has no such fallback. ValidateUserPassword later decrypts this
                // value to compare it.
                sb.Append(" if exists( select [column] from Settings where [column]='Password') update Settings set [Value]= coalesce("
                    + obj.NewPassword.Encrypt().ToSQLString() + ",[Value])  where [Column]='Password'  else insert into Settings([Column],[Value]) values ('Password'," + obj.NewPassword.Encrypt().ToSQLString() + ") ");

                DAC _dc = new DAC();
                isSuccess = _dc.Save(sb.ToString());
                ActionMsg = _dc.ErrorMsg;
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }


        public bool GetSettings(Settings obj)
        {
            bool isSuccess = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Every settings row is returned, and callers pick keys out of dvData themselves.
                sb.Append(" select [Column],[Value] from settings ");
                DAC _dc = new DAC();
                if (_dc.Select(sb.ToString()))
                {
                    dvData = _dc.dvData;
                    isSuccess = true;
                }
                ActionMsg = _dc.ErrorMsg;
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }

        public bool SaveReminders(Reminder obj)
        {
            bool isSuccess = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                if (obj.RecordId == 0)
                {
                    // Dates are written in the sortable "s" format, and new reminders always start
                    // with Active set to 1.
                    sb.Append("INSERT INTO Reminders ([Subject] ,[StartDate] ,[EndDate] ,[Status] ,[Priority] ,[Active] ,[ReminderType]) "
                     + " VALUES (" + obj.Subject.ToSQLString() + ",'" + obj.StartDate.ToString("s") + "','"
                     + obj.EndDate.ToString("s") + "'," + obj.Status.ToSQLString() + ", " + obj.Priority.ToSQLString() + ",1,"
                     + obj.ReminderType.ToSQLString() + ") ");
                }
                else
                {
                    // The update writes obj.Active, so a Reminder whose Active was never set
                    // deactivates the row.
                    sb.Append(" UPDATE Reminders set [Subject]=" + obj.Subject.ToSQLString() + " ,[StartDate]='" + obj.StartDate.ToString("s") + "' "
                        + ",[EndDate] ='" + obj.EndDate.ToString("s") + "',"
                    + "[Status]=" + obj.Status.ToSQLString() + " ,[Priority] =" + obj.Priority.ToSQLString()
                    + ",[Active] = " + (obj.Active ? "1" : "0") + ",[ReminderType]=" + obj.ReminderType.ToSQLString() + "");
                    sb.Append(" where [ID]= " + obj.RecordId);
                }
                DAC _dc = new DAC();
                isSuccess = _dc.Save(sb);
                ActionMsg = _dc.ErrorMsg;
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }

        public bool GetRemindersList()
        {

            bool isSuccess = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                // No filter is applied, so all reminders come back, numbered by ID in SrNo.
                sb.Append(" select ID,Subject,StartDate,EndDate,Status,Priority,Active,ReminderType" +
                    ",ROW_NUMBER() OVER (ORDER BY  ID) As SrNo from Reminders where 1=1 ");

                DAC _dc = new DAC();
                if (_dc.Select(sb))
                {
                    dvData = _dc.dvData;
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks, this one leaves ActionMsg untouched.
                Logger.Log(ex);
            }
            return isSuccess;
        }

        public bool DBValidation(string constring)
        {
            bool isSuccess = false;
            try
            {
                DAC _dc = null;
                // An empty or null string falls back to the DAC default constructor.
                if (constring.IsNotNullAndEmpty())
                {
                    _dc = new DAC(constring);
                }
                else
                {
                    _dc = new DAC();
                }
                ActionMsg = _dc.ErrorMsg;

                // Success requires the DAC to have left its connection open after construction,
                // and the check closes it again so the probe holds no connection.
                if (_dc._dbConnection != null && _dc._dbConnection.State == System.Data.ConnectionState.Open)
                {
                    isSuccess = true;
                    _dc._dbConnection.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
            return isSuccess;
        }

        //DBBackup
        public bool DBBackup(string DBPath)
        {
            bool isSuccess = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Trailing backslashes are trimmed so exactly one separator precedes the file
                // name; for example, C:\Bak\ becomes C:\Bak. Quotes are doubled for the SQL
                // literal.
                DBPath = DBPath.TrimEnd('\\').Replace("'", "''");
                // The file name carries a timestamp at minute level, so two backups in the same
                // minute target the same file, and INIT overwrites the earlier set.
                sb.Append("BACKUP DATABASE [" + DatabaseName + "] " +
      "TO  DISK = '" + DBPath + "\\TaskDashBoardDBB_" + System.DateTime.Now.ToString("ddMMMyyyy_HHmm") +
       ".bak' WITH "
      + " INIT , "
       + " NOUNLOAD , "
       + " NAME = N'MyDatabase backup', "
       + " NOSKIP , "
       + " STATS = 10, "
       + " NOFORMAT");
                DAC _dc = new DAC();
                isSuccess = _dc.Save(sb);
                ActionMsg = _dc.ErrorMsg;
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }


    }
}
