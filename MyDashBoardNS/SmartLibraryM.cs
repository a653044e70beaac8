/*
 * Manages a keyword-tagged content library: it saves and searches Library rows, lists short words
 * for a tag cloud, and checks a typed password against the encrypted one stored in settings.
 * SmartLibrary carries one record, while SmartLibraryM builds the SQL, runs it through DAC, leaves
 * rows in dvData and explains failures in ActionMsg.
 */
using System;
using System.Text;
using DAL;
using Extensions;
using System.Data;

namespace MyDashBoardNS
{
    public class SmartLibrary
    {
        public int LibraryRecordId { get; set; }
        public string Keywords { get; set; }
        public string Content { get; set; }
        public bool IsPrivate { get; set; }
    }
}
namespace MyDashBoardNS
{
    public class SmartLibraryM
    {
        /// <summary>
        /// This is replaced by each successful select; GetLibraryList, GetSmartLibTagsCloud and
        /// ValidateUserPassword all write it.
        /// </summary>
        public DataView dvData;
        public string ActionMsg="";
        public bool SaveLibraryDetails(SmartLibrary obj)
        {
            bool isSuccess = false;
            StringBuilder sb = new StringBuilder();
            try
            {

                // Zero inserts a new active row; any other id updates that row and leaves its
                // Active flag as it was.
                if (obj.LibraryRecordId == 0)
                {
                    sb.Append(" insert into Library (Keywords,[Content],Active,IsPrivate) ");
                    sb.Append(" values (" + obj.Keywords.ToSQLString() + ", " + obj.Content.ToSQLString() + ",1," + (obj.IsPrivate ? "1" : "0") + ")");
                }
                else
                {
                    sb.Append(" UPDATE Library set Keywords = " + obj.Keywords.ToSQLString() + ",[Content]=" + obj.Content.ToSQLString() + ",IsPrivate= " +
                        (obj.IsPrivate ? "1" : "0"));
                    sb.Append(" WHERE ID= " + obj.LibraryRecordId);
                }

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

        /// <summary>
        /// The obj parameter is used only for its Keywords.
        /// </summary>
        public bool GetLibraryList(SmartLibrary obj)
        {
            bool isSuccess = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                // Only active rows are listed, and the keyword filter below is a substring match
                // with quotes doubled.
                sb.Append(" select ID,Keywords,[Content],IsPrivate from Library where Active=1 ");

                if (obj.Keywords.IsNotNullAndEmpty())
                {
                    sb.Append(" and keywords like '%" + obj.Keywords.Replace("'", "''") + "%' ");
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
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }

        public bool GetSmartLibTagsCloud()
        {
            bool isSuccess = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                // Returns up to 50 distinct Data values from dbo.SplitAll whose length is 6 to 19
                // characters, since both bounds are exclusive.
                sb.Append(" SELECT DISTINCT top 50 Data FROM dbo.SplitAll(N' ') where len(Data)>5 and LEN(Data)<20 ");

                DAC _dc = new DAC();
                if (_dc.Select(sb))
                {
                    dvData = _dc.dvData;
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }

        public bool ValidateUserPassword(Settings obj)
        {
            bool success = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                // Reads the password stored by SaveSettings, and only the first row is checked.
                sb.Append(" select [value] from settings where [Column]='Password' ");

                DAC _dc = new DAC();
                if (_dc.Select(sb.ToString()))
                {
                    dvData = _dc.dvData;
                    // Three outcomes set a message: no row asks for configuration, an empty value
                    // is rejected, and a mismatch after decrypting fails. A failed select leaves
                    // ActionMsg unchanged.
                    if (dvData.Count == 0)
                    {
                        ActionMsg = "plz configure your password under \"Options\" tab.";
                    }
                    else if (dvData.Count > 0)
                    {
                        if (dvData[0]["value"].IsNotNullAndEmpty())
                        {
                            // The stored value is decrypted and compared with NewPassword through
                            // IsInArray, and only this match sets success.
                            if (dvData[0]["value"].ToStringFromObject().Decrypt().IsInArray(obj.NewPassword))
                            {
                                success = true;
                            }
                            else
                            {
                                ActionMsg = "oooopss!!!!";
                            }
                        }
                        else
                        {
                            ActionMsg = "Dude, its invalid password.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A Decrypt failure also lands here and returns false.
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return success;
        }
    }
}
