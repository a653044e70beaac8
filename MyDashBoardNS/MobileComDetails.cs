/*
 * Reads and writes two device settings, Device Name and Device Address, as key and value rows of
 * the settings table. MobileComDetails carries the pair, and MobileComDetailsM moves it to and
 * from the database through DAC, reporting outcomes in ActionMsg.
 */
using System;
using System.Text;
using DAL;
using Extensions;
using System.Data;

namespace MyDashBoardNS
{
    public class MobileComDetails
    {
        public int RecordId;
        public string DeviceName;
        public string DeviceAddress;
    }
}

namespace MyDashBoardNS
{
    public class MobileComDetailsM
    {
        /// <summary>
        /// Holds the rows from the last GetDeviceDetails query and is replaced on each successful
        /// select.
        /// </summary>
        public DataView dvData;
        public string ActionMsg;
        public bool SaveDeviceDetails(MobileComDetails obj)
        {
            bool isSuccess = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                // The delete runs first in the same batch, so when the batch succeeds the table
                // ends with one row per key, however many existed before.
                sb.Append(" delete from settings where [column] in ('Device Name','Device Address') ");
                sb.Append(" insert into settings ([column],[value]) ");
                sb.Append(" values ( 'Device Name', " + obj.DeviceName.ToSQLString() + " ) ");
                sb.Append(" insert into settings ([column],[value]) ");
                sb.Append(" values ( 'Device Address', " + obj.DeviceAddress.ToSQLString() + " ) ");

                DAC _dc = new DAC();
                isSuccess = _dc.Save(sb);
                // ActionMsg is set only on success or on an exception, so a plain false return
                // leaves the previous message in place.
                if (isSuccess)
                {
                    ActionMsg = "Device Details saved.";
                }
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return isSuccess;
        }

        public MobileComDetails GetDeviceDetails()
        {
            // This object is returned even when the query fails, so callers get an object with
            // null fields rather than null.
            MobileComDetails obj = new MobileComDetails();
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(" select [column],value from settings where [column] in ('Device Name','Device Address') ");
                DAC _dc = new DAC();
                if (_dc.Select(sb))
                {
                    dvData = _dc.dvData;
                    if (dvData.Count > 0)
                    {
                        // Rows for other keys are skipped, and if a key appears twice the later
                        // row wins.
                        for (int i = 0; i < dvData.Count; i++)
                        {
                            if (dvData[i]["column"].IsInArray("Device Name"))
                            {
                                obj.DeviceName = dvData[i]["value"].ToStringFromObject();
                            }
                            else if (dvData[i]["column"].IsInArray("Device Address"))
                            {
                                obj.DeviceAddress = dvData[i]["value"].ToStringFromObject();
                            }
                        }

                        
                    }
                }
            }
            catch (Exception ex)
            {
                ActionMsg = ex.ToString();
                Logger.Log(ActionMsg);
            }
            return obj;
        }
    }
}
