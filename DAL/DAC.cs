/*
 * Wraps one SQL Server connection for running raw SQL text. A constructor opens the connection,
 * either from the "dbconstring" config entry or from a given string. Save runs a statement for its
 * side effects, and Select loads its first result table into dvData. Failures do not throw to the
 * caller: each is logged, its text is kept in ErrorMsg, and Save and Select report it as a false
 * return. Both reopen a closed connection before running and close it afterwards, so one instance
 * can serve many calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Extensions;
using System.Security.Cryptography;
using System.Text;

namespace DAL
{
    public class DAC
    {
        public SqlConnection _dbConnection;
        private string ConnectionString = "";
        /// <summary>
        /// Holds the text of the latest failure. A later success does not clear it, so check the
        /// bool return before reading it.
        /// </summary>
        public string ErrorMsg = "";

        /// <summary>
        /// Replaced only by a successful Select; after a failed Select it still holds the previous
        /// result.
        /// </summary>
        public DataView dvData = new DataView();

        /// <summary>
        /// Leaves the connection open on success. On failure _dbConnection may be null or unopened,
        /// and nothing is thrown.
        /// </summary>
        public DAC()
        {           
            try
            {                
                if(ConfigurationManager.ConnectionStrings["dbconstring"].IsNotNullAndEmpty())
                {
                    ConnectionString = (ConfigurationManager.ConnectionStrings["dbconstring"].ConnectionString);                  
                    _dbConnection = new SqlConnection(ConnectionString);
                    _dbConnection.Open();
                }
                else
                {
                    ErrorMsg = "Database connection string not found.";
                    Logger.Log(ErrorMsg);
                }
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                Logger.Log(ErrorMsg);
            }
        }

        public DAC(string constring)
        {
            try
            {               
                if (constring.IsNotNullAndEmpty())
                {                    
                    _dbConnection = new SqlConnection(constring);
                    _dbConnection.Open();
                }
                else
                {
                    ErrorMsg = "Database connection string not found.";
                    Logger.Log(ErrorMsg);
                }
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                Logger.Log(ErrorMsg);
            }
        }

        public bool Save(StringBuilder SQL)
        {
            return Save(SQL.ToString());
        }
        public bool Save(string SQL)
        { 
            bool savestatus = true;
            try
            {
                
                SqlCommand cmd = new SqlCommand(SQL, _dbConnection);
                // When no connection string was found, _dbConnection is null and ExecuteNonQuery
                // throws; the catch turns that into a false return.
                if (_dbConnection != null && ConnectionState.Closed == _dbConnection.State)
                {
                    _dbConnection.Open();
                }

                cmd.ExecuteNonQuery();

            
            }
            catch (Exception ex)
            {
                savestatus = false;
                ErrorMsg = ex.ToString();
                Logger.Log(ErrorMsg);
            }
            finally
            {
                // Save always closes the connection, whether the statement succeeded or not; a
                // later Save or Select on this instance opens it again.
                if (_dbConnection != null && ConnectionState.Open == _dbConnection.State)
                {                  
                    _dbConnection.Close();
                }
            }
            return savestatus;
        }

        public bool Select(StringBuilder SQL)
        {
            return Select(SQL.ToString());
        }
        public bool Select(string SQL)
        {
            // Starts false, so any exception before the view is assigned yields false.
            bool selectstatus = false;
            DataSet DataSetResult = new DataSet();

            try
            {
               
                SqlCommand cmd = new SqlCommand(SQL, _dbConnection);
                if (_dbConnection != null && ConnectionState.Closed == _dbConnection.State)
                {
                    _dbConnection.Open();
                }

                cmd.ExecuteNonQuery();

                SqlDataAdapter DataAdapter = new SqlDataAdapter(cmd);
                // Only the first table, named SUBROOT here, reaches dvData, so extra result sets
                // in a batch are ignored. A statement with no result set leaves Tables empty,
                // Tables[0] throws, and Select returns false.
                DataAdapter.Fill(DataSetResult, "SUBROOT");
                dvData = DataSetResult.Tables[0].DefaultView;
                selectstatus = true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                Logger.Log(ErrorMsg);
            }
            finally
            {
                // As in Save, the connection is closed after every call, success or failure.
                if (_dbConnection != null && ConnectionState.Open == _dbConnection.State)
                {
                    _dbConnection.Close();
                }
            }
            return selectstatus;
        }
    }
}
